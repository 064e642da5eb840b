/*
 * Holds the target URI, authentication type, account and password for one connection as plain
 * mutable fields, filled either through the four-argument constructor or through the setters after
 * the empty constructor.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace ElriBex.Proself.Connection
{
	public class AuthInfomation
	{
		private string requestUri;
		private AuthType authType;
		private string usrAcc;
		private string password;

		public string RequestUri
		{
			get { return this.requestUri; }
			set { this.requestUri = value; }
		}

		public AuthType AuthType
		{
			get { return this.authType; }
			set { this.authType = value; }
		}

		public string UsrAcc
		{
			get { return this.usrAcc; }
			set { this.usrAcc = value; }
		}

		public string Password
		{
			get { return this.password; }
			set { this.password = value; }
		}

		/// <summary>
		/// Stores each argument exactly as given, with no null or format check.
		/// </summary>
		public AuthInfomation(string requestUri,AuthType authType,string usrAcc,string password)
		{
			this.requestUri = requestUri;
			this.authType = authType;
			this.usrAcc = usrAcc;
			this.password = password;
		}

		public AuthInfomation()
		{
		}
	}
}
