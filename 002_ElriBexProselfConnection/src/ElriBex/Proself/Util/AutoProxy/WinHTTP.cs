/*
 * Asks the Windows WinHTTP service which proxy to use for a destination URL. It takes the proxy
 * from a given PAC script address or, when none is given, finds it by auto-detection over DHCP and
 * DNS. GetProxyForUrlUsingPac opens a WinHTTP session with the connection's user agent, fills the
 * auto-proxy options, queries the proxy and closes the session before looking at the answer. It
 * returns only the first entry of the proxy list, or null when the call fails or reports no proxy
 * string. The private structs mirror the native layouts field for field and must keep that order
 * for marshaling to work.
 */
using System;
using System.Runtime.InteropServices;

namespace ElriBex.Proself.Util.AutoProxy
{
	public sealed class WinHTTP
	{
		#region Private

		/// <summary>
		/// Sequential layout and Unicode CharSet let the string fields marshal as wide-character
		/// pointers in the order the native struct expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct WINHTTP_AUTOPROXY_OPTIONS
		{
			[MarshalAs(UnmanagedType.U4)]
			public int dwFlags;

			[MarshalAs(UnmanagedType.U4)]
			public int dwAutoDetectFlags;

			public string lpszAutoConfigUrl;

			public IntPtr lpvReserved;

			[MarshalAs(UnmanagedType.U4)]
			public int dwReserved;

			public bool fAutoLogonIfChallenged;
		}

		[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Unicode)]
		private struct WINHTTP_PROXY_INFO
		{
			[MarshalAs(UnmanagedType.U4)]
			public int dwAccessType;

			public string lpszProxy;
			public string lpszProxyBypass;
		}

		private const int WINHTTP_AUTO_DETECT_TYPE_DHCP = 1;
		private const int WINHTTP_AUTO_DETECT_TYPE_DNS_A = 2;
		private const int WINHTTP_AUTOPROXY_AUTO_DETECT = 1;
		private const int WINHTTP_AUTOPROXY_CONFIG_URL = 2;
		private const int WINHTTP_AUTOPROXY_RUN_INPROCESS = 65536;
		private const int WINHTTP_AUTOPROXY_RUN_OUTPROCESS_ONLY = 131072;

		private const int WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0;
		private const int WINHTTP_ACCESS_TYPE_NO_PROXY = 1;
		private const int WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3;

        [DllImport(@"winhttp.dll", EntryPoint = "WinHttpGetProxyForUrl", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool WinHttpGetProxyForUrl(
			IntPtr hSession,
			string lpcwszUrl,
			ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions,
			ref WINHTTP_PROXY_INFO pProxyInfo);
            
        [DllImport(@"winhttp.dll", EntryPoint = "WinHttpOpen", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr WinHttpOpen(
			string pwszUserAgent,
			int dwAccessType,
			IntPtr pwszProxyName,
			IntPtr pwszProxyBypass,
			int dwFlags);

		[DllImport(@"winhttp.dll", EntryPoint = "WinHttpCloseHandle", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool WinHttpCloseHandle(
			IntPtr hInternet);

		[DllImport(@"kernel32.dll", EntryPoint = "GetLastError", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int GetLastError();

		/// <summary>
		/// The private constructor leaves the static method as the only way to use the class.
		/// </summary>
		private WinHTTP()
		{
		}
		#endregion

		public static string GetProxyForUrlUsingPac(string DestinationUrl, string PacUri)
		{
			IntPtr hInternet = WinHttpOpen(
				ElriBex.Proself.Connection.WebDAVConnection.UserAgent,
				WINHTTP_ACCESS_TYPE_DEFAULT_PROXY,
				IntPtr.Zero,
				IntPtr.Zero,
				0);
            var options = new WINHTTP_AUTOPROXY_OPTIONS();
            var proxyInfo = new WINHTTP_PROXY_INFO();

            // Both detection methods are requested, giving 1 | 2 = 3; they matter only when
            // dwFlags selects auto-detect, as in the else branch.
            options.dwAutoDetectFlags = WINHTTP_AUTO_DETECT_TYPE_DHCP |
				WINHTTP_AUTO_DETECT_TYPE_DNS_A;

            if (!string.IsNullOrEmpty(PacUri))
			{
                options.lpszAutoConfigUrl = PacUri;
                options.dwFlags = WINHTTP_AUTOPROXY_CONFIG_URL;
            }
			else
			{
                options.lpszAutoConfigUrl = null;
                options.dwFlags = WINHTTP_AUTOPROXY_AUTO_DETECT;
            }

            var bResult = WinHttpGetProxyForUrl(
				hInternet,
				DestinationUrl,
				ref options,
				ref proxyInfo);

            // The session handle is closed whether or not the query succeeded, before the result
            // is read.
            WinHttpCloseHandle(hInternet);

			if(bResult)
			{
				if (proxyInfo.lpszProxy == null)
				{
					return null;
				}
				// WinHTTP can return several proxies separated by semicolons, and only the first
				// is kept; for example "p1:8080;p2:8080" yields "p1:8080".
				if ((proxyInfo.lpszProxy.IndexOf(";", StringComparison.Ordinal)) != -1)
				{
                    return proxyInfo.lpszProxy.Substring(0, proxyInfo.lpszProxy.IndexOf(";", StringComparison.Ordinal));
                }
				else
				{
                    return proxyInfo.lpszProxy;
                }
            }
			else
			{
				return null;
			}
		}
	}
}
