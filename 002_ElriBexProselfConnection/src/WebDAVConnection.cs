/*
 * Sends WebDAV and plain HTTP requests to one server and turns the replies into results or typed
 * exceptions. Every call builds its request through MakeRequestWithNoLock, which adds credentials,
 * replayed cookies, proxy, client certificate, debug headers and a per-method timeout. The caller
 * then sends it, arms a Timer that aborts a hung request, refreshes lastCookie and passes any
 * WebException to WebExceptionProcess. An OPTIONS probe (IsDAVServerInternal) fills shared state
 * such as isDAV, isProself, proselfVersion, proselfPermission, primary and user. Later calls use
 * that state to skip features on older servers and to fill ${primary}/${user} placeholders in
 * paths. Most public methods retry an Internal method up to five times, and syncObject serializes
 * request building.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using ElriBex.Common.Encode;
using ElriBex.Common.Resource;
using ElriBex.Proself.Connection.Container;
using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.Connection.Log;
using ElriBex.Proself.Connection.Thread;

namespace ElriBex.Proself.Connection
{
    /// <summary>
    /// WebDAVの接続ユーティリティ
    /// </summary>
    public class WebDAVConnection
    {
        /// <summary>
        /// 通信デバッグ用のフラグ。添字は<see cref="DebugFlagType"/>。
        /// </summary>
        public static bool[] DebugFlag = new bool[8];

        /// <summary>
        /// 履歴情報の保管場所
        /// </summary>
        public static string HISTORY_PATH = "/.history";

        /// <summary>
        /// CERT_E_EXPIRED
        /// </summary>
        protected const int CERT_E_EXPIRED = -2146762495;

        /// <summary>
        /// CERT_E_UNTRUSTEDROOT
        /// </summary>
        protected const int CERT_E_UNTRUSTEDROOT = -2146762487;

        /// <summary>
        /// CERT_E_CN_NO_MATCH
        /// </summary>
        protected const int CERT_E_CN_NO_MATCH = -2146762481;

        /// <summary>
        /// Starts as a logger named after this class; each constructor then replaces it with the
        /// logger named by loggerName, and falls back to the class name if that lookup throws.
        /// TimeOutTimerCallBack writes its timeout warning here, while request, response and
        /// exception dumps go through the separate LogManager held in log.
        /// </summary>
        private readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// Set true only when an OPTIONS response carries X-NG-Proself-Version. IsProself returns
        /// it, and many methods return early or skip server-specific work when it is false.
        /// </summary>
        protected bool isProself;
        /// <summary>
        /// Caches a positive WebDAV probe: once an OPTIONS response has a DAV header containing
        /// "1", IsDAVServerInternal returns true at once without sending another request. Nothing
        /// in this class sets it back to false.
        /// </summary>
        protected bool isDAV;
        /// <summary>
        /// Bit flags OR-ed together from X-NG-Readonly-Enable and the comma-separated
        /// X-NG-Proself-Enable options. Bits are only ever added here, so repeated probes
        /// accumulate flags rather than replacing them.
        /// </summary>
        protected ProselfPermission proselfPermission;
        /// <summary>
        /// Cookies read back from the request's container for cookieURI after each response.
        /// MakeRequestWithNoLock copies them into every new request's fresh CookieContainer, which
        /// is how a server session carries over between otherwise independent HttpWebRequest
        /// objects.
        /// </summary>
        protected CookieCollection lastCookie;
        protected Uri cookieURI;
        /// <summary>
        /// Null until an OPTIONS probe sees X-NG-Proself-Version. Methods that compare it with a
        /// minimum (2.13 for public links, defaults and read-only, 1.21 for expiry) first call
        /// IsProself, which runs the probe. FileLock and FileUnlock test it for null instead,
        /// because they do not probe.
        /// </summary>
        protected Version proselfVersion;
        /// <summary>
        /// When true and no credential user name is stored, the probe records Environment.UserName
        /// in lower case as user. It has no effect when the credential carries a name.
        /// </summary>
        protected bool userToLower = false;
        /// <summary>
        /// Chunk size handed unchanged to each UploadThread. This class does not split uploads
        /// itself, and zero is passed through as given.
        /// </summary>
        protected long uploadDivideSize = 0;

        /// <summary>
        /// Base value for UserAgent. It is static, so setting UserAgent through any instance
        /// changes the header sent by every WebDAVConnection in the process.
        /// </summary>
        protected static string userAgent = "Proself-Client/";

        /// <summary>
        /// HTTPのUser-Agentヘッダを返す。
        /// <para>設定値が"Proself-Client"から始まる場合は、末尾にAssemblyのバージョン文字列を付与する。</para>
        /// <para>そのクライアントクラスでしか通用しないUser-Agentを設定したい場合は、文字列の先頭を"Proself-Client"
        /// から変えること。</para>
        /// </summary>
        public static string UserAgent
        {
            get
            {
                // Ordinal, case-sensitive prefix test. A value such as "proself-client/x" gets no
                // version appended and is sent exactly as set.
                if (userAgent.StartsWith("Proself-Client", StringComparison.Ordinal))
                {
                    Version version = Assembly.GetExecutingAssembly().GetName().Version; // example: 4.7.0.0
                    return userAgent + version.ToString();
                }
                else
                {
                    return userAgent;
                }
            }
            set
            {
                userAgent = value;
            }
        }

        /// <summary>
        /// Passed as EncryptKey to each UploadThread and used as the default key by FileDownload.
        /// The requests built in this class do not use it.
        /// </summary>
        protected string encryptKey;
        /// <summary>
        /// One credential object per instance. AddCredential overwrites its UserName and Password
        /// in place, and MakeRequestWithNoLock, UploadThread and DownloadThread are all handed this
        /// same reference. An empty user name and password make MakeRequestWithNoLock fall back to
        /// the operating system's default credentials unless DisableSSO is set.
        /// </summary>
        protected NetworkCredential myCredentialCache = new NetworkCredential();
        protected string requestServer = "";
        /// <summary>
        /// Static map from lower-cased host name to the CustomCertificatePolicy registered for that
        /// host, shared by all instances. The static certificate callback reads it under SyncRoot,
        /// and a later constructor for the same host replaces the earlier entry.
        /// </summary>
        protected static Hashtable policyHash = new Hashtable();
        /// <summary>
        /// Receives request, response and exception dumps. The policy-taking constructors replace
        /// it with the caller's LogManager and point that one at loggerName.
        /// </summary>
        protected LogManager log = new LogManager();
        /// <summary>
        /// Certificate settings for this instance. When its ClientCertificate is set, it is
        /// attached to every request. The constructors that take a policy also register it in
        /// policyHash, so the static callback can record LastCertificateProblem on this same
        /// object.
        /// </summary>
        protected CustomCertificatePolicy policy = new CustomCertificatePolicy();
        protected int serverOS = -1;    // 1ならWindows、0ならWindowsでない（Unixとか）、-1なら不明
        /// <summary>
        /// Assigned to every request and passed to the upload and download threads. It is a
        /// WebProxy with no address unless a constructor supplies another one.
        /// </summary>
        protected WebProxy proxy = new WebProxy();
        /// <summary>
        /// Substituted for ${primary} by ReplaceUserPath. Filled from the URL-decoded X-NG-Primary
        /// header of the OPTIONS reply or from SetReplaceInfo.
        /// </summary>
        protected string primary = "";
        /// <summary>
        /// Substituted for ${user} by ReplaceUserPath and written as the owner of new locks.
        /// FileUnlock only proceeds when a lock's Owner equals it exactly. While it is empty,
        /// ReplaceUserPath cuts URLs off at ${user}.
        /// </summary>
        protected string user = "";
        /// <summary>
        /// Filled only from the URL-decoded X-NG-User header of the OPTIONS reply and exposed
        /// through ServerUser.
        /// </summary>
        protected string serverUser = "";
        /// <summary>
        /// Filled from the URL-decoded X-NG-Host header of the OPTIONS reply and exposed through
        /// PublicHost.
        /// </summary>
        protected string publicHost = "";
        /// <summary>
        /// When true, MakeRequestWithNoLock always sends the stored credential with the
        /// X-NG-Authorization header instead of trying the operating system's default credentials.
        /// </summary>
        protected bool disableSSO;
        protected int connectionCount;
        /// <summary>
        /// Set from X-NG-CryptoFile-Enable: "2" gives EnableRandomAccess and any other value gives
        /// DisableRandomAccess. It keeps the enum's default value if the header never arrives.
        /// </summary>
        protected CryptoFileVersion cryptofileversion;

        /// <summary>
        /// Protocol version put on every request and copied to the upload and download threads.
        /// FileSetReadOnly overrides it with 1.1 for its own ACL request.
        /// </summary>
        protected Version httpVersion = new Version(1, 0);

        /// <summary>
        /// Held while a request is created and its body written, so two threads cannot interleave
        /// request building on this instance. Most methods release it before GetResponse, so the
        /// wait for the server runs unlocked. GetMD5Internal instead keeps it for the whole round
        /// trip.
        /// </summary>
        protected object syncObject = new object();

        /// <summary>
        /// Milliseconds for the OPTIONS probe only. It is applied after MakeRequestWithNoLock has
        /// already set the method-based timeout.
        /// </summary>
        protected int optionsTimeOut = 10 * 1000;

        /// <summary>
        /// Milliseconds for PROPFIND and HEAD requests. Methods that arm the abort Timer wait this
        /// plus 10,000 ms, so 20,000 + 10,000 = 30,000 ms pass before Abort is called.
        /// </summary>
        protected int propFindTimeOut = 20 * 1000;

        /// <summary>
        /// Milliseconds for every other method, such as MOVE, LOCK or PROPPATCH. With the Timer's
        /// 10,000 ms margin, such a request is aborted after 110,000 ms.
        /// </summary>
        protected int otherTimeOut = 100 * 1000;

        /// <summary>
        /// I/O または WebDAV処理中のスレッドの死活監視を利用する場合は、<see cref="WebDAVConnection"/>クラスを変更するためにsyncObjectをlockしてください。
        /// 通信の排他処理も行なえます。
        /// </summary>
        public object SyncObject
        {
            get
            {
                return syncObject;
            }
        }

        /// <summary>
        /// サーバから通知された機能
        /// </summary>
        public ProselfPermission ProselfPermission
        {
            get
            {
                return proselfPermission;
            }
        }

        /// <summary>
        /// リクエスト先のサーバ。末尾に"/"が無ければ付与する。
        /// </summary>
        public string RequestServer
        {
            get
            {
                return requestServer;
            }
            set
            {
                if (value.ToLower().StartsWith("http", StringComparison.Ordinal) || value.ToLower().StartsWith("https", StringComparison.Ordinal))
                {
                    if (!value.EndsWith("/", StringComparison.Ordinal))
                    {
                        requestServer = value + "/";
                        return;
                    }
                    requestServer = value;
                    return;
                }
                throw new ArgumentException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 1));
            }
        }

        public LogManager LogManager
        {
            get
            {
                return log;
            }
            set
            {
                log = value;
            }
        }

        /// <summary>
        /// Returns the instance policy. When a constructor has registered it in policyHash, the
        /// static callback stores its reason for rejecting a certificate for that host in
        /// LastCertificateProblem, which a caller can read after a TrustFailureException.
        /// </summary>
        public CustomCertificatePolicy CertificatePolicy
        {
            get
            {
                return policy;
            }
        }

        public WebProxy Proxy
        {
            get
            {
                return proxy;
            }
        }

        public long UploadDivideSize
        {
            get
            {
                return uploadDivideSize;
            }
            set
            {
                uploadDivideSize = value;
            }
        }

        /// <summary>
        /// While it is set, every method that sends a request refreshes lastCookie from this URI
        /// after the response. The OPTIONS probe also sets it to the first path prefix that
        /// returned cookies.
        /// </summary>
        public Uri CookieURI
        {
            get
            {
                return cookieURI;
            }
            set
            {
                cookieURI = value;
            }
        }

        public string EncryptKey
        {
            get
            {
                return encryptKey;
            }
            set
            {
                encryptKey = value;
            }
        }

        /// <summary>
        /// Returns the live credential object, so changes made through it reach all requests built
        /// afterwards and the transfer threads that share it.
        /// </summary>
        public NetworkCredential Credential
        {
            get
            {
                return myCredentialCache;
            }
        }

        public CookieCollection LastCookie
        {
            get
            {
                return lastCookie;
            }
        }

        public string Primary
        {
            get
            {
                return primary;
            }
        }

        public string ServerUser
        {
            get
            {
                return serverUser;
            }
        }

        public string User
        {
            get
            {
                return user;
            }
        }

        /// <summary>
        /// Write-only switch, read by the OPTIONS probe when it chooses the fallback user name.
        /// </summary>
        public bool UserToLower
        {
            set
            {
                userToLower = value;
            }
        }

        public string PublicHost
        {
            get
            {
                return publicHost;
            }
        }

        public bool DisableSSO
        {
            get
            {
                return disableSSO;
            }
            set
            {
                disableSSO = value;
            }
        }

        public Version HttpVersion
        {
            get
            {
                return httpVersion;
            }
            set
            {
                httpVersion = value;
            }
        }

        public CryptoFileVersion CryptoFileVersion
        {
            get
            {
                return cryptofileversion;
            }
        }

        public int OptionsTimeOut
        {
            get
            {
                return optionsTimeOut;
            }
            set
            {
                optionsTimeOut = value;
            }
        }

        public int PropFindTimeOut
        {
            get
            {
                return propFindTimeOut;
            }
            set
            {
                propFindTimeOut = value;
            }
        }

        public int OtherTimeOut
        {
            get
            {
                return otherTimeOut;
            }
            set
            {
                otherTimeOut = value;
            }
        }

        static WebDAVConnection()
        {
            // Runs once per AppDomain before the class is first used. It loads the message
            // resources and then changes two process-wide network settings.
            Constants.LoadResource();
            ToggleAllowUnsafeHeaderParsing(true); // Content-Encodingが"."から始まる不正なHTTPヘッダに対して例外を投げないように設定.
            // Replaces the ServicePointManager callback for the whole process. Every HTTPS
            // connection made through ServicePointManager, including connections made by other
            // code, is then judged by RemoteCertificateValidationCallback.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
        }

        public WebDAVConnection(string loggerName)
        {
            // HttpWebRequestを使って同時接続数2以降でGETするとエラーが起こる件に対する対策
            ServicePointManager.DefaultConnectionLimit = 20;
            // SecurityProtocol and DefaultConnectionLimit are global and are reassigned on every
            // construction. This limits all later connections in the process to TLS 1.0, 1.1 and
            // 1.2, and allows 20 parallel connections per host.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 |
                                                   SecurityProtocolType.Tls12;

            // GetLogger can throw for an unusable name. The fallback keeps a logger named after
            // the class so that construction does not fail.
            try
            {
                this.logger = log4net.LogManager.GetLogger(loggerName);
            }
            catch (Exception)
            {
                this.logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);
            }
            // The default LogManager is pointed at the same logger name. The policy-taking
            // constructors repeat this on the LogManager they receive.
            this.log.SetLogger(loggerName);
        }

        /// <summary>
        /// ユーザーアカウントとパスワードからWebDAVの接続ユーティリティを作成する。
        /// </summary>
        /// <param name="authInfo">WebDAVサーバに対する認証情報</param>
        public WebDAVConnection(AuthInfomation authInfo, string loggerName)
            : this(loggerName)
        {
            // AddCredential throws WebDAVException for a null or empty user name or a null
            // password, so such an AuthInfomation makes construction fail.
            this.AddCredential(authInfo);
        }

        /// <summary>
        /// WebDAVの接続ユーティリティ。
        /// </summary>
        /// <param name="policy">サーバ認証用カスタム証明書の取り扱い方の設定</param>
        /// <param name="log">ログの設定</param>
        public WebDAVConnection(CustomCertificatePolicy policy, LogManager log, string loggerName)
            : this(loggerName)
        {
            // The caller's LogManager replaces the default one created by the field initializer
            // and is redirected to loggerName.
            this.log = log;
            this.log.SetLogger(loggerName);
            this.policy = policy;
            try
            {
                Uri uri = new Uri(policy.ServerURL);
                lock (policyHash.SyncRoot)
                {
                    policyHash[uri.Host.ToLower()] = policy;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// WebDAVの接続ユーティリティ
        /// </summary>
        /// <param name="policy">サーバ認証用カスタム証明書の取り扱い方の設定</param>
        /// <param name="log">ログの設定</param>
        /// <param name="proxy">プロキシサーバの設定</param>
		public WebDAVConnection(CustomCertificatePolicy policy, LogManager log, WebProxy  proxy, string loggerName)
            : this(policy, log, loggerName)
        {
            // Replaces the default WebProxy for every request and transfer thread of this
            // instance.
            this.proxy = proxy;
        }

        /// <summary>
        /// WebDAVの接続ユーティリティ
        /// </summary>
        /// <param name="policy">サーバ認証用カスタム証明書の取り扱い方の設定</param>
        /// <param name="log">ログの設定</param>
        /// <param name="authInfo">WebDAVサーバに対する認証情報</param>
        public WebDAVConnection(CustomCertificatePolicy policy, LogManager log, AuthInfomation authInfo, string loggerName)
            : this(policy, log, loggerName)
        {
            // The constructor chain has already registered the policy before AddCredential runs. A
            // credential error therefore leaves the policy in the static map even though
            // construction fails.
            this.AddCredential(authInfo);
        }

        /// <summary>
        /// WebDAVの接続ユーティリティ。
        /// </summary>
        /// <param name="policy">サーバ認証用カスタム証明書の取り扱い方の設定</param>
        /// <param name="log">ログの設定</param>
        /// <param name="authInfo">WebDAVサーバに対する認証情報</param>
        /// <param name="proxy">プロキシサーバの設定</param>
		public WebDAVConnection(CustomCertificatePolicy policy, LogManager log, AuthInfomation authInfo, WebProxy  proxy, string loggerName)
            : this(policy, log, authInfo, loggerName)
        {
            this.proxy = proxy;
        }

        /// <summary>
        /// 証明書に関するカスタムデリゲート
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        protected static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Validity is judged from the certificate's own date strings against local time. These
            // strings are produced and parsed with the current culture, so the round trip keeps
            // its meaning on one machine.
            string effectiveDateString = certificate.GetEffectiveDateString();
            string expirationDateString = certificate.GetExpirationDateString();
            DateTime effectiveDate = DateTime.Parse(effectiveDateString);
            DateTime expirationDate = DateTime.Parse(expirationDateString);
            bool expired = false;
            // The expired flag covers both "not yet valid" and "past expiry". It only matters when
            // a policy exists, since the no-policy path relies on sslPolicyErrors alone.
            if ((effectiveDate > DateTime.Now) || (DateTime.Now > expirationDate))
            {
                expired = true;
            }
            // Policies are looked up only when the sender is a WebRequest, because the host comes
            // from its RequestUri. Any other sender, or a host with no registered policy, falls
            // through to the last line, which accepts only a certificate with no errors.
            if (sender is WebRequest)
            {
                WebRequest request = (WebRequest)sender;
                lock (policyHash.SyncRoot)
                {
                    CustomCertificatePolicy policy = (CustomCertificatePolicy)policyHash[request.RequestUri.Host.ToLower()];
                    if (policy != null)
                    {
                        // Chain errors are forgiven only when policy.UntrustRoot is set. Otherwise
                        // the reason is stored in LastCertificateProblem and the handshake fails,
                        // which later surfaces as a TrustFailure WebException in
                        // WebExceptionProcess.
                        if (((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None) && !policy.UntrustRoot)
                        {
                            policy.LastCertificateProblem = CERT_E_UNTRUSTEDROOT;
                            return false;
                        }
                        // A host name mismatch is rejected whatever the policy allows.
                        if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != SslPolicyErrors.None)
                        {
                            policy.LastCertificateProblem = CERT_E_CN_NO_MATCH;
                            return false;
                        }
                        // Date problems are forgiven only when policy.Expired is set. The checks
                        // run in a fixed order (chain, then name, then dates), so a certificate
                        // with several problems records only the first one.
                        if (expired && !policy.Expired)
                        {
                            policy.LastCertificateProblem = CERT_E_EXPIRED;
                            return false;
                        }
                        // Reached when every check above either passed or was forgiven by the
                        // policy.
                        return true;
                    }
                }
            }
            // No policy for this host: only a certificate without problems is accepted.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

		  /// <summary>
		  /// Overridable gate for request creation. MakeRequestWithNoLock throws
		  /// CreateConnectionFailException when it returns false. FileDownload calls it only for
		  /// its exception, because it ignores the result.
		  /// </summary>
		  protected virtual bool CheckRequest()
		  {
           // FYI: if文が通る事はありえません。
           if (myCredentialCache == null)
           {
              throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 2));
           }
           return true;
        }


        /// <summary>
        /// パスがフルパスかどうか
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>true:フルパス、false:フルパスではない</returns>
        public static bool IsUriFullPath(string path)
        {
            if (path.StartsWith("http://", StringComparison.Ordinal) ||
                path.StartsWith("https://", StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// URLの最後のスラッシュ除去
        /// </summary>
        /// <param name="str">URL</param>
        /// <returns>末尾のスラッシュを除去したURL</returns>
        public static string RemoveLastSlash(string str)
        {
            // Removes exactly one trailing slash and leaves a lone "/" as it is. "a//" becomes
            // "a/", which is why callers apply it three times to strip up to three slashes.
            if (str.Length >= 2 && str.EndsWith("/", StringComparison.Ordinal))
            {
                //最後の文字でない限りは、stringの先頭から、最後の文字を除いた文字列を返す
                return str.Substring(0, str.Length - 1);
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// Gives exactly one trailing slash when the input had at most one: "a" and "a/" both give
        /// "a/". "a//" gives "a//", because only one slash is removed before the new one is added.
        /// </summary>
        public static string AppendLastSlash(string str)
        {
            return RemoveLastSlash(str) + "/";
        }

        /// <summary>
        /// Webエラー処理のときに処理する。
        /// 例外を発生させる。
        /// </summary>
        /// <param name="ex">WebException</param>
        /// <param name="request"></param>
        public virtual void WebExceptionProcess(WebException ex, HttpWebRequest request)
        {
            // StringBuilerにログメッセージを記録していく。
            StringBuilder msgLog = new StringBuilder();
            // Logs the failure and, for most transport statuses and several HTTP statuses, throws
            // a typed exception. For a ProtocolError with status 305, 400, 403, 404, 405, 406, 423
            // or an unlisted code, and for statuses outside this switch, it only logs and returns.
            // Every caller therefore follows it with its own throw.
            msgLog.Append("\r\n");
            msgLog.Append("Error ---------------------- \r\n");
            msgLog.Append("Status: " + ex.Status + "\r\n");
            switch (ex.Status)
            {
                case WebExceptionStatus.RequestCanceled:
                case WebExceptionStatus.Timeout:
                    msgLog.Append(ResourceMessage.GetMessage(typeof(ConnectionTimeOutException), 1));
                    msgLog.Append("\r\n");
                    msgLog.Append("----------------------------\r\n");
                    log.WriteLog(msgLog.ToString());
                    // The inner WebException is processed recursively, and that call throws its
                    // own typed exception for a transport status. The outer
                    // ConnectionTimeOutException is reached only when the inner call merely logs,
                    // for example for an inner ProtocolError 404.
                    if (ex.InnerException != null && ex.InnerException is WebException)
                    {
                        log.WriteLog("Inner Error is ...\r\n");
                        WebExceptionProcess((WebException)ex.InnerException, request);
                    }
                    // An aborted request reports RequestCanceled, so a request cancelled by
                    // TimeOutTimerCallBack also ends here as ConnectionTimeOutException.
                    throw new ConnectionTimeOutException();

                case WebExceptionStatus.NameResolutionFailure:
                    msgLog.Append(ResourceMessage.GetMessage(typeof(NameResolutionFailureException), 1));
                    msgLog.Append("\r\n");
                    msgLog.Append("----------------------------\r\n");
                    log.WriteLog(msgLog.ToString());
                    if (ex.InnerException != null && ex.InnerException is WebException)
                    {
                        log.WriteLog("Inner Error is ...\r\n");
                        WebExceptionProcess((WebException)ex.InnerException, request);
                    }
                    throw new NameResolutionFailureException();

                case WebExceptionStatus.ConnectFailure:
                    msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 4));
                    msgLog.Append("\r\n");
                    msgLog.Append("----------------------------\r\n");
                    log.WriteLog(msgLog.ToString());
                    if (ex.InnerException != null && ex.InnerException is WebException)
                    {
                        log.WriteLog("Inner Error is ...\r\n");
                        WebExceptionProcess((WebException)ex.InnerException, request);
                    }
                    throw new ConnectFailureException();

                // Raised when the certificate callback returned false. The specific reason is not
                // part of this exception; it is stored on the host's registered policy as
                // LastCertificateProblem.
                case WebExceptionStatus.TrustFailure:
                    msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 30));
                    msgLog.Append("\r\n");
                    msgLog.Append("----------------------------\r\n");
                    log.WriteLog(msgLog.ToString());
                    throw new TrustFailureException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 5), ex);

                case WebExceptionStatus.KeepAliveFailure:
                    msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 133));
                    msgLog.Append("\r\n");
                    msgLog.Append("----------------------------\r\n");
                    log.WriteLog(msgLog.ToString());
                    throw new KeepAliveFailureException();

                case WebExceptionStatus.ConnectionClosed:
                    msgLog.Append(ResourceMessage.GetMessage(typeof(ConnectionClosedException), 1));
                    msgLog.Append("\r\n");
                    log.WriteLog(msgLog.ToString());
                    log.WriteLog(ex);
                    throw new ConnectionClosedException();

                case WebExceptionStatus.ProtocolError:
                    // A ProtocolError can come without a Response object. In that case only the
                    // status and the exception are logged, and the caller decides what to throw.
                    if (ex.Response != null)
                    {
                        // Refreshes lastCookie even from an error reply, so a cookie set with a
                        // 4xx answer is still replayed on the next request. This needs both
                        // cookieURI and the request, and callers that pass null skip it.
                        if (this.cookieURI != null && request != null)
                        {
                            this.lastCookie = request.CookieContainer.GetCookies(this.cookieURI);
                        }

                        msgLog.Append("Error Status Code : " + (int)((HttpWebResponse)ex.Response).StatusCode + " " + ((HttpWebResponse)ex.Response).StatusCode + "\r\n");
                        msgLog.Append("Error Status Description : " + ((HttpWebResponse)ex.Response).StatusDescription + "\r\n");

                        switch (((HttpWebResponse)ex.Response).StatusCode)
                        {
                            // A 207 that arrives as an error becomes whatever exception
                            // WebDavExceptionFactory builds from the multistatus body.
                            case (HttpStatusCode)WebDAVStatusCode.MultiStatus:
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                throw WebDavExceptionFactory.CreateFromMultiStatusXML((HttpWebResponse)ex.Response);

                            case HttpStatusCode.BadRequest:
                                msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 31));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                break;

                            case HttpStatusCode.Unauthorized:
                                msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 32));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                // The X-NG-Login-Failed-Reason header value, which may be null, is
                                // passed to UnauthorizedException as the reason the login failed.
                                throw new UnauthorizedException(ex.Response.Headers.Get("X-NG-Login-Failed-Reason"), ex);

                            case HttpStatusCode.UseProxy:
                                msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 33));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                break;

                            case HttpStatusCode.Forbidden:
                                msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 34));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                break;

                            case HttpStatusCode.NotFound:
                                msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 35));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                break;

                            case HttpStatusCode.MethodNotAllowed:
                                // The response's method is logged in brackets before the message,
                                // e.g. "[MKCOL]" for a refused directory creation.
                                msgLog.Append("[" + ((HttpWebResponse)ex.Response).Method + "]　" + ResourceMessage.GetMessage(typeof(WebDAVConnection), 36));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                break;

                            case HttpStatusCode.NotAcceptable:
                                msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 37));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                break;

                            case (HttpStatusCode)WebDAVStatusCode.Locked:
                                msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 129));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                break;

                            case HttpStatusCode.ProxyAuthenticationRequired:
                                msgLog.Append(ResourceMessage.GetMessage(typeof(WebDAVConnection), 38));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                throw new ProxyAuthenticationRequiredException();

                            case HttpStatusCode.UnsupportedMediaType:
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                // An HTTP 415 reply is reported as VirusFoundException.
                                throw new VirusFoundException(ex);

                            case HttpStatusCode.InternalServerError:
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                throw new InternalServerErrorException(ex);

                            case HttpStatusCode.ServiceUnavailable:
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                throw new ServiceUnavailableException(ex);

                            case (HttpStatusCode)WebDAVStatusCode.InsufficientStorage:
                                msgLog.Append(ResourceMessage.GetMessage(typeof(InsufficientStorageException), 1));
                                msgLog.Append("\r\n");
                                msgLog.Append("----------------------------\r\n");
                                log.WriteLog(msgLog.ToString());
                                throw new InsufficientStorageException(ex);

                            //リファレンス文字列に示される値として定義されていない場合
                            default:
                                break;
                        }
                    }
                    else
                    {
                        msgLog.Append("ProtocolError (Unknown) ");
                        msgLog.Append("\r\n");
                        log.WriteLog(msgLog.ToString());
                        log.WriteLog(ex);
                    }
                    break;

                // Statuses without a case above, such as UnknownError from a bare new
                // WebException(), are only logged together with the exception.
                default:
                    log.WriteLog(msgLog.ToString());
                    log.WriteLog(ex);
                    break;
            }
        }

        /// <summary>
        /// WebDAVサーバへのアカウントとパスワードを設定する。
        /// </summary>
        /// <param name="usrAcc">ユーザーアカウント</param>
        /// <param name="password">パスワード</param>
        public void AddCredential(string usrAcc, string password)
        {
            // Checks run in order: null user name, empty user name, then null password, each with
            // its own message. An empty password is accepted.
            if (usrAcc == null)
            {
                throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 40));
            }
            else if (usrAcc == "")
            {
                throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 41));
            }

            if (password == null)
            {
                throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 42));
            }
            //このオブジェクトはスレッドセーフじゃないのでここで同期をとらない。
            myCredentialCache.UserName = usrAcc;
            myCredentialCache.Password = password;
        }

        /// <summary>
        /// WebDAVサーバへのアカウントとパスワードを設定する。
        /// </summary>
        /// <param name="info">WebDAVサーバに対する認証情報</param>
        public void AddCredential(AuthInfomation info)
        {
            AddCredential(info.UsrAcc, info.Password);
        }

        /// <summary>
        /// プロキシーサーバ認証用アカウントとパスワードを設定する。
        /// </summary>
        /// <param name="info">WebDAVサーバに対する認証情報</param>
        public void AddProxyCredential(AuthInfomation info)
        {
            // Does nothing when proxy is null. Otherwise it replaces any earlier proxy credentials
            // with a new NetworkCredential.
            if (proxy != null)
            {
                proxy.Credentials = new NetworkCredential(info.UsrAcc, info.Password);
            }
        }

        /// <summary>
        /// WebDAVの基本コネクション以下を作成する
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        protected HttpWebRequest MakeRequestWithNoLock(string requestUri, string method)
        {
            // Passes true, so the URI gets placeholder substitution, slash collapsing and
            // trailing-slash trimming. Only the OPTIONS probe passes false, because it has already
            // done this work itself.
            return this.MakeRequestWithNoLock(requestUri, method, true);
        }

        protected HttpWebRequest MakeRequestWithNoLock(string requestUri, string method, bool replaceUserPath)
        {
            // A false result becomes CreateConnectionFailException before any request object
            // exists.
            if (!this.CheckRequest())
            {
                throw new CreateConnectionFailException(requestUri, method, null, null);
            }
            if (replaceUserPath)
            {
                requestUri = this.ReplaceUserPath(requestUri);
                // requestUriの最後に"/"が連続している場合は削る
                requestUri = WebDAVConnection.RemoveLastSlash(requestUri);
                requestUri = WebDAVConnection.RemoveLastSlash(requestUri);
                requestUri = WebDAVConnection.RemoveLastSlash(requestUri);
            }
            try
            {
                // URLEncode escapes spaces and similar characters, and also '#', '+', ';' and '&',
                // so a path segment containing them reaches the server as one literal name. Paths
                // are therefore expected in unescaped form.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(WebDAVConnection.URLEncode(requestUri)));
                // OPTIONS is sent without PreAuthenticate. Every other method sends credentials
                // with the first request to a URI the client has already authenticated against,
                // which avoids an extra 401 round trip.
                if (method != "OPTIONS")
                {
                    request.PreAuthenticate = true;
                }
                // リクエスト中のセッションを維持
                request.KeepAlive = true;
                // Credential choice: with DisableSSO the stored credential is always used.
                // Otherwise the operating system's default credentials are used unless a user name
                // or password has been stored. Whenever the stored credential is used, the header
                // X-NG-Authorization: Basic is added.
                if (this.disableSSO)
                {
                    request.Credentials = this.myCredentialCache;
                    request.Headers.Add("X-NG-Authorization", "Basic");
                }
                else
                {
                    request.Credentials = CredentialCache.DefaultCredentials;
                    // OSの認証情報に加えて、入力された認証情報も有効にする。
                    if ((this.myCredentialCache.UserName != "")
                        || (this.myCredentialCache.Password != ""))
                    {
                        request.Credentials = this.myCredentialCache;
                        request.Headers.Add("X-NG-Authorization", "Basic");
                    }
                    else
                    {
                        // Connection sharing is switched on only in the default-credential case,
                        // so later requests can reuse an already authenticated connection instead
                        // of authenticating again.
                        request.UnsafeAuthenticatedConnectionSharing = true;
                    }
                }
                // クライアント証明書
                if (this.policy.ClientCertificate != null)
                {
                    // The client certificate comes from the instance policy, so every request of
                    // this instance presents the same certificate.
                    request.ClientCertificates.Add(this.policy.ClientCertificate);
                }

                // HTTPヘッダの設定
                request.Method = method;
                // The protocol version must be fixed before the body is written. FileSetReadOnly
                // relies on this by changing it between creating the request and calling
                // MakeRequestInsertXml.
                request.ProtocolVersion = this.httpVersion;
                request.UserAgent = WebDAVConnection.UserAgent;
                // DebugFlag entries are static, so switching one on affects every instance. This
                // flag replaces the normal User-Agent with a fixed string.
                if (DebugFlag[(int)DebugFlagType.UserAgent])
                {
                    request.UserAgent = "Microsoft Data Access Internet Publishing Provider DAV";
                }
                // With the ContentLanguage flag, fixed English and Japanese language headers are
                // added to every request.
                if (DebugFlag[(int)DebugFlagType.ContentLanguage])
                {
                    request.Headers.Add("Content-Language", "en-us");
                    request.Headers.Add("Accept-Language", "ja, en-us;q=0.2");
                }
                if (DebugFlag[(int)DebugFlagType.Pragma])
                {
                    // プロキシのキャッシュを利用しない（lock関連でサーバとやりとりをしたい）
                    request.Headers.Add("Pragma", "no-cache");
                }
                if (DebugFlag[(int)DebugFlagType.Translate])
                {
                    request.Headers.Add("Translate", "f");
                }
                // Each request gets a new container. Replaying lastCookie into it is the only way
                // cookies carry over from one request to the next.
                request.CookieContainer = new CookieContainer();
                if (this.lastCookie != null)
                {
                    request.CookieContainer.Add(this.lastCookie);
                }
                request.Proxy = this.proxy;

                // PROPFIND and HEAD get the shorter timeout. The OPTIONS probe overrides this
                // value again with optionsTimeOut.
                if (method == "PROPFIND" || method == "HEAD")
                {
                    request.Timeout = this.propFindTimeOut;
                }
                else
                {
                    request.Timeout = this.otherTimeOut;
                }

                // MaxIdleTime belongs to the ServicePoint shared by all requests to this host. The
                // 20-second idle limit therefore applies to every pooled connection to it, not
                // only to this request.
                request.ServicePoint.MaxIdleTime = 20 * 1000;

                return request;
            }
            catch (System.Net.WebException ex)
            {
                // WebExceptionProcess may already throw a typed exception. If it only logs, the
                // failure is wrapped in CreateConnectionFailException like the other creation
                // errors below.
                this.WebExceptionProcess(ex, null);
                this.log.WriteLog(ex);
                throw new CreateConnectionFailException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 6), ex, requestUri, method, null, null);
            }
            catch (ArgumentNullException ex)
            {
                this.log.WriteLog(ex);
                throw new CreateConnectionFailException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 6), ex, requestUri, method, null, null);
            }
            catch (ArgumentException ex)
            {
                this.log.WriteLog(ex);
                throw new CreateConnectionFailException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 6), ex, requestUri, method, null, null);
            }
            catch (NotSupportedException ex)
            {
                this.log.WriteLog(ex);
                throw new CreateConnectionFailException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 6), ex, requestUri, method, null, null);
            }
            catch (System.Security.SecurityException ex)
            {
                this.log.WriteLog(ex);
                throw new CreateConnectionFailException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 6), ex, requestUri, method, null, null);
            }
            catch (UriFormatException ex)
            {
                this.log.WriteLog(ex);
                throw new CreateConnectionFailException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 6), ex, requestUri, method, null, null);
            }
        }

        /// <summary>
        /// WebDAVの基本コネクションに任意ヘッダを追加して作成する
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="method"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        protected HttpWebRequest MakeRequestWithNoLock(string requestUri, string method, NameValueCollection headers)
        {
            // Builds the base request, then adds the caller's headers. ArgumentNullException, for
            // example from a null collection, and NotSupportedException are rethrown as
            // CreateConnectionFailException with the headers attached; other exceptions pass
            // through unchanged.
            try
            {
                HttpWebRequest request = this.MakeRequestWithNoLock(requestUri, method);
                request.Headers.Add(headers);
                return request;
            }
            catch (System.ArgumentNullException ex)
            {
                throw new CreateConnectionFailException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 7), ex, requestUri, method, null, headers);
            }
            catch (System.NotSupportedException ex)
            {
                throw new CreateConnectionFailException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 8), ex, requestUri, method, null, headers);
            }
        }

        /// <summary>
        /// WebDAVのコネクション(Body付き)を作成する。安全。
        /// ロック取得
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="method"></param>
        /// <param name="xmlBody"></param>
        /// <returns></returns>
        protected HttpWebRequest MakeRequest(string requestUri, string method, string xmlBody)
        {
            // The lock covers both building the request and writing its body, so no other thread
            // can start a request on this instance halfway through.
            lock (syncObject)
            {
                HttpWebRequest request = this.MakeRequestWithNoLock(requestUri, method);
                return this.MakeRequestInsertXml(request, xmlBody);
            }
        }

        /// <summary>
        /// リクエストにXMLのBodyを書き込んで返す
        /// </summary>
        /// <param name="request"></param>
        /// <param name="xmlBody"></param>
        /// <returns></returns>
        protected HttpWebRequest MakeRequestInsertXml(HttpWebRequest request, string xmlBody)
        {
            Stream requestStream = null;
            try
            {
                // ContentLength is the UTF-8 byte count, not the character count: the 3-character
                // body "aéb" is 4 bytes. It has to be set before GetRequestStream is called.
                request.ContentType = "text/xml";

                byte[] bodyBytes = Encoding.UTF8.GetBytes(xmlBody);
                request.ContentLength = bodyBytes.Length;

                // Opening the request stream connects to the server, so connection and certificate
                // failures surface here as WebException.
                requestStream = request.GetRequestStream();
                requestStream.Write(bodyBytes, 0, bodyBytes.Length);
                requestStream.Close();
                // Setting the variable to null after Close keeps the finally block from closing it
                // a second time. The finally block therefore only closes the stream when a write
                // failed partway.
                requestStream = null;

                return request;
            }
            catch (WebException ex)
            {
                // Logs the request and lets WebExceptionProcess throw a typed exception if it can.
                // Otherwise the original WebException is rethrown.
                log.WriteLog(request);
                this.WebExceptionProcess(ex, null);
                throw ex;
            }
            finally
            {
                if (requestStream != null)
                {
                    requestStream.Close();
                }
            }
        }

        /// <summary>
        /// WebDAVのコネクション(Body付き)を作成する。
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="method"></param>
        /// <param name="xmlBody"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        private HttpWebRequest MakeRequest(string requestUri, string method, string xmlBody, NameValueCollection headers)
        {
            HttpWebRequest request = null;
            // Only null is rejected. An empty body is allowed; it is how the ContentLength debug
            // flag sends a PROPFIND without a body.
            if (xmlBody == null)
            {
                throw new CreateConnectionFailException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 43), requestUri, method, xmlBody, headers);
            }

            try
            {
                // Same locking as the three-argument MakeRequest, but the caller's headers, such
                // as Depth, If or Timeout, are added before the body is written.
                lock (syncObject)
                {
                    request = this.MakeRequestWithNoLock(requestUri, method, headers);
                    return this.MakeRequestInsertXml(request, xmlBody);
                }
            }
            catch (CreateConnectionFailException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// OPTIONメソッドをリクエストし、WebDAVか判定する。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool IsDAVServer(string path)
        {
			// Up to five attempts, one second apart, retrying only RecoverableErrorException and
			// XmlException. For example, four recoverable failures followed by a success return
			// after about four seconds. After five failures the last caught exception is thrown,
			// following one more sleep. Any other exception leaves at once.
			Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.IsDAVServerInternal(path);
                }
				catch (RecoverableErrorException ex)
                {
					t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// 相手のサーバーがUNIX系であったらtrueを返す。
        /// </summary>
        /// <returns></returns>
        public bool IsUnixOSServer()
        {
            // Unknown (-1) and Windows (1) both give false, so false does not prove a Windows
            // server. The result means something only after an OPTIONS reply with X-NG-Platform.
            if (this.serverOS != -1)
            {
                return this.serverOS == 0;
            }
            return false;
        }

        /// <summary>
        /// OPTIONメソッドをリクエストし、WebDAVか判定する。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected virtual bool IsDAVServerInternal(string path)
        {
            // Only a positive result is cached. A server that answered once without a DAV header
            // is probed again on the next call.
            if (this.isDAV)
            {
                return true;
            }

            String requestUri = path;
            // The URI is normalized here because MakeRequestWithNoLock is called with
            // replaceUserPath false below. A Location taken from a redirect is therefore used
            // exactly as the server sent it.
            requestUri = this.ReplaceUserPath(requestUri);
            // requestUriの最後に"/"が連続している場合は削る
            requestUri = WebDAVConnection.RemoveLastSlash(requestUri);
            requestUri = WebDAVConnection.RemoveLastSlash(requestUri);
            requestUri = WebDAVConnection.RemoveLastSlash(requestUri);
            // Two passes allow one redirect. The first pass may replace requestUri from a 301,
            // 302, 303, 307 or 308 Location and continue. If the second pass redirects again, the
            // loop ends and false is returned.
            for (int j = 0; j < 2; j++)
            {
                HttpWebResponse response = null;
                try
                {
                    HttpWebRequest request = null;
                    lock (this.syncObject)
                    {
                        request = this.MakeRequestWithNoLock(requestUri, "OPTIONS", false);
                        // Redirects are followed by hand, so the loop can repeat the probe against
                        // the new location with its own timeout and headers.
                        request.AllowAutoRedirect = false;
                        this.log.WriteLog(request);
                        // Overrides the method-based timeout that MakeRequestWithNoLock set.
                        request.Timeout = optionsTimeOut;
                        // Opening and closing the request stream sends the OPTIONS request with an
                        // empty body while the lock is held. The wait for the reply happens
                        // outside the lock.
                        request.GetRequestStream().Close();
                    }
                    response = (HttpWebResponse)request.GetResponse();
                    // Cookieを探す
                    string[] pathPart = path.Split('/');
                    string cookieUriPart = pathPart[0] + "/" + pathPart[1] + "/";
                    for (int i = 2; i < pathPart.Length; i++)
                    {
                        cookieUriPart = cookieUriPart + pathPart[i] + "/";
                        try
                        {
                            this.lastCookie = request.CookieContainer.GetCookies(new Uri(cookieUriPart));
                            if (this.lastCookie != null && this.lastCookie.Count > 0)
                            {
                                this.cookieURI = new Uri(cookieUriPart);
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    this.log.WriteLog(response);

                    // Only 200 counts as a full answer. Headers are read into flags in any order,
                    // and the option list is interpreted after the loop because the enabling
                    // headers may come after X-NG-Proself-Enable.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        //デフォルトfalse
                        bool isPublicWeb = false;
                        //デフォルトfalse
                        bool isMail = false;
                        String[] proselfOption = null;
                        foreach (string headerName in response.Headers.Keys)
                        {
                            switch (headerName)
                            {
                                case "DAV":
                                    //responseヘッダー 'DAV: 1,2' が含まれている場合値セット
                                    if (response.Headers[headerName].IndexOf("1", StringComparison.Ordinal) >= 0)
                                    {
                                        // IndexOf("1") matches any value containing that digit,
                                        // such as "1,2" or "2,1". A DAV header without it leaves
                                        // isDAV false.
                                        this.isDAV = true;
                                    }
                                    break;

                                case "X-NG-Proself-Version":
                                    //ヘッダーの値をそのままProselfVersionにセット
                                    this.proselfVersion = new Version(response.Headers[headerName]);
                                    // isProself is set only after the version parses. A malformed
                                    // X-NG-Proself-Version makes new Version throw; the general
                                    // catch logs it and the probe ends without setting the flag.
                                    this.isProself = true;
                                    break;

                                case "X-NG-Proself-Enable":
                                    //ヘッダーの値を ',' で区切り、文字列の配列に格納
                                    if (response.Headers[headerName] != "")
                                    {
                                        // Split on ',' without trimming; each piece is compared
                                        // exactly in the loop after the header scan.
                                        proselfOption = response.Headers[headerName].Split(',');
                                    }
                                    break;

                                case "X-NG-Readonly-Enable":
                                    //読み取り専用フラグを立てる
                                    this.proselfPermission |= ProselfPermission.ReadOnly;
                                    break;

                                case "X-NG-Publicweb-Enable":
                                    // Only recorded here. The flag lets the
                                    // w/u/wx/ux/wxu/uxu/wxa/uxa options take effect after the
                                    // header loop.
                                    isPublicWeb = true;
                                    break;

                                case "X-NG-Sendmail-Enable":
                                    // Only recorded here. The flag lets the wm and um options take
                                    // effect after the header loop.
                                    isMail = true;
                                    break;

                                case "X-NG-Primary":
                                    //ヘッダー内容をdecode
                                    this.primary = WebDAVConnection.URLDecode(response.Headers[headerName]);
                                    break;

                                case "X-NG-User":
                                    //ヘッダー内容をdecode
                                    this.serverUser = WebDAVConnection.URLDecode(response.Headers[headerName]);
                                    break;

                                case "X-NG-CryptoFile-Enable":
                                    // Only "2" enables random-access encryption. "1" and every
                                    // other value map to DisableRandomAccess.
                                    if (response.Headers[headerName] == "2")
                                    {
                                        this.cryptofileversion = CryptoFileVersion.EnableRandomAccess;
                                    }
                                    //ランダムアクセス可能な暗号化が無効の時
                                    else if (response.Headers[headerName] == "1")
                                    {
                                        this.cryptofileversion = CryptoFileVersion.DisableRandomAccess;
                                    }
                                    else
                                    {
                                        this.cryptofileversion = CryptoFileVersion.DisableRandomAccess;
                                    }
                                    break;

                                case "X-NG-Host":
                                    //ヘッダー内容をdecode
                                    this.publicHost = WebDAVConnection.URLDecode(response.Headers[headerName]);
                                    break;

                                case "X-NG-Platform":  // "w": Windows
                                    // Only the exact lower-case "w" marks Windows (1). Any other
                                    // platform string, including "W", sets 0, which IsUnixOSServer
                                    // reports as true.
                                    String platform = WebDAVConnection.URLDecode(response.Headers[headerName]);
                                    if (platform != null)
                                    {
                                        try
                                        {
                                            // wでwindowsなら1 , それ以外なら0
                                            this.serverOS = platform.Equals("w", StringComparison.Ordinal) ? 1 : 0;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    break;
                            }
                        }
                        //レスポンスにProselfOptionの項目があった場合
                        if (proselfOption != null)
                        {
                            // Each option is compared with every pattern. Because the matches are
                            // exact, "wx" adds only WebPublicMailAuthForce and not WebPublic.
                            foreach (string option in proselfOption)
                            {
                                //"X-NG-Publicweb-Enable"があった場合
                                if (isPublicWeb)
                                {
                                    // Web公開
                                    if (option == "w")
                                    {
                                        this.proselfPermission |= ProselfPermission.WebPublic;
                                    }
                                    // 配送
                                    if (option == "u")
                                    {
                                        this.proselfPermission |= ProselfPermission.Delivery;
                                    }
                                    // Web公開でメール認証を強制する
                                    if (option == "wx")
                                    {
                                        this.proselfPermission |= ProselfPermission.WebPublicMailAuthForce;
                                    }
                                    // 配送でメール認証を強制する
                                    if (option == "ux")
                                    {
                                        this.proselfPermission |= ProselfPermission.DeliveryMailAuthForce;
                                    }
                                    // Web公開でメール認証を任意で使用する
                                    if (option == "wxu")
                                    {
                                        this.proselfPermission |= ProselfPermission.WebPublicMailAuthUse;
                                    }
                                    // 配送でメール認証を任意で使用する
                                    if (option == "uxu")
                                    {
                                        this.proselfPermission |= ProselfPermission.DeliveryMailAuthUse;
                                    }
                                    // Web公開で匿名のメール認証
                                    if (option == "wxa")
                                    {
                                        this.proselfPermission |= ProselfPermission.WebPublicMailAuthAnonymous;
                                    }
                                    // 配送で匿名のメール認証
                                    if (option == "uxa")
                                    {
                                        this.proselfPermission |= ProselfPermission.DeliveryMailAuthAnonymous;
                                    }
                                }
                                //"X-NG-Sendmail-Enable"があった場合
                                if (isMail)
                                {
                                    // Web公開でメール送信可能
                                    if (option == "wm")
                                    {
                                        this.proselfPermission |= ProselfPermission.WebPublicSendMail;
                                    }
                                    // 配送でメール送信可能
                                    if (option == "um")
                                    {
                                        this.proselfPermission |= ProselfPermission.DeliverySendMail;
                                    }
                                }
                            }
                        }

                        //NULLでない 且つ 文字列が空でない
                        if (this.myCredentialCache != null && this.myCredentialCache.UserName != "")
                        {
                            //クレデンシャルキャッシュからユーザー名を取得
                            this.user = this.myCredentialCache.UserName;
                        }
                        //ユーザー名小文字設定がなされているかどうかのフラグ
                        else if (this.userToLower)
                        {
                            // Without a stored credential name, user falls back to the local login
                            // name, which fits the default-credential path of
                            // MakeRequestWithNoLock. UserToLower lower-cases it, e.g. "UserA"
                            // becomes "usera".
                            this.user = System.Environment.UserName.ToLower();
                        }
                        else
                        {
                            this.user = System.Environment.UserName;   // ユーザ名取得
                        }
                        // Returns isDAV, so a 200 without a DAV header still fills user, primary
                        // and the permissions but reports false.
                        return this.isDAV;
                    }
                    //リダイレクト対応
                    else if (response.StatusCode == HttpStatusCode.Moved || response.StatusCode == HttpStatusCode.Redirect || response.StatusCode == HttpStatusCode.TemporaryRedirect || response.StatusCode == HttpStatusCode.SeeOther || response.StatusCode == (HttpStatusCode)308)
                    {
                        string previousRequestUri = requestUri;
                        requestUri = response.Headers["Location"];
                        if (requestUri.StartsWith("/"))
                        {
                            string[] previousRequestUriElement = previousRequestUri.Split('/');
                            if (previousRequestUriElement.Length >= 3)
                            {
                                requestUri = previousRequestUriElement[0] + "/" + previousRequestUriElement[1] + "/" + previousRequestUriElement[2] + requestUri;
                            }
                        }
                        continue;
                    }
                    // Any other non-error status, e.g. 204, means the server is not treated as
                    // WebDAV.
                    return false;
                }
                #region 続きのcatchたち
                catch (WebException ex)
                {
                    // Redirect statuses that arrive through a ProtocolError get the same Location
                    // handling as above.
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse errorResponse = (HttpWebResponse)ex.Response;
                        HttpStatusCode statusCode = errorResponse.StatusCode;
                        //リダイレクト対応
                        if (statusCode == HttpStatusCode.Moved || statusCode == HttpStatusCode.Redirect || statusCode == HttpStatusCode.TemporaryRedirect || statusCode == HttpStatusCode.SeeOther || statusCode == (HttpStatusCode)308)
                        {
                            string previousRequestUri = requestUri;
                            requestUri = errorResponse.Headers["Location"];
                            if (requestUri.StartsWith("/"))
                            {
                                string[] previousRequestUriElement = previousRequestUri.Split('/');
                                if (previousRequestUriElement.Length >= 3)
                                {
                                    requestUri = previousRequestUriElement[0] + "/" + previousRequestUriElement[1] + "/" + previousRequestUriElement[2] + requestUri;
                                }
                            }
                            continue;
                        }
                    }
                    // Non-redirect failures go through WebExceptionProcess, which throws typed
                    // exceptions such as UnauthorizedException or ConnectionTimeOutException. Only
                    // the failures it merely logs become OptionsException.
                    this.WebExceptionProcess(ex, null);
                    throw new OptionsException(path, ex.Message, ex);
                }
                catch (Exception ex)
                {
                    this.log.WriteLog(ex);
                    throw ex;   //例外再送出
                }
                #endregion
                finally
                {
                    // The response is closed on every path, including continue, because the
                    // finally block runs before the next pass of the loop.
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }
            // Reached after two redirects in a row.
            return false;
        }

        /// <summary>
        /// Proselfかどうか
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>true:Proselfである。　false:Proselfではない。</returns>
        public virtual bool IsProself(string path)
        {
            // Runs the probe only while isDAV is false. A probe that throws propagates, and a
            // server that is not WebDAV is probed again on every call.
            if (!this.isDAV)
            {
                this.IsDAVServer(path);
            }

            return this.isProself;
        }

        /// <summary>
        /// fromFileからtoFileに移動。上書きはしない。
        /// </summary>
        /// <param name="fromFile">アクセス元のサーバファイル</param>
        /// <param name="toFile">アクセス先のファイル</param>
        /// <returns>boolean 成功true/失敗false </returns>
        public virtual bool FileMove(string fromFile, string toFile)
        {
            return this.FileMove(fromFile, toFile, false);
        }

        /// <summary>
        /// fromFileからtoFileに移動する。
        /// </summary>
        /// <param name="fromFile">アクセス元のサーバファイル</param>
        /// <param name="toFile">アクセス先のファイル</param>
        /// <param name="overWrite">上書きするかどうか</param>
        /// <returns>boolean 成功true/失敗false </returns>
        public virtual bool FileMove(string fromFile, string toFile, bool overWrite)
        {
            return this.FileMove(fromFile, toFile, overWrite, null);
        }

        /// <summary>
        /// fromFileからtoFileに移動する。
        /// </summary>
        /// <param name="fromFile">アクセス元のサーバファイル</param>
        /// <param name="toFile">アクセス先のファイル</param>
        /// <param name="overWrite">上書きするかどうか</param>
        /// <param name="lockDiscovery">ロック情報</param>
        /// <returns>boolean 成功true/失敗false </returns>
        public virtual bool FileMove(string fromFile, string toFile, bool overWrite, LockDiscovery lockDiscovery)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                //アクセス元とアクセス先が同一のときはエラー
                if (fromFile == toFile)
                {
                    // Compared before any trailing slash is trimmed, so "/a/" and "/a" do not
                    // trigger this check.
                    throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 9));
                }
                // One trailing slash is trimmed from each path. MakeRequestWithNoLock trims the
                // request URI further, but the Destination value is trimmed only here.
                fromFile = RemoveLastSlash(fromFile);
                toFile = RemoveLastSlash(toFile);
                NameValueCollection headers = new NameValueCollection();
                string destinationSpec = "";
                if (IsUriFullPath(toFile))
                {
                    destinationSpec = toFile;
                }
                else
                {
                    destinationSpec = this.RequestServer + toFile;
                }
                // Destination is built by hand, so it gets the same ${primary}/${user}
                // substitution and URLEncode that MakeRequestWithNoLock applies to the request
                // URI. This keeps both URIs in the same form.
                destinationSpec = URLEncode(this.ReplaceUserPath(destinationSpec));
                headers.Add("Destination", destinationSpec);
                if (overWrite)
                {
                    // Overwrite T lets the server replace an existing target. F makes it refuse,
                    // which WebDAV reports as 412 Precondition Failed, mapped to its own message
                    // below.
                    headers.Add("Overwrite", "T");
                }
                else
                {
                    headers.Add("Overwrite", "F");
                }
                string path = IsUriFullPath(fromFile) ? fromFile : this.RequestServer + fromFile;
                // ロックしているトークンがあれば、If:ヘッダで指定する。
                if (lockDiscovery != null)
                {
                    headers.Add("If", "<" + WebDAVConnection.URLEncode(path) + "> (<" + lockDiscovery.LockToken + ">)");
                }
                lock (syncObject)
                {
                    // リクエスト送信
                    request = this.MakeRequestWithNoLock(path, "MOVE", headers);
                    // Closing the empty request stream sends the request while the lock is still
                    // held.
                    request.GetRequestStream().Close();
                }
                this.log.WriteLog(request);
                // The Timer fires once, request.Timeout plus 10 seconds after it is armed, and
                // calls Abort. A finished call disposes it in finally, so it only acts when
                // GetResponse is stuck past its own timeout.
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                // Every method that sends a request does this cookie refresh after success, which
                // keeps lastCookie current for the next request.
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);
                // 201 means a new target was created and 204 that an existing one was replaced;
                // both count as success.
                if (response.StatusCode == HttpStatusCode.Created ||
                    response.StatusCode == HttpStatusCode.NoContent)
                {
                    return true;
                }
                else if (response.StatusCode == (HttpStatusCode)WebDAVStatusCode.MultiStatus)
                {
                    // 一部失敗、
                    throw WebDavExceptionFactory.CreateFromMultiStatusXML(response);
                }
                else
                {
                    throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 11));
                }
            }
            catch (WebException ex)
            {
                // WebExceptionProcess throws first for transport failures and for 207, 401, 407,
                // 415, 500, 503 and 507. Only the remaining statuses reach the message mapping
                // below, which always ends in WebDAVException.
                this.WebExceptionProcess(ex, request);
                string errorMessage = ex.Message;

                if (ex.Response != null)
                {
                    switch (((HttpWebResponse)ex.Response).StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 13);
                            break;

                        case HttpStatusCode.NotFound:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 14);
                            break;

                        case HttpStatusCode.Conflict:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 15);
                            break;

                        case HttpStatusCode.PreconditionFailed:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 16);
                            break;

                        case (HttpStatusCode)WebDAVStatusCode.Locked:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 132);
                            break;

                        case HttpStatusCode.BadGateway:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 17);
                            break;

                        //リファレンス文字列に示される値として定義されていない場合
                        default:
                            break;
                    }
                    log.WriteLog(errorMessage);
                }
                else
                {
                    errorMessage = ex.Message;
                }
                throw new WebDAVException(errorMessage, ex);
            }
            catch (InsufficientStorageException ex)
            {
                this.log.WriteLog(ex);
                throw ex;

            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                // Closing the response returns its connection to the pool, and disposing the Timer
                // cancels any pending abort.
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// file1の複製をfile2として生成する。
        /// </summary>
        /// <param name="fromFile">アクセス元のサーバファイル</param>
        /// <param name="toFile">アクセス先のサーバファイル</param>
        public virtual void FileCopy(string fromFile, string toFile)
        {
            // The result is discarded. A failed copy still surfaces, because the three-argument
            // form throws instead of returning false.
            this.FileCopy(fromFile, toFile, false);
        }

        /// <summary>
        /// file1の複製をfile2として生成する。
        /// </summary>
        /// <param name="file1">コピー元のサーバファイルのアドレス</param>
        /// <param name="file2">コピー先のサーバファイルのアドレス</param>
        /// <param name="overWrite">上書きするか</param> <returns>boolean 成功true/失敗false </returns>
        public virtual bool FileCopy(string file1, string file2, bool overWrite)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                //コピー元とコピー先が同一のときはエラー
                if (file1 == file2)
                {
                    // Unlike FileMove, no trailing slash is trimmed before this comparison or in
                    // Destination. Only MakeRequestWithNoLock trims the request URI.
                    throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 10));
                }

                NameValueCollection headers = new NameValueCollection();

                string destinationSpec = "";
                if (IsUriFullPath(file2))
                {
                    destinationSpec = file2;
                }
                else
                {
                    destinationSpec = this.RequestServer + file2;
                }
                // Destination gets the same placeholder substitution and encoding that the request
                // URI receives inside MakeRequestWithNoLock.
                destinationSpec = URLEncode(this.ReplaceUserPath(destinationSpec));
                headers.Add("Destination", destinationSpec);
                if (overWrite)
                {
                    headers.Add("Overwrite", "T");
                }
                else
                {
                    headers.Add("Overwrite", "F");
                }

                lock (syncObject)
                {
                    // リクエスト送信
                    if (IsUriFullPath(file1))
                    {
                        request = this.MakeRequestWithNoLock(file1, "COPY", headers);
                    }
                    else
                    {
                        request = this.MakeRequestWithNoLock(this.RequestServer + file1, "COPY", headers);
                    }
                    request.GetRequestStream().Close();
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);
                // 201 for a new copy and 204 for a replaced target both count as success.
                if (response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.NoContent)
                {
                    return true;
                }
                else if (response.StatusCode == (HttpStatusCode)WebDAVStatusCode.MultiStatus)
                {
                    // 207 マルチステータス: 一部失敗の理由を例外として投げる。
                    throw WebDavExceptionFactory.CreateFromMultiStatusXML(response);
                }
                else
                {
                    throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 18));
                }
            }
            catch (WebException ex)
            {
                // As in FileMove, statuses that WebExceptionProcess does not throw for are mapped
                // to copy-specific messages and wrapped in WebDAVException.
                this.WebExceptionProcess(ex, request);
                string errorMessage = ex.Message;
                if (ex.Response != null)
                {
                    switch (((HttpWebResponse)ex.Response).StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 20);
                            break;

                        case HttpStatusCode.NotFound:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 21);
                            break;

                        case HttpStatusCode.Conflict:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 22);
                            break;

                        case HttpStatusCode.PreconditionFailed:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 23);
                            break;

                        case (HttpStatusCode)WebDAVStatusCode.Locked:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 131);
                            break;

                        case HttpStatusCode.BadGateway:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 24);
                            break;

                        //リファレンス文字列に示される値として定義されていない場合
                        default:
                            break;
                    }
                    log.WriteLog(errorMessage);
                }
                else
                {
                    errorMessage = ex.Message;
                }
                throw new WebDAVException(errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// file削除DELETEメソッド
        /// URLで指名されたリソースを削除するためのHTTPメソッド。
        /// </summary>
        /// <param name="file">URL完全一致</param>
        /// <returns>boolean 成功true/失敗false </returns>
        public virtual bool FileRemove(string file)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                // Only 204 counts as success below; a 200 or 202 reply ends in
                // DeleteMethodException.
                lock (syncObject)
                {
                    // リクエスト送信
                    request = IsUriFullPath(file) ? this.MakeRequestWithNoLock(file, "DELETE") : this.MakeRequestWithNoLock(this.RequestServer + file, "DELETE");
                    request.GetRequestStream().Close();
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return true;
                }
                else if (response.StatusCode == (HttpStatusCode)WebDAVStatusCode.MultiStatus)
                {
                    // 一部失敗(おそらくロックされているファイルが中にあって、削除できないとか)
                    try
                    {
                        // The factory's exception is caught here only when it is a LockException,
                        // which becomes DeleteMethodException with the locked-resource message.
                        // Any other type leaves through the general catch, which logs it and
                        // rethrows it.
                        throw WebDavExceptionFactory.CreateFromMultiStatusXML(response);
                    }
                    catch (LockException ex)
                    {
                        throw new DeleteMethodException(file, ResourceMessage.GetMessage(typeof(WebDAVConnection), 130), ex);
                    }
                }
                else
                {
                    throw new DeleteMethodException(file, ResourceMessage.GetMessage(typeof(WebDAVConnection), 46));
                }
            }
            catch (WebException ex)
            {
                 // The default message is taken before WebExceptionProcess, which may throw a
                 // typed exception instead. It only matters for statuses that it merely logs.
                 string errorMessage =  ex.Message;

                this.WebExceptionProcess(ex, request);

                if (ex.Response != null)
                {
                    switch (((HttpWebResponse)ex.Response).StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 25);
                            break;

                        case HttpStatusCode.NotFound:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 26);
                            break;

                        case HttpStatusCode.Conflict:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 27);
                            break;

                        case HttpStatusCode.PreconditionFailed:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 28);
                            break;

                        case (HttpStatusCode)WebDAVStatusCode.Locked:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 130);
                            break;

                        case HttpStatusCode.BadGateway:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 29);
                            break;

                        //リファレンス文字列に示される値として定義されていない場合
                        default:
                            break;
                    }
                    log.WriteLog(errorMessage);
                }
                else 
                {
                    errorMessage = ex.Message;
                }


                // Always wraps the failure with the file path, so callers can catch
                // DeleteMethodException for every HTTP failure that WebExceptionProcess lets
                // through.
                throw new DeleteMethodException(file, errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// リモートファイルにローカルからアップロードをする。
        /// </summary>
        /// <param name="localPath">ローカルファイル</param>
        /// <param name="serverPath">サーバファイル</param>
        /// <param name="startbytes">ローカルファイルの開始ポイント[byte]</param>
        /// <param name="enableResume">アップロードを再開するかどうか</param>
        /// <param name="lockToken">ロックトークン</param>
        /// <returns></returns>
        public virtual UploadThread FileUpload(string localPath, string serverPath, long startbytes, bool enableResume, string lockToken, string lang)
        {
            return FileUpload(localPath, serverPath, startbytes, -1, enableResume, lockToken, lang);
        }

        /// <summary>
        /// リモートファイルにローカルからアップロードをする。
        /// </summary>
        /// <param name="localPath">ローカルファイル</param>
        /// <param name="serverPath">サーバファイル</param>
        /// <param name="startbytes">ローカルファイルの開始ポイント[byte]</param>
        /// <param name="endbytes">ローカルファイルの終了ポイント[byte]。-1を指定すると、ファイルの終わりまでをアップロードする。</param>
        /// <param name="enableResume">アップロードを再開するかどうか</param>
        /// <param name="lockToken">ロックトークン</param>
        /// <param name="lang">言語情報</param>
        /// <returns></returns>
        public virtual UploadThread FileUpload(string localPath, string serverPath, long startbytes, long endbytes, bool enableResume, string lockToken, string lang)
        {
            // IsProself(serverPath) runs on the calling thread while the UploadThread is
            // constructed, and may send an OPTIONS request before any upload starts. The thread
            // receives references to the current policy, log, credential, proxy, divide size and
            // lastCookie. Because a later refresh assigns a new collection to lastCookie, the
            // thread keeps the collection it was given.
            try
            {
                // アップロードは排他制御を行わない。
                // WebDAVConnectionを用いるクラスでは、
                // アップロード開始前に排他ロック、終了後解除を行なうこと。
                UploadThread ut = new UploadThread(localPath, serverPath, startbytes, endbytes, this.policy, this.log, this.myCredentialCache, this.proxy, this.IsProself(serverPath), enableResume, this.uploadDivideSize, this.lastCookie, this)
                {
                    EncryptKey = this.encryptKey,
                    HttpVersion = this.httpVersion,
                    LockToken = lockToken,
                    Lang = lang
                };
                // The method returns right after Start. The caller follows progress and completion
                // through the returned UploadThread, whose Thread property is set before the
                // thread starts.
                System.Threading.Thread uploadThread = new System.Threading.Thread(new System.Threading.ThreadStart(ut.Run));
                uploadThread.Name = "OblaNexFileUpload";
                ut.Thread = uploadThread;
                uploadThread.Start();

                return ut;
            }
            catch (Exception ex)
            {
                // Only failures in construction or start arrive here; errors during the transfer
                // happen on the other thread.
                log.WriteLog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// サーバファイルをローカルにダウンロードする。
        /// </summary>
        /// <param name="downFile">ダウンロード先のローカルファイル</param>
        /// <param name="srcFile">ダウンロード元のサーバファイル</param>
        /// <param name="startBytes">ダウンロードを開始するバイト数</param>
        public virtual DownloadThread FileDownload(string downFile, string srcFile, long startBytes)
        {
            return this.FileDownload(downFile, srcFile, startBytes, -1);
        }

        /// <summary>
        /// サーバファイルをローカルにダウンロードする。
        /// </summary>
        /// <param name="downFile">ダウンロード先のローカルファイル</param>
        /// <param name="srcFile">ダウンロード元のサーバファイル</param>
        /// <param name="startBytes">ダウンロードを開始するバイト数</param>
        /// <param name="endBytes">ダウンロードを終了するバイト数。-1は、最終バイトまでを意味する。</param>
        public virtual DownloadThread FileDownload(string downFile, string srcFile, long startBytes, long endBytes)
        {
            // Uses the instance encryptKey as it is when the call is made.
            return this.FileDownload(downFile, srcFile, startBytes, endBytes, this.encryptKey);
        }

        /// <summary>
        /// サーバファイルをローカルにダウンロードする。
        /// </summary>
        /// <param name="downFile">ダウンロード先のローカルファイル</param>
        /// <param name="srcFile">ダウンロード元のサーバファイル</param>
        /// <param name="startBytes">ダウンロードを開始するバイト数</param>
        /// <param name="endBytes">ダウンロードを終了するバイト数。-1は、最終バイトまでを意味する。</param>
        /// <param name="eKey">暗号化キー</param>
        public virtual DownloadThread FileDownload(string downFile, string srcFile, long startBytes, long endBytes, string eKey)
        {
            // The return value is ignored; only an exception from CheckRequest stops the download.
            this.CheckRequest();
            try
            {
                // srcFile is always appended to RequestServer, unlike most methods here, which
                // also accept full URLs. IsProself is asked about the same combined URL before the
                // thread starts.
                DownloadThread downloadThread = new DownloadThread(downFile, this.RequestServer + srcFile, startBytes, endBytes, this.policy, this.log, this.myCredentialCache, this.proxy, this.IsProself(this.RequestServer + srcFile), this.lastCookie, this)
                    { EncryptKey = eKey, HttpVersion = this.httpVersion };
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(downloadThread.Run));
                thread.Name = "OblaNexFileDownloadThread";
                downloadThread.Thread = thread;
                thread.Start();
                return downloadThread;
            }
            catch (Exception ex)
            {
                log.WriteLog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// サーバファイルをローカルにダウンロードする。
        /// </summary>
        /// <param name="downFile">ダウンロード先のローカルファイル</param>
        /// <param name="srcFile">ダウンロード元のサーバファイル</param>
        public virtual DownloadThread FileDownload(string downFile, string srcFile)
        {
            return this.FileDownload(downFile, srcFile, 0);
        }

        /// <summary>
        /// 排他ロックを要求する。
        /// </summary>
        /// <param name="file">ロックを行うファイル</param>
        /// <returns>ロックに成功したらtrue,失敗したらfalse</returns>
        public virtual bool FileLock(string file)
        {
            LockDiscovery lockDiscovery = null;
            // Timeout 0 sends no Timeout header, so the server chooses how long the lock lasts.
            return FileLock(file, 0, null, out lockDiscovery);
        }

        /// <summary>
        /// 排他ロックを要求する。
        /// </summary>
        /// <param name="file">ロックを行うファイル</param>
        /// <param name="timeout">有効時間</param>
        /// <param name="prevLockDiscovery">ロック情報</param>
        /// <param name="lockDiscovery">ロック結果</param>
        /// <returns>ロックに成功したらtrue,失敗したらfalse</returns>
        public virtual bool FileLock(string file, int timeout, LockDiscovery prevLockDiscovery, out LockDiscovery lockDiscovery)
        {
            // Shared is false and both modes are Auto, which FileLock resolves to ReadWrite access
            // and no sharing.
            return this.FileLock(file, timeout, false, LockFileAccess.Auto, LockFileShare.Auto, prevLockDiscovery, out lockDiscovery);
        }

        /// <summary>
        /// 拡張ロックを要求する。
        /// </summary>
        /// <param name="file">ロックを行うファイル</param>
        /// <returns>ロックに成功したらtrue,失敗したらfalse</returns>
        public virtual bool FileLock(string file, int timeout, bool shared, LockFileAccess lockFileAccess, LockFileShare lockFileShare, LockDiscovery prevLockDiscovery, out LockDiscovery lockDiscovery)
        {

            HttpWebRequest request = null;
            HttpWebResponse response = null;

            lockDiscovery = null;

            Timer timer = null;
            try
            {

                // Auto access follows the lock scope: shared gives Read and exclusive gives
                // ReadWrite. An explicit value is kept even if it does not match the scope.
                if (lockFileAccess == LockFileAccess.Auto)
                {
                    if (shared)
                    {
                        lockFileAccess = LockFileAccess.Read;
                    }
                    else
                    {
                        lockFileAccess = LockFileAccess.ReadWrite;
                    }
                }

                // Auto sharing follows the scope too: shared gives Read and exclusive gives None.
                // A default exclusive lock therefore stores the integer values of ReadWrite and
                // None as lockaccess and lockshare.
                if (lockFileShare == LockFileShare.Auto)
                {
                    if (shared)
                    {
                        lockFileShare = LockFileShare.Read;
                    }
                    else
                    {
                        lockFileShare = LockFileShare.None;
                    }
                }


                // LOCK body asking for a shared or exclusive write lock, with user as the owner
                // text. Only new locks send it; refreshes go without a body.
                StringBuilder builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                builder.Append("<D:lockinfo  xmlns:D=\"DAV:\">");
                builder.Append("<D:lockscope><D:");
                builder.Append(shared ? "shared" : "exclusive");
                builder.Append("/></D:lockscope>");
                builder.Append("<D:locktype><D:write/></D:locktype>");
                builder.Append("<D:owner>");
                builder.Append(this.user);
                builder.Append("</D:owner>");
                builder.Append("</D:lockinfo >");

                NameValueCollection headers = new NameValueCollection();

                // ロック有効時間
                if (timeout > 0)
                {
                    // A timeout of 600 sends "Timeout: Second-600"; zero or a negative value sends
                    // no Timeout header.
                    headers.Add("Timeout", "Second-" + timeout);
                }

                // ロック対象はリソース自身のみ
                headers.Add("Depth", "0");

                // A refresh carries the existing token in an If header and has no body, so the
                // server extends that lock instead of creating a new one.
                if (prevLockDiscovery != null)
                {
                    // もとのロック情報に対して、ロックを更新する。
                    // このとき、Lock-Token: ではなく、If: header フィールドで指定する。
                    string path = IsUriFullPath(file) ? file : this.RequestServer + file;
                    headers.Add("If", "<" + WebDAVConnection.URLEncode(path) + "> (<" + prevLockDiscovery.LockToken + ">)");
                    lock (syncObject)
                    {
                        if (IsUriFullPath(file))
                        {
                            request = this.MakeRequestWithNoLock(file, "LOCK", headers);
                        }
                        else
                        {
                            request = this.MakeRequestWithNoLock(this.RequestServer + file, "LOCK", headers);
                        }
                        request.GetRequestStream().Close();
                    }
                }
                else
                {
                    if (IsUriFullPath(file))
                    {
                        // MakeRequest takes syncObject itself, so this branch needs no explicit
                        // lock.
                        request = this.MakeRequest(file, "LOCK", builder.ToString(), headers);
                    }
                    else
                    {
                        request = this.MakeRequest(this.RequestServer + file, "LOCK", builder.ToString(), headers);
                    }
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);

                // Both a new lock and a refresh must answer 200. Any other non-error status, 201
                // included, becomes LockException.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new LockException(file, ResourceMessage.GetMessage(typeof(LockException), 4));
                }
                // The lockdiscovery body provides the token used below and returned through
                // lockDiscovery. A body without one is an error even though the server reported
                // success.
                lockDiscovery = LockDiscovery.CreateFromStream(response.GetResponseStream());
                if (lockDiscovery == null)
                {
                    throw new LockDiscoveryNullException(file);
                }

                NameValueCollection ifHeaders = new NameValueCollection();
                // This If header names file exactly as passed. The request URI, by contrast, had
                // RequestServer put in front of a relative path.
                ifHeaders.Add("If", "<" + WebDAVConnection.URLEncode(file) + "> (<" + lockDiscovery.LockToken + ">)");

                HttpWebResponse tmp = null;

                try
                {
                    #region ロック情報の記述etc
                    NameValueCollection nameValues = new NameValueCollection();

                    // 独自プロパティを定義してロック情報を記述する。
                    // 読み取り専用フラグ
                    if (this.proselfVersion != null && this.proselfVersion.CompareTo(new Version(4, 0)) < 0)
                    {
                        // Servers below version 4.0 also get readonly="2". A null proselfVersion,
                        // meaning no probe has run, skips this property.
                        nameValues.Add("readonly", "2");
                    }

                    // 排他モード
                    nameValues.Add("lockaccess", ((int)lockFileAccess).ToString());

                    // 共有モード
                    nameValues.Add("lockshare", ((int)lockFileShare).ToString());

                    // The access and share modes are stored as custom properties, written under
                    // the new lock token, so that other clients can read how the file is locked.
                    // The response body is read to its end before closing.
                    tmp = this.PutPropertys(file, nameValues, "http://www.elribex.co.jp/proself/", ifHeaders);
                    Stream readStream = tmp.GetResponseStream();
                    while (readStream.ReadByte() != -1)
                    {
                    }
                    readStream.Close();
                }
                catch (WebDAVException ex)
                {
                    // A 404 from this PROPPATCH is tolerated: the lock already succeeded, so true
                    // is returned without the mode properties. PutPropertys wraps the WebException
                    // inside a WebDAVException, which is why the status is read from
                    // InnerException.
                    if (ex.InnerException is WebException)
                    {
                        WebException webX = (WebException)ex.InnerException;
                        if (webX.Response != null && ((HttpWebResponse)webX.Response).StatusCode == HttpStatusCode.NotFound)
                        {
                            return true;
                        }
                    }
                    throw ex;
                }
                #endregion
                finally
                {
                    if (tmp != null)
                    {
                        try
                        {
                            tmp.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return true;
            }
            catch (WebException ex)
            {
                // For LOCK failures that WebExceptionProcess lets through, 403 and 423 get their
                // own messages and everything else becomes the generic LockException.
                this.WebExceptionProcess(ex, request);
                if (ex.Response != null)
                {
                    switch (((HttpWebResponse)ex.Response).StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            throw new LockException(file, ResourceMessage.GetMessage(typeof(LockException), 2), ex);
                        // 423 Locked (RFC4918 11.3)
                        case (HttpStatusCode)WebDAVStatusCode.Locked:
                            throw new LockException(file, ResourceMessage.GetMessage(typeof(LockException), 3), ex);
                    }
                }
                throw new LockException(file, ResourceMessage.GetMessage(typeof(LockException), 1), ex);
            }
            catch (Exception ex)
            {
                // LockException and LockDiscoveryNullException thrown inside the try block also
                // pass through here and are logged before they are rethrown.
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    try
                    {
                        response.Close();
                    }
                    catch (Exception)
                    {
                    }
                    response = null;
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <returns>失敗したらnull</returns>
        public virtual LockDiscovery GetLock(string file)
        {
            HttpWebResponse response = null;
            try
            {
                // Asks only for DAV:lockdiscovery with Depth 0 and returns whatever
                // LockDiscovery.CreateFromStream builds from the body. The response is closed in
                // finally after parsing.
                response = this.GetItemProperty(file, new string[] { "lockdiscovery" }, new string[] { "DAV:" });
                return LockDiscovery.CreateFromStream(response.GetResponseStream());
            }
            catch (WebDAVMethodException ex)
            {
                // issue #19814 add Issue #24834
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    // A missing resource counts as having no lock. The method returns null instead
                    // of throwing, whether the 404 arrives inside a WebDAVMethodException or as a
                    // bare WebException.
                    return null;
                }
                throw ex;
            }
            catch (WebException ex)
            {
                // issue #19814
                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    switch (statusCode)
                    {
                        // Issue #24834 404 Not foundの場合は、ここで処理を終了する。
                        case HttpStatusCode.NotFound:
                            return null;
                    }
                }
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Web公開のパラメータを取得する。
        /// </summary>
        /// <param name="file">ファイルのパス（例：/dav/user17/Public/readme.txt）</param>
        /// <returns>WebPublicパラメータ。</returns>
        public virtual WebPublicParameter GetWebPublicParameter(string file)
        {
            // Property names and namespaces come from WebPublicParameter, which keeps the request
            // and the parser in step. The response is closed even if parsing throws.
            HttpWebResponse response = this.GetItemProperty(file, WebPublicParameter.GetPropertys(), WebPublicParameter.GetNamespaces());
            try
            {
                return WebPublicParameter.CreateFromStream(response.GetResponseStream());
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// サーバから初期値を取得する。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual ServerCoercionContainer GetServerDefault(string file, bool isDelivery)
        {
            // Same five-attempt, one-second retry as the other wrappers. A null result from the
            // internal method is returned at once and not retried.
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.GetServerDefaultInternal(file, isDelivery);
                }
                catch (RecoverableErrorException ex)
                {
                    t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// サーバから初期値を取得する。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        protected virtual ServerCoercionContainer GetServerDefaultInternal(string file, bool isDelivery)
        {
            // Returns null instead of throwing when the server lacks X-NG-Proself-Version or is
            // older than 2.13. IsProself runs the probe that makes proselfVersion non-null for the
            // comparison that follows.
            if (!this.IsProself(file))
            {
                return null;
            }
            if (this.proselfVersion.CompareTo(new Version(2, 13)) < 0)
            {
                return null;
            }
            HttpWebResponse response = null;

            try
            {
                NameValueCollection headers = new NameValueCollection();
                if (isDelivery)
                {
                    // The header asks for delivery ("u") or web-public ("w") defaults. The
                    // PROPFIND for displayname only carries the request, and the defaults come
                    // back in the XML body.
                    headers.Add("X-NG-QUERY-DEFAULT-PROP", "u");
                }
                else
                {
                    headers.Add("X-NG-QUERY-DEFAULT-PROP", "w");
                }

                response = this.GetItemProperty(file, new[] { "displayname" }, new[] { "DAV:" }, headers);

                this.log.WriteLog(response);
                XmlDocument xml = new XmlDocument();
                xml.Load(response.GetResponseStream());
                ServerCoercionContainer server = ServerCoercionContainer.CreateFromXml(xml);
                // The container gets the probed server version alongside the parsed defaults.
                server.ProselfVersion = this.proselfVersion;
                return server;
            }
            catch (WebException ex)
            {
                // A WebException that WebExceptionProcess only logs gives null, the same result as
                // an unsupported server.
                this.WebExceptionProcess(ex, null);
                return null;
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
            }
        }

        /// <summary>
        /// 排他ロックをはずす。
        /// </summary>
        /// <param name="file">ロックを解除したいファイル</param>
        /// <returns>ロック解除に成功したらtrue</returns>
        public virtual bool FileUnlock(string file)
        {
            // Fetches the current lock first. A resource without a lock becomes
            // LockDiscoveryNullException tagged with UNLOCK before any UNLOCK request is sent.
            LockDiscovery lockDiscovery = this.GetLock(file);
            if (lockDiscovery == null)
            {
                LockDiscoveryNullException ex = new LockDiscoveryNullException(file);
                ex.SetMethod("UNLOCK");
                throw ex;
            }

            return this.FileUnlock(file, lockDiscovery);
        }

        /// <summary>
        /// 排他ロックをはずす。
        /// </summary>
        /// <param name="file"></param>
        /// <returns>ロック解除に成功したらtrue</returns>
        public virtual bool FileUnlock(string file, LockDiscovery lockDiscovery)
        {
            // Null is allowed and triggers the same lookup as the one-argument overload.
            if (lockDiscovery == null)
            {
                lockDiscovery = this.GetLock(file);
            }
            if (lockDiscovery == null)
            {
                LockDiscoveryNullException ex = new LockDiscoveryNullException(file);
                ex.SetMethod("UNLOCK");
                throw ex;
            }
            // The owner check is an exact string comparison with user. A lock taken under a
            // differently cased name, for example before UserToLower was applied, is refused
            // before any request is sent.
            if (lockDiscovery.Owner != this.user)
            {
                throw new UnlockException(file, ResourceMessage.GetMessage(typeof(UnlockException), 2));
            }

            HttpWebRequest request = null;

            HttpWebResponse response = null;
            Timer timer = null;

            try
            {
                NameValueCollection headers = new NameValueCollection();
                // UNLOCK identifies the lock through the Lock-Token header, in angle brackets,
                // rather than through an If header.
                headers.Add("Lock-Token", "<" + lockDiscovery.LockToken + ">");
                lock (syncObject)
                {
                    if (IsUriFullPath(file))
                    {
                        request = this.MakeRequestWithNoLock(file, "UNLOCK", headers);
                    }
                    else
                    {
                        request = this.MakeRequestWithNoLock(this.RequestServer + file, "UNLOCK", headers);
                    }
                    request.GetRequestStream().Close();
                }
                this.log.WriteLog(request);

                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);

                // UNLOCK must answer 204; even a 200 reply counts as failure.
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    throw new UnlockException(file);
                }
                HttpWebResponse tmp = null;
                try
                {
                    #region ロック情報の記述
                    // Null values make PutPropertys send a remove block, which deletes the mode
                    // properties written by FileLock. No If header is sent because the lock has
                    // already been released.
                    NameValueCollection nameValues = new NameValueCollection();

                    // 独自プロパティのロック情報を削除する。
                    // 読み取り専用フラグを外す
                    if (this.proselfVersion != null && this.proselfVersion.CompareTo(new Version(4, 0)) < 0)
                    {
                        nameValues.Add("readonly", null); //プロパティの削除要求
                    }

                    nameValues.Add("lockaccess", null); //プロパティの削除要求
                    nameValues.Add("lockshare", null); //プロパティの削除要求

                    tmp = this.PutPropertys(file, nameValues, "http://www.elribex.co.jp/proself/", null);
                    Stream readStream = tmp.GetResponseStream();
                    while (readStream.ReadByte() != -1)
                    {
                    }
                    readStream.Close();
                }
                catch (WebDAVException ex)
                {
                    // A 404 during this cleanup still returns true, because the lock itself was
                    // released.
                    if (ex.InnerException is WebException)
                    {
                        WebException webX = (WebException)ex.InnerException;
                        if (webX.Response != null && ((HttpWebResponse)webX.Response).StatusCode == HttpStatusCode.NotFound)
                        {
                            return true;
                        }
                    }
                    throw ex;
                }
                #endregion
                finally
                {
                    if (tmp != null)
                    {
                        try
                        {
                            tmp.Close();
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
                return true;
            }
            catch (WebException ex)
            {
                // Passes null for the request, so WebExceptionProcess does no cookie refresh for
                // this method.
                this.WebExceptionProcess(ex, null);
                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    switch (statusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            throw new UnlockException(file, ResourceMessage.GetMessage(typeof(UnlockException), 2), ex);
                        // 404の場合は、ロック情報が無いものとして扱う。
                        case HttpStatusCode.NotFound:
                            // A 404 on UNLOCK is reported the same way as finding no lock at all.
                            LockDiscoveryNullException e = new LockDiscoveryNullException(file);
                            e.SetMethod("UNLOCK");
                            throw e;
                    }
                }
                throw new UnlockException(file, ResourceMessage.GetMessage(typeof(UnlockException), 1), ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    try
                    {
                        response.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                    response = null;
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// 公開解除をかける。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual void FileCancelWebPublic(string file, WebPublicParameter param)
        {
            // Only PublicAddress is taken from param.
            this.FileCancelWebPublic(file, param.PublicAddress);
        }

        /// <summary>
        /// 指定先のアドレスの公開解除をかける
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual void FileCancelWebPublic(string file, string publicAddress)
        {
            // Silently does nothing for a server without X-NG-Proself-Version, for versions below
            // 2.13, or for an empty or null address.
            if (!this.IsProself(file))
            {
                return;
            }
            if (this.proselfVersion.CompareTo(new Version(2, 13)) < 0)
            {
                return;
            }
            if ((publicAddress == "") || (publicAddress == null))
            {
                return;
            }

            NameValueCollection headers = new NameValueCollection();
            //公開解除を示すヘッダー
            headers.Add("X-NG-CANCEL-PUBLIC", "");

            try
            {
                // The cancellation is sent as a PROPPATCH of publicaddress carrying
                // X-NG-CANCEL-PUBLIC. PutProperty reads the reply to its end and closes it.
                this.PutProperty(file, "publicaddress", publicAddress, WebPublicParameter.GetXmlNamespace("publicaddress"), headers);
            }
            catch (WebDAVException ex)
            {
                // PutPropertysInternal wraps the WebException inside a WebDAVException, so the
                // HTTP status is read from InnerException. 400, 403 and 423 get cancel-specific
                // messages; anything else is rethrown unchanged.
                if (ex.InnerException != null &&
                    ex.InnerException is WebException &&
                    ((WebException)ex.InnerException).Status == WebExceptionStatus.ProtocolError)
                {
                    switch (((HttpWebResponse)((WebException)ex.InnerException).Response).StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 145), ex.InnerException);

                        case HttpStatusCode.Forbidden:
                            throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 146), ex.InnerException);

                        case (HttpStatusCode)WebDAVStatusCode.Locked:
                            throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 147), ex.InnerException);
                    }
                }
                throw ex;
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Web公開要求をかける。
        /// </summary>
        /// <param name="file"></param>
        /// <returns>サーバが返したX-NG-SET-PUBLICヘッダの値</returns>
        public virtual string FileSetWebPublic(string file, WebPublicParameter param, bool isChange, bool isDelivery)
        {
            // Returns an empty string instead of throwing when the server does not offer the
            // feature.
            if (!this.IsProself(file))
            {
                return "";
            }
            if (this.proselfVersion.CompareTo(new Version(2, 13)) < 0)
            {
                return "";
            }

            NameValueCollection headers = new NameValueCollection();
            //公開の変更か新規設定かを示すヘッダー
            if (isChange)
            {
                // X-NG-CHANGE-PUBLIC edits an existing public setting, and X-NG-SET-PUBLIC creates
                // a new one.
                headers.Add("X-NG-CHANGE-PUBLIC", "");
            }
            else
            {
                headers.Add("X-NG-SET-PUBLIC", "");
            }

            // 登録データ記録場所
            NameValueCollection props = new NameValueCollection();

            // Only non-default settings are sent: empty strings, a zero download count and false
            // flags add no property.
            if (param.PublicAddress != "")
            {
                props.Add("publicaddress_updateflg", "1");
                props.Add("publicaddress", param.PublicAddress);
            }
            if (param.IsExpire)
            {
                // Uses a 24-hour custom format with no culture given, so '/' and ':' are the
                // current culture's date and time separators.
                props.Add("publicexpire", param.Expire.ToString("yyyy/MM/dd HH:mm:ss"));
            }
            if (param.DownloadCount > 0)
            {
                props.Add("deleteafterdownload", param.DownloadCount.ToString());
            }
            if (param.Password != "")
            {
                props.Add("password", param.Password);
            }
            if (param.AfterSendMail)
            {
                props.Add("sendmailafterdownload", "1");
            }
            if (param.Comment != "")
            {
                props.Add("publiccomment", param.Comment);
            }

            if (param.MailAuthMailAddressList.Count > 0)
            {
                //メール認証
                props.Add("public_mailauth", "1");
                // Addresses are numbered from zero: two addresses give
                // public_mailauth_mailaddress_set_0 and public_mailauth_mailaddress_set_1.
                for (int i = 0; i < param.MailAuthMailAddressList.Count; i++)
                {
                    props.Add("public_mailauth_mailaddress_set_" + i, param.MailAuthMailAddressList[i]);
                }
            }

            if (param.MailAuthAnonymous)
            {
                //匿名のメール認証
                props.Add("public_mailauth", "1");
                props.Add("public_mailauth_anonymous", "1");
            }

            if (isDelivery)
            {
                //配送対応
                props.Add("publicmode", "upload");
                // Delivery mode always sends publicmode=upload, and adds publicfilenotvisible=1
                // only when uploaded files are to be hidden.
                if (param.UploadFileNotVisible)
                {
                    props.Add("publicfilenotvisible", "1");
                }
            }
            else
            {
                // Web公開対応
                if (!param.SubFolderNotVisible)
                {
                    // Web-public mode sends publicsubfoldernotvisible=0 only when subfolders are
                    // to be shown. When SubFolderNotVisible is true, no property is sent.
                    props.Add("publicsubfoldernotvisible", "0");
                }
            }

            HttpWebResponse response = null;
            try
            {
                // The server's result comes back in the X-NG-SET-PUBLIC response header, which is
                // returned as it is (null if the header is absent). The response is closed in
                // finally after the header has been read.
                response = this.PutPropertys(file, props, "http://www.elribex.co.jp/proself/", headers);
                return response.Headers["X-NG-SET-PUBLIC"];
            }
            catch (WebDAVException ex)
            {
                if (ex.InnerException != null &&
                    ex.InnerException is WebException &&
                    ((WebException)ex.InnerException).Status == WebExceptionStatus.ProtocolError)
                {
                    // As in FileCancelWebPublic, the HTTP status is read from the wrapped
                    // WebException, and 400, 403 and 423 get setting-specific messages.
                    switch (((HttpWebResponse)((WebException)ex.InnerException).Response).StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 142), ex.InnerException);

                        case HttpStatusCode.Forbidden:
                            throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 143), ex.InnerException);

                        case (HttpStatusCode)WebDAVStatusCode.Locked:
                            throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 144), ex.InnerException);
                    }
                }
                throw ex;
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    try
                    {
                        response.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 読み取り専用を設定または解除する。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public void FileSetReadOnly(string file, bool setReadonly)
        {
            // Returns without a request for a server without X-NG-Proself-Version or for versions
            // below 2.13.
            if (!this.IsProself(file))
            {
                return;
            }
            if (this.proselfVersion.CompareTo(new Version(2, 13)) < 0)
            {
                return;
            }

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            NameValueCollection headers = new NameValueCollection();
            Timer timer = null;
            try
            {
                // ACL request with an empty acl element. The added header alone tells the server
                // whether to set or clear read-only.
                StringBuilder requestStr = new StringBuilder();
                requestStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                requestStr.Append("<D:acl xmlns:D=\"DAV:\">");
                requestStr.Append("</D:acl>");
                if (setReadonly)
                {
                    //X-NG-SET-READONLYというヘッダーを付与する
                    headers.Add("X-NG-SET-READONLY", "");
                }
                else
                {
                    //X-NG-CANCEL-READONLYというヘッダーを付与する
                    headers.Add("X-NG-CANCEL-READONLY", "");
                }
                // Unlike most methods, the request is created and its body written without taking
                // syncObject.
                if (IsUriFullPath(file))
                {
                    request = this.MakeRequestWithNoLock(file, "ACL", headers);
                }
                else
                {
                    request = this.MakeRequestWithNoLock(this.RequestServer + file, "ACL", headers);
                }
                // Forced to HTTP/1.1 before MakeRequestInsertXml opens the request stream, after
                // which the version can no longer change.
                request.ProtocolVersion = new Version(1, 1);
                this.MakeRequestInsertXml(request, requestStr.ToString());
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                // Any status that does not throw counts as success; the status code is not
                // inspected.
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);
            }
            catch (WebException ex)
            {
                this.WebExceptionProcess(ex, request);
                // A missing response maps to status 0, which falls to the default case and throws
                // a WebDAVException with only the message.
                switch (ex.Response != null ? ((HttpWebResponse)ex.Response).StatusCode : (HttpStatusCode)0)
                {
                    case HttpStatusCode.BadRequest:
                        this.log.WriteLog(ResourceMessage.GetMessage(typeof(WebDAVConnection), 135));
                        throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 135), ex);

                    case HttpStatusCode.Forbidden:
                        this.log.WriteLog(ResourceMessage.GetMessage(typeof(WebDAVConnection), 134));
                        throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 134), ex);

                    default:
                        throw new WebDAVException(ex.Message);
                }
            }
            finally
            {
                if (response != null)
                {
                    try
                    {
                        response.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                    response = null;
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }

            return;
        }

        /// <summary>
        /// ディレクトリを作成する。
        /// mkdir -p と同じ挙動で作成する
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public virtual void FileMakeAllDirectorys(string directory)
        {
            try
            {
                // Recursive "mkdir -p": on 409 it creates the parent first and then tries this
                // level again. For "/dav/a/b" with only "/dav" present, MKCOL /dav/a/b gets 409,
                // the recursion creates /dav/a, and /dav/a/b then succeeds. A target that already
                // exists ends in MkColException, because that answer is not 409.
                this.FileMakeDirectory(directory);
            }
            catch (MkColException ex)
            {
                //MKCOLが409(Conflict)を返した[=存在していないディレクトリが含まれている]場合、
                //一つ上位のディレクトリを再帰的に作成して、ディレクトリを作る。
                {
                    if (ex.StatusCode == HttpStatusCode.Conflict)
                    {
                        // No slash left means there is no parent to create, so the original error
                        // is rethrown.
                        int index = directory.LastIndexOf("/");
                        if (index == -1)
                        {
                            throw ex;
                        }
                        this.FileMakeAllDirectorys(directory.Substring(0, index));
                        // This second attempt at the same level is not caught, so a failure after
                        // the parent was created propagates directly.
                        this.FileMakeDirectory(directory);
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// ディレクトリを作成する。
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public virtual void FileMakeDirectory(string directory)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                // Null or empty input is rejected before any request is made. The
                // ArgumentException passes through the general catch, which logs it and rethrows
                // it.
                if (directory == null || directory == "")
                {
                    throw new ArgumentException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 59), "file");
                }
                lock (syncObject)
                {
                    if (IsUriFullPath(directory))
                    {
                        request = this.MakeRequestWithNoLock(directory, "MKCOL");
                    }
                    else
                    {
                        request = this.MakeRequestWithNoLock(this.RequestServer + directory, "MKCOL");
                    }
                    request.GetRequestStream().Close();
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);
                // Any status that does not throw counts as success; 201 is not checked.
                return;
            }
            catch (WebException ex)
            {
                // The message stays empty for statuses other than 403, 405 and 409. The
                // MkColException still carries the WebException as its cause.
                string errorMessage = "";
                this.WebExceptionProcess(ex, request);
                if (ex.Response != null)
                {
                    switch (((HttpWebResponse)ex.Response).StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 63);
                            break;

                        case HttpStatusCode.MethodNotAllowed:
                            errorMessage = directory + ResourceMessage.GetMessage(typeof(WebDAVConnection), 64);
                            break;

                        case HttpStatusCode.Conflict:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 65);
                            break;

                        default:
                            break;
                    }
                }
                this.log.WriteLog(errorMessage);
                throw new MkColException(directory, errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                // Request and response are logged here again, after the logging in the try block,
                // on both success and failure.
                if (request != null)
                {
                    this.log.WriteLog(request);
                }
                if (response != null)
                {
                    this.log.WriteLog(response);
                    response.Close();
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// 指定パスの全プロパティを取得する。(Depth:0)
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual HttpWebResponse GetItemProperty(string file)
        {
            // Retry wrapper with five attempts, one second apart. The HttpWebResponse it returns
            // is open, and the caller must close it.
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.GetItemPropertyInternal(file);
                }
				catch (RecoverableErrorException ex)
                {
					t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// 指定パスの全プロパティを取得する。(Depth:0)
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        protected virtual HttpWebResponse GetItemPropertyInternal(string file)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;

            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                builder.Append("<D:propfind xmlns:D=\"DAV:\">");
                builder.Append("<D:allprop/>");
                builder.Append("</D:propfind>");
                // The ContentLength debug flag sends an empty PROPFIND body, which WebDAV treats
                // like allprop.
                if (DebugFlag[(int)DebugFlagType.ContentLength])
                {
                    builder = new StringBuilder();
                }
                // Depth 0 describes only the resource itself, not the members of a collection.
                NameValueCollection headers = new NameValueCollection {{"Depth", "0"}};

                if (IsUriFullPath(file))
                {
                    request = this.MakeRequest(file, "PROPFIND", builder.ToString(), headers);
                }
                else
                {
                    request = this.MakeRequest(this.RequestServer + file, "PROPFIND", builder.ToString(), headers);
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);

                // Returned open and unread. The abort Timer is disposed in finally, so reading the
                // body later is not covered by it.
                return response;
            }
            catch (WebException ex)
            {
                this.WebExceptionProcess(ex, request);

                string errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 80) + ex.Message;

                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    // 404 gets a not-found message. Every other status gets a generic prefix
                    // followed by the WebException text.
                    if (statusCode == HttpStatusCode.NotFound)
                    {
                        errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 79);
                    }
                }
                throw new PropFindException(file, errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (request != null)
                {
                    this.log.WriteLog(request);
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// プロパティから指定した情報を取得する
        /// </summary>
        /// <param name="file"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public virtual string GetItemProperty(string file, string propName, string nameSpace)
        {
            // XmlException from parsing the multistatus body is retried together with
            // RecoverableErrorException.
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.GetItemPropertyInternal(file, propName, nameSpace);
                }
                catch (RecoverableErrorException ex)
                {
					t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// プロパティから指定した情報を取得する
        /// </summary>
        /// <param name="file"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        protected virtual string GetItemPropertyInternal(string file, string propName, string nameSpace)
        {
            string[] PROPNAME = { propName };
            string[] namespaces = { nameSpace };
            HttpWebResponse response = null;
            Stream readStream = null;
            try
            {
                XmlDocument xml = new XmlDocument();
                //要素ノード
                XmlNode root = null;
                // Calls the public array-based GetItemProperty, which has its own five-attempt
                // loop. The retries nest, so up to 25 requests can be sent before this method
                // gives up.
                response = this.GetItemProperty(file, PROPNAME, namespaces);
                readStream = response.GetResponseStream();
                //読み取りストリームをロードする。
                xml.Load(readStream);
                readStream.Close();

                // Finds the multistatus element by local name only, so any namespace prefix is
                // accepted.
                foreach (XmlNode n in xml.ChildNodes)
                {
                    if (n.LocalName == "multistatus")
                    {
                        root = n;
                    }
                }

                // Requires the first child of multistatus to have children. The first element
                // whose local name matches propName wins, in any response or propstat and in any
                // namespace, including a propstat that reports 404 with an empty element.
                if (root != null && root.FirstChild.HasChildNodes)
                {
                    foreach (XmlNode res in root.ChildNodes)
                    {
                        if (res.LocalName == "response")
                        {
                            foreach (XmlNode propStat in res.ChildNodes)
                            {
                                //propstatが見つかったら、
                                if (propStat.LocalName == "propstat")
                                {
                                    foreach (XmlNode prop in propStat.ChildNodes)
                                    {
                                        //propタグが見つかったら、
                                        if (prop.LocalName == "prop")
                                        {
                                            foreach (XmlNode name in prop.ChildNodes)
                                            {
                                                //引数で与えられたプロパティ名と一致すれば値を返す。
                                                if (name.LocalName == propName)
                                                {
                                                    // Returns InnerXml rather than InnerText, so markup
                                                    // inside the property is kept. For example, a
                                                    // folder's resourcetype contains a collection
                                                    // element, which IsCollection searches for.
                                                    return name.InnerXml;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                //なければnull
                return null;
            }
            catch (System.Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (readStream != null)
                {
                    readStream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// 指定フォルダのクォータの問い合わせを行う。
        /// </summary>
        /// <param name="path">クォータ問い合わせしたいフォルダへのサーバーパス</param>
        /// <returns>クォータ情報。X-NG-GET-QUOTAヘッダの値</returns>
        public virtual string GetQuotaString(string path)
        {
            // Returns an empty string for a server without X-NG-Proself-Version and for every
            // failure, so an empty result means the quota is unknown.
            if (!this.IsProself(path))
            {
                return "";
            }
            NameValueCollection headers = new NameValueCollection();
            // The X-NG-GET-QUOTA request header makes the server put the quota in a response
            // header of the same name. displayname is requested only so the PROPFIND has a body.
            headers.Add("X-NG-GET-QUOTA", "");
            string[] props = { "displayname" };

            string[] nameSpaces = { "DAV:" };
            HttpWebResponse response = null;
            System.IO.Stream readStream = null;
            try
            {
                XmlDocument xml = new XmlDocument();
                response = this.GetItemProperty(path, props, nameSpaces, headers);
                readStream = response.GetResponseStream();
                // The body is parsed and then discarded; only the response header is used.
                xml.Load(readStream);
                readStream.Close();
                String quota = response.Headers.Get("X-NG-GET-QUOTA");
                if (quota != null)
                {
                    return quota;
                }
                return "";
            }
            catch (WebDAVException)
            {
                return "";
            }
            catch (System.Exception ex)
            {
                this.log.WriteLog(ex);
                return "";
            }
            finally
            {
                if (readStream != null)
                {
                    readStream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// ファイルサイズを返す。あわせて、reqsizeのアップロードが可能か問い合わせる。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual long GetFileSize(string file, long reqsize)
        {
            LockDiscovery lockDiscovery = null;
            // Wraps GetFileSizeAndLockDiscovery and discards the lock information.
            return GetFileSizeAndLockDiscovery(file, reqsize, ref lockDiscovery);
        }

        public virtual long GetFileSizeAndLockDiscovery(string file, long reqsize, ref LockDiscovery lockDiscovery)
        {
            NameValueCollection headers = new NameValueCollection();
            // reqsize is the planned upload size in bytes, e.g. 1048576 sends
            // "X-NG-QUERY-UPLOAD-V2: 1048576". The server answers in X-NG-QUERY-UPLOAD.
            headers.Add("X-NG-QUERY-UPLOAD-V2", reqsize.ToString());

            string[] props = { "getcontentlength", "lockdiscovery" };

            string[] nameSpaces = { "DAV:", "DAV:" };
            HttpWebResponse response = null;
            System.IO.Stream readStream = null;
            long fileSize = 0;
            try
            {
                XmlDocument xml = new XmlDocument();
                XmlNode root = null;
                response = this.GetItemProperty(file, props, nameSpaces, headers);
                readStream = response.GetResponseStream();
                xml.Load(readStream);
                readStream.Close();
                String queryUpload = response.Headers.Get("X-NG-QUERY-UPLOAD");
                // Even a successful PROPFIND can report "false", meaning the planned upload does
                // not fit. This exception is thrown before the size is parsed.
                if (queryUpload != null && queryUpload == "false")
                {
                    throw new InsufficientStorageException();
                }

                foreach (XmlNode n in xml.ChildNodes)
                {
                    if (n.LocalName == "multistatus")
                    {
                        root = n;
                    }
                }
                if (root != null && root.FirstChild.HasChildNodes)
                {
                    foreach (XmlNode res in root.ChildNodes)
                    {
                        if (res.LocalName == "response")
                        {
                            foreach (XmlNode propStat in res.ChildNodes)
                            {
                                //propstatが見つかったら、
                                if (propStat.LocalName == "propstat")
                                {
                                    foreach (XmlNode prop in propStat.ChildNodes)
                                    {
                                        //propタグが見つかったら、
                                        if (prop.LocalName == "prop")
                                        {
                                            foreach (XmlNode name in prop.ChildNodes)
                                            {
                                                // getcontentlength is parsed with long.Parse. A
                                                // missing element, as for a collection, leaves 0,
                                                // and non-numeric text throws FormatException
                                                // through the general catch.
                                                if (name.LocalName == props[0])
                                                {
                                                    fileSize = long.Parse(name.InnerText);
                                                }
                                                else if (name.LocalName == props[1])
                                                {
                                                    // Written only when the element appears, so
                                                    // otherwise the caller's ref value is kept.
                                                    lockDiscovery = ExtendLockDiscovery.CreateFromXmlNode(name);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return fileSize;
            }
            catch (WebDAVException ex)
            {
                // An error reply can also carry X-NG-QUERY-UPLOAD: "filesize" means the file
                // exceeds the size limit and "false" means there is not enough storage. Other
                // errors are rethrown unchanged.
                if (ex.InnerException is WebException)
                {
                    WebException webEx = (WebException)ex.InnerException;
                    if (webEx.Response != null)
                    {
                        String reason = webEx.Response.Headers.Get("X-NG-QUERY-UPLOAD");
                        if (reason != null && reason == "filesize")
                        {
                            throw new MaxUploadSizeExceededException();
                        }
                        else if (reason != null && reason == "false")
                        {
                            throw new InsufficientStorageException();
                        }
                    }
                }
                throw ex;   //そのほかについては再度おくる
            }
            catch (System.Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (readStream != null)
                {
                    readStream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// {名前空間,プロパティ}であらわされるプロパティの複数要素を取得する。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual HttpWebResponse GetItemProperty(string file, string[] propName, string[] nameSpace)
        {
            return GetItemProperty(file, propName, nameSpace, null);
        }

        public virtual HttpWebResponse GetItemProperty(string file, string[] propName, string[] nameSpace, NameValueCollection headers)
        {
            // headers may be null; the internal method then creates its own collection.
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.GetItemPropertyInternal(file, propName, nameSpace, headers);
                }
				catch (RecoverableErrorException ex)
				{
					t = ex;
                }
				catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// {名前空間,プロパティ}であらわされるプロパティの複数要素を取得する。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        protected virtual HttpWebResponse GetItemPropertyInternal(string file, string[] propName, string[] nameSpace, NameValueCollection headers)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;

            try
            {
                // Each distinct namespace gets one prefix in order of first appearance. {"DAV:",
                // "X:", "DAV:"} maps DAV: to Z1 and X: to Z2.
                Hashtable ht = new Hashtable();
                //名前空間ごとに、Z1, Z2, ... のprefixを割り当てる。
                int zIndex = 1;
                foreach (string namespaceType in nameSpace)
                {
                    if (!ht.ContainsKey(namespaceType))
                    {
                        ht[namespaceType] = "Z" + zIndex;
                        zIndex++;
                    }
                }

                #region 送る文字列の組み立て
                StringBuilder builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");

                //名前空間ごとに、xmlns宣言を追加する。
                builder.Append("<D:propfind xmlns:D=\"DAV:\"");
                // Hashtable key order is unspecified, so the xmlns declarations may come in any
                // order; only the prefix mapping matters.
                foreach (string n in ht.Keys)
                {
                    builder.Append(" xmlns:");
                    builder.Append((string)ht[n]);
                    builder.Append("=\"");
                    builder.Append(n);
                    builder.Append("\"");
                }
                builder.Append(">");

                builder.Append("<D:prop>");
                // propName and nameSpace are paired by index and must have the same length. The
                // pair ("getcontentlength", "DAV:") becomes <Z1:getcontentlength/>.
                for (int i = 0; i < propName.Length; i++)
                {
                    builder.Append("<");
                    builder.Append((string)ht[nameSpace[i]]);
                    builder.Append(":");
                    builder.Append(propName[i]);
                    builder.Append("/>");
                }
                builder.Append("</D:prop>");
                builder.Append("</D:propfind>");
                #endregion
                if (headers == null)
                {
                    headers = new NameValueCollection();
                }
                // Set replaces any Depth the caller gave with 0. The collection is the caller's
                // own object, so the caller's headers also contain Depth: 0 afterwards.
                headers.Set("Depth", "0");

                if (IsUriFullPath(file))
                {
                    if (headers != null)
                    {
                        request = this.MakeRequest(file, "PROPFIND", builder.ToString(), headers);
                    }
                    else
                    {
                        request = this.MakeRequest(file, "PROPFIND", builder.ToString());
                    }
                }
                else
                {
                    if (headers != null)
                    {
                        request = this.MakeRequest(this.RequestServer + file, "PROPFIND", builder.ToString(), headers);
                    }
                    else
                    {
                        request = this.MakeRequest(this.RequestServer + file, "PROPFIND", builder.ToString());
                    }
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);

                // Returned open. Callers such as GetLock and GetQuotaString close it after
                // reading.
                return response;
            }
            catch (WebException ex)
            {
                this.WebExceptionProcess(ex, request);
                string errorMessage = ex.Message;
                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    // Only 403 gets its own message. The PropFindException keeps the WebException
                    // as its inner exception.
                    if (statusCode == HttpStatusCode.Forbidden)
                    {
                        errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 87);
                    }
                }
                throw new PropFindException(file, errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// 指定リソースの全プロパティを取得する。(Depth:0)
        /// </summary>
        /// <returns></returns>
        public virtual Stream GetCollectionPropertyList(string file)
        {
            // Five attempts, one second apart. The returned stream belongs to the caller.
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.GetCollectionPropertyListInternal(file);

                }
				catch (RecoverableErrorException ex)
                {
					t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// 指定リソースの全プロパティを取得する。(Depth:0)
        /// </summary>
        /// <returns></returns>
        protected virtual Stream GetCollectionPropertyListInternal(string file)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                StringBuilder requestBody = new StringBuilder();
                requestBody.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                // Depth 0 with allprop: only the resource itself is described.
                requestBody.Append("<D:propfind xmlns:D='DAV:'>");
                requestBody.Append("<D:allprop/>");
                requestBody.Append("</D:propfind>");

                NameValueCollection headers = new NameValueCollection();
                headers.Add("Depth", "0");
                if (IsUriFullPath(file))
                {
                    request = this.MakeRequest(file, "PROPFIND", requestBody.ToString(), headers);
                }
                else
                {
                    request = this.MakeRequest(this.RequestServer + file, "PROPFIND", requestBody.ToString(), headers);
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);
                // Only the response stream is returned and the HttpWebResponse itself is not kept.
                // Closing the stream is how the caller releases the connection.
                return response.GetResponseStream();
            }
            catch (WebException ex)
            {
                this.WebExceptionProcess(ex, request);
                string errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 94) + ex.Message;
                if (ex.Response != null)
                {
                    switch (((HttpWebResponse)ex.Response).StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 92);
                            break;

                        case HttpStatusCode.NotFound:
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 93);
                            break;
                    }
                }
                throw new PropFindException(file, errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (request != null)
                {
                    this.log.WriteLog(request);
                }
                // The response is logged even on success but not closed, because its stream has
                // been returned.
                if (response != null)
                {
                    this.log.WriteLog(response);
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// コレクションリソースのプロパティを取得する。
        /// 認証＋Depth=1リクエスト＋X-NG-CHECK-WRITABLEヘッダ による Propertyリクエスト
        /// </summary>
        /// <returns></returns>
        public virtual HttpWebResponse GetCollectionProperty(string file)
        {
            // Five attempts, one second apart. The open response is handed to the caller.
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.GetCollectionPropertyInternal(file);
                }
				catch (RecoverableErrorException ex)
                {
					t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// コレクションリソースのプロパティを取得する。
        /// </summary>
        /// <returns></returns>
        protected virtual HttpWebResponse GetCollectionPropertyInternal(string file)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                StringBuilder requestBody = new StringBuilder();
                requestBody.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                requestBody.Append("<D:propfind xmlns:D=\"DAV:\">");
                requestBody.Append("<D:allprop/>");
                requestBody.Append("</D:propfind>");
                // The ContentLength debug flag sends an empty body, which WebDAV treats like
                // allprop.
                if (DebugFlag[(int)DebugFlagType.ContentLength])
                {
                    requestBody = new StringBuilder();
                }

                NameValueCollection headers = new NameValueCollection();
                // Depth 1 lists the collection and its direct members. X-NG-CHECK-WRITABLE asks
                // the server to report write access in a response header, which
                // GetFileListInternal reads.
                headers.Add("Depth", "1");
                headers.Add("X-NG-CHECK-WRITABLE", "");
                if (IsUriFullPath(file))
                {
                    request = this.MakeRequest(file, "PROPFIND", requestBody.ToString(), headers);
                }
                else
                {
                    request = this.MakeRequest(this.RequestServer + file, "PROPFIND", requestBody.ToString(), headers);
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);

                // Returned open; the Timer is disposed in finally before the caller reads the
                // body.
                return response;
            }
            catch (WebException ex)
            {
                this.WebExceptionProcess(ex, request);
                string errorMessage = ex.Message;
                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    if (statusCode == HttpStatusCode.Forbidden)
                    {
                        errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 104);
                    }
                }
                throw new PropFindException(file, errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// コレクションのプロパティを取得する。
        /// </summary>
        /// <returns></returns>
        public virtual Stream GetCollectionProperty(string file, string propName)
        {
            // Wraps a single property name in an array for the multi-property overload.
            string[] ary = { propName };
            return this.GetCollectionProperty(file, ary);
        }

        /// <summary>
        /// コレクションのプロパティを取得する。
        /// </summary>
        /// <returns></returns>
        public virtual Stream GetCollectionProperty(string file, string[] propName)
        {
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.GetCollectionPropertyInternal(file, propName);
                }
				catch (RecoverableErrorException ex)
                {
					t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// コレクションのプロパティを取得する。
        /// </summary>
        /// <returns></returns>
        protected virtual Stream GetCollectionPropertyInternal(string file, string[] propName)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                StringBuilder requestBody = new StringBuilder();
                requestBody.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                requestBody.Append("<D:propfind xmlns:D=\"DAV:\">");
                requestBody.Append("<D:prop>");
                foreach (string name in propName)
                {
                    // Every name is placed in the DAV: namespace, so this method cannot request
                    // custom properties.
                    requestBody.Append("<D:" + name + "/>");
                }
                requestBody.Append("</D:prop>");
                requestBody.Append("</D:propfind>");
                NameValueCollection headers = new NameValueCollection();
                // Depth 0 describes only the resource itself, not its members.
                headers.Add("Depth", "0");
                if (IsUriFullPath(file))
                {
                    request = this.MakeRequest(file, "PROPFIND", requestBody.ToString(), headers);
                }
                else
                {
                    request = this.MakeRequest(this.RequestServer + file, "PROPFIND", requestBody.ToString(), headers);
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);

                return response.GetResponseStream();
            }
            catch (WebException ex)
            {
                this.WebExceptionProcess(ex, request);
                string errorMessage = ex.Message;
                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    if (statusCode == HttpStatusCode.Forbidden)
                    {
                        errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 104);
                    }
                }
                throw new PropFindException(file, errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// ファイルの有効期限を設定する。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="expire"></param>
        public virtual void SetFileExpire(string path, DateTime expire)
        {
            // Does nothing for a server without X-NG-Proself-Version or for versions below 1.21.
            if (!this.IsProself(path))
            {
                return;
            }
            if (this.proselfVersion.CompareTo(new Version(1, 21)) < 0)
            {
                return;
            }

            NameValueCollection headers = new NameValueCollection();
            headers.Add("X-NG-FILEEXPIRE", "");
            // The time of day is written as 00:00:00, so only the date part of expire is used. The
            // custom format uses the current culture's separators.
            this.PutProperty(path, "expire", expire.ToString("yyyy/MM/dd 00:00:00"), "http://www.elribex.co.jp/proself/", headers);
        }

        /// <summary>
        /// 要素にプロパティ値を複数設定する。値がnullのプロパティは削除する。
        /// PROPPATCHメソッド
        /// </summary>
        /// <param name="file"></param>
        /// <param name="props"></param>
        /// <param name="nameSpace"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        public virtual HttpWebResponse PutPropertys(string file, NameValueCollection props, string nameSpace, NameValueCollection headers)
        {
            return this.PutPropertys(file, props, nameSpace, headers, false);
        }

        /// <summary>
        /// 要素にプロパティ値を複数設定する。値がnullのプロパティは削除する。
        /// PROPPATCHメソッド
        /// </summary>
        /// <param name="file"></param>
        /// <param name="props"></param>
        /// <param name="nameSpace"></param>
        /// <param name="headers"></param>
        /// <param name="sendAsCDATA">値をCDATAとして送るかどうか</param>
        /// <returns></returns>
        public virtual HttpWebResponse PutPropertys(string file, NameValueCollection props, string nameSpace, NameValueCollection headers, bool sendAsCDATA)
        {
            // Five attempts, one second apart. Because PutPropertysInternal turns WebException
            // into WebDAVException, an HTTP failure is not retried here.
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.PutPropertysInternal(file, props, nameSpace, headers, sendAsCDATA);
                }
                catch (RecoverableErrorException ex)
				{
					t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// 要素にプロパティ値を複数設定する。値がnullのプロパティは削除する。
        /// PROPPATCHメソッド
        /// </summary>
        /// <param name="file"></param>
        /// <param name="props"></param>
        /// <param name="nameSpace"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        protected virtual HttpWebResponse PutPropertysInternal(string file, NameValueCollection props, string nameSpace, NameValueCollection headers, bool sendAsCDATA)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                // 値のあるキー(set)と、値がnullのキー(remove)があるかを調べる。
                bool containValue = false;
                bool containNull = false;
                // Sorts entries: non-null values go into a set block and null values into a remove
                // block, and one PROPPATCH can carry both. FileUnlock, for example, sends only
                // removals.
                foreach (string key in props.Keys)
                {
                    if (props[key] == null)
                    {
                        containNull = true;
                    }
                    else
                    {
                        containValue = true;
                    }
                }
                // An empty collection is treated as a set and produces an empty set/prop block.
                if (!containValue && !containNull)
                {
                    containValue = true;
                }

                StringBuilder body = new StringBuilder();
                body.Append("<?xml version=\"1.0\" ?>");
                // All properties share one namespace under the prefix Z. Property names become
                // element names without escaping, so they must be valid XML names.
                body.Append("<D:propertyupdate xmlns:D=\"DAV:\" xmlns:Z=\"" + nameSpace + "\">");

                if (containValue)
                {
                    body.Append("<D:set>");
                    body.Append("<D:prop>");
                    foreach (String key in props.Keys)
                    {
                        if (props[key] != null)
                        {
                            if (sendAsCDATA)
                            {
                                // CDATA mode splits any "]]>" in the value so it cannot end the
                                // section early. "a]]>b" becomes <![CDATA[a]]]]><![CDATA[>b]]>.
                                body.Append("<Z:" + key + "><![CDATA[" + props[key].Replace("]]>", "]]]]><![CDATA[>") + "]]></Z:" + key + ">");
                            }
                            else
                            {
                                // Otherwise the value is entity-escaped by HTMLEncode before being
                                // placed in the element.
                                body.Append("<Z:" + key + ">" + HTMLEncode(props[key]) + "</Z:" + key + ">");
                            }
                        }
                    }
                    body.Append("</D:prop>");
                    body.Append("</D:set>");
                }
                if (containNull)
                {
                    body.Append("<D:remove>");
                    body.Append("<D:prop>");
                    foreach (String key in props.Keys)
                    {
                        if (props[key] == null)
                        {
                            body.Append("<Z:" + key + "/>");
                        }
                    }
                    body.Append("</D:prop>");
                    body.Append("</D:remove>");
                }

                body.Append("</D:propertyupdate>");

                if (IsUriFullPath(file))
                {
                    if (headers != null)
                    {
                        request = this.MakeRequest(file, "PROPPATCH", body.ToString(), headers);
                    }
                    else
                    {
                        request = this.MakeRequest(file, "PROPPATCH", body.ToString());
                    }
                }
                else
                {
                    if (headers != null)
                    {
                        request = this.MakeRequest(this.RequestServer + file, "PROPPATCH", body.ToString(), headers);
                    }
                    else
                    {
                        request = this.MakeRequest(this.RequestServer + file, "PROPPATCH", body.ToString());
                    }
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);
                return response;
            }
            catch (WebException ex)
            {
                // 403 and 423 get their own messages, and every other failure becomes
                // WebDAVException with a generic message. The WebException stays as
                // InnerException, which FileLock, FileUnlock and the public-link methods inspect
                // for the status.
                this.WebExceptionProcess(ex, request);
                if (ex.Response != null)
                {
                    switch (((HttpWebResponse)ex.Response).StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 112), ex);
                        case (HttpStatusCode)WebDAVStatusCode.Locked:
                            throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 113), ex);
                    }
                }
                throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 114), ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// 要素にプロパティ値を設定する。
        /// </summary>
        /// <param name="file"></param>
        /// <param name="propValue"></param>
        /// <param name="nameSpace"></param>
        /// <returns></returns>
        public virtual void PutProperty(string file, string propName, string propValue, string nameSpace)
        {
            this.PutProperty(file, propName, propValue, nameSpace, null);
        }

        /// <summary>
        /// 要素にプロパティ値を設定する。
        /// </summary>
        /// <param name="file"></param>
        /// <param name="propName"></param>
        /// <param name="propValue"></param>
        /// <param name="nameSpace"></param>
        /// <returns></returns>
        public virtual void PutProperty(string file, string propName, string propValue, string nameSpace, NameValueCollection headers)
        {
            // Wraps a single name/value pair. A null propValue turns the call into a property
            // removal.
            NameValueCollection uploadHash = new NameValueCollection();
            uploadHash.Add(propName, propValue);
            HttpWebResponse response = null;
            try
            {
                response = this.PutPropertys(file, uploadHash, nameSpace, headers);
                Stream readStream = response.GetResponseStream();
                // Reads the body to its end before closing so that the connection can be reused.
                while (readStream.ReadByte() != -1)
                {
                }
                readStream.Close();
            }
            catch (WebException ex)
            {
                // A WebException reporting ConnectionClosed is swallowed; any other WebException
                // is rethrown.
                if (ex.Status != WebExceptionStatus.ConnectionClosed)
                {
                    throw ex;
                }
            }
            finally
            {
                if (response != null)
                {
                    try
                    {
                        response.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 指定プロパティを削除する。
        /// </summary>
        /// <param name="file"></param>
        /// <param name="propName"></param>
        /// <param name="nameSpace"></param>
        /// <returns></returns>
        public virtual void RemoveProperty(string file, string propName, string nameSpace)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream readStream = null;
            Timer timer = null;

            try
            {
                #region 送る文字列の組み立て
                StringBuilder body = new StringBuilder();
                body.Append("<?xml version=\"1.0\" ?>");
                // Builds a remove-only PROPPATCH, like PutPropertys with a null value, but without
                // the retry loop and without extra headers.
                body.Append("<D:propertyupdate xmlns:D=\"DAV:\" xmlns:Z=\"" + nameSpace + "\">");

                body.Append("<D:remove>");
                body.Append("<D:prop>");
                body.Append("<Z:" + propName + "/>");
                body.Append("</D:prop>");
                body.Append("</D:remove>");

                body.Append("</D:propertyupdate>");
                #endregion
                if (IsUriFullPath(file))
                {
                    request = this.MakeRequest(file, "PROPPATCH", body.ToString());
                }
                else
                {
                    // Reads the requestServer field directly, which holds the same value that
                    // RequestServer returns.
                    request = this.MakeRequest(this.requestServer + file, "PROPPATCH", body.ToString());
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);
                return;   // ok
            }
            catch (WebException ex)
            {
                this.WebExceptionProcess(ex, request);
                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    if (statusCode == HttpStatusCode.Forbidden)
                    {
                        // A 403 is only logged here. The exception thrown below always carries the
                        // generic removal message.
                        this.log.WriteLog(ResourceMessage.GetMessage(typeof(WebDAVConnection), 120));
                    }
                }
                throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 121), ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (request != null)
                {
                    this.log.WriteLog(request);
                }
                if (response != null)
                {
                    this.log.WriteLog(response);
                    response.Close();
                }
                if (readStream != null)
                {
                    readStream.Close();
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        #region** ほぼ、DriveConnectionとかぶるものが始まる
        /// <summary>
        /// 部分md5を取得する。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public virtual byte[] GetMD5(string path, long from, long to)
        {
            try
            {
				// Five attempts, one second apart. Unlike the other retry wrappers, running out of
				// attempts returns null instead of throwing. Other exceptions are logged by
				// message and rethrown.
				for (int i = 0; i < 5; i++)
				{
					try
					{
						return this.GetMD5Internal(path, from, to);
					}
					catch (RecoverableErrorException)
					{
					}
					catch (XmlException)
					{
					}
					System.Threading.Thread.Sleep(1000);
				}
				return null;
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// 部分md5を取得する。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        protected virtual byte[] GetMD5Internal(string path, long from, long to)
        {
            try
            {
                if (!this.IsProself(path))
                {
                    return null;
                }
                HttpWebRequest request = null;
                HttpWebResponse response = null;
                NameValueCollection headers = new NameValueCollection();
                // X-NG-Partial-MD5 names a byte range in the style of an HTTP Range header: from 0
                // to 1023 sends "bytes=0-1023". The digest of that range comes back in a response
                // header of the same name.
                headers.Add("X-NG-Partial-MD5", "bytes=" + from + "-" + to);
                // The lock is held through GetResponse, so no other thread can build a request on
                // this instance while the HEAD is in flight. No abort Timer is armed; only the
                // HEAD timeout set by MakeRequestWithNoLock applies.
                lock (this.syncObject)
                {
                    if (IsUriFullPath(path))
                    {
                        request = this.MakeRequestWithNoLock(path, "HEAD", headers);
                    }
                    else
                    {
                        request = this.MakeRequestWithNoLock(this.RequestServer + path, "HEAD", headers);
                    }
                    this.log.WriteLog(request);
                    response = (HttpWebResponse)request.GetResponse();
                }
                this.log.WriteLog(response);
                try
                {
                    // Both 206 and 200 carry the digest; any other status returns null.
                    if (response.StatusCode == HttpStatusCode.PartialContent || response.StatusCode == HttpStatusCode.OK)
                    {
                        // The hex text becomes bytes, e.g. "0aFF" gives {0x0A, 0xFF}.
                        return WebDAVConnection.HexStringtoByte(response.GetResponseHeader("X-NG-Partial-MD5"));
                    }
                    return null;
                }
                finally
                {
                    response.Close();
                }
            }
            catch (WebException ex)
            {
                // The WebException is rethrown as it is unless WebExceptionProcess has already
                // thrown a typed one.
                this.WebExceptionProcess(ex, null);
                throw ex;
            }
        }

        /// <summary>
        /// 指定するパスがディレクトリかどうか調査する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool IsCollection(string path)
        {
            // Looks for the substring "collection" in the InnerXml of DAV:resourcetype. A file's
            // resourcetype is empty, so it gives false.
            if (this.GetItemProperty(path, "resourcetype", "DAV:").IndexOf("collection", StringComparison.Ordinal) != -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 指定ファイル(path)への存在問い合わせをかける。
        /// Depth:0は、リソース自身の情報を返してくれるので、
        /// ディレクトリの情報など考えずに使える。
        /// (<status>　タグ内の3桁のステータスが200ならOK)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool FileExsists(string path)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream readStream = null;
            Timer timer = null;
            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                // Uses a default DAV: namespace instead of a prefix. The parsing below matches by
                // local name, so either form of reply is read.
                builder.Append("<propfind xmlns=\"DAV:\">");
                builder.Append("<prop>");
                builder.Append("<resourcetype/>");
                builder.Append("</prop>");
                builder.Append("</propfind>");

                NameValueCollection headers = new NameValueCollection();
                headers.Add("Depth", "0");

                if (IsUriFullPath(path))
                {
                    request = this.MakeRequest(path, "PROPFIND", builder.ToString(), headers);
                }
                else
                {
                    request = this.MakeRequest(this.RequestServer + path, "PROPFIND", builder.ToString(), headers);
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);

                readStream = response.GetResponseStream();
                XmlDocument xml = new XmlDocument();
                xml.Load(readStream);
                readStream.Close();
                readStream = null;
                // Returns true as soon as any status element in any propstat contains "200", as in
                // "HTTP/1.1 200 OK". A multistatus whose only propstat reports 404 gives false.
                foreach (XmlNode n in xml.ChildNodes)
                {
                    if (n.LocalName == "multistatus")
                    {
                        foreach (XmlNode res in n.ChildNodes)
                        {
                            //"response"のローカル名を持つなら、
                            if (res.LocalName == "response" && res.HasChildNodes)
                            {
                                foreach (XmlNode prop in res)
                                {
                                    //子のローカルネームがpropstatならば、
                                    if (prop.LocalName == "propstat" && prop.HasChildNodes)
                                    {
                                        foreach (XmlNode status in prop.ChildNodes)
                                        {
                                            //ローカルネーム"status"が"200"を含めば存在する。
                                            if (status.LocalName == "status" && status.InnerText.IndexOf("200", StringComparison.Ordinal) >= 0)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (WebException ex)
            {
                // A plain 404 means the resource is absent and returns false before
                // WebExceptionProcess, so it is not logged as an error.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.NotFound)
                    {
                        return false;
                    }
                }
                this.WebExceptionProcess(ex, request);
                string errorMessage = ex.Message;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    if (ex.Response != null)
                    {
                        HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                        if (statusCode == HttpStatusCode.Forbidden)
                        {
                            errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 13);
                        }
                    }
                }

                // Other failures are wrapped in WebDAVException, and 403 gets the same forbidden
                // message that FileMove uses.
                throw new WebDAVException(errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {

                if (response != null)
                {
                    response.Close();
                }
                if (readStream != null)
                {
                    readStream.Close();
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// コレクションリソースのプロパティ一覧を取得する。
        /// </summary>
        /// <returns>パスをキーとして、プロパティのXmlNode配列を値とした連想配列</returns>
        public virtual Hashtable GetFileList(string folder, string root)
        {
            bool b = false;
            // Discards the writable flag.
            return GetFileList(folder, root, out b);
        }

        /// <summary>
        /// コレクションリソースのプロパティ一覧を取得する。
        /// </summary>
        /// <returns>パスをキーとして、プロパティのXmlNode配列を値とした連想配列</returns>
        public virtual Hashtable GetFileList(string folder, string root, out bool writable)
        {
            // Five attempts, one second apart. Each attempt sends one Depth 1 PROPFIND.
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.GetFileListInternal(folder, root, out writable);
                }
				catch (RecoverableErrorException ex)
                {
					t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// コレクションリソースのプロパティ一覧を取得する。
        /// 指定フォルダ自身は除かれる。
        /// </summary>
        /// <returns>パスをキーとして、プロパティのXmlNode配列を値とした連想配列</returns>
        protected Hashtable GetFileListInternal(string folder, string root, out bool writable)
        {
            String path = null;
            Hashtable files = new Hashtable();
            ArrayList buff = new ArrayList();
            System.IO.Stream readStream = null;
            HttpWebResponse response = null;
            // Keeps the folder as it will be requested, after placeholder substitution and
            // UTFConvertUtil.ConvertMacToWin, so that the folder's own entry can be recognized in
            // the listing and skipped.
            string nowFolder = UTFConvertUtil.ConvertMacToWin(ReplaceUserPath(folder));
            try
            {
                XmlDocument xml = new XmlDocument();
                folder = ReplaceUserPath(folder);
                // Calls the Depth 1 internal method directly, so each attempt has no retry loop of
                // its own; the public GetFileList supplies the retries.
                response = this.GetCollectionPropertyInternal(folder);
                readStream = response.GetResponseStream();
                xml.Load(readStream);
                readStream.Close();
                // Only the literal "false" means not writable; a missing header counts as
                // writable.
                String s = response.Headers["X-NG-CHECK-WRITABLE"];
                if (s != null && s == "false")
                {
                    writable = false;
                }
                else
                {
                    writable = true;
                }
                foreach (XmlNode n in xml.ChildNodes)
                {
                    if (n.LocalName == "multistatus")
                    {
                        foreach (XmlNode res in n.ChildNodes)
                        {
                            //"response"のローカル名を持つなら、
                            if (res.LocalName == "response" && res.HasChildNodes)
                            {
                                String displayname = null;
                                path = "";
                                // buff is cleared for each response and copied by ToArray, so each
                                // entry gets its own array.
                                buff.Clear();
                                foreach (XmlNode href in res)
                                {
                                    if (href.LocalName == "href")
                                    {
                                        string dispPath = WebDAVConnection.URLDecode(href.InnerText);
                                        string urlname = UTFConvertUtil.ConvertMacToWin(WebDAVConnection.RemoveLastSlash(root) + dispPath);
                                        if (WebDAVConnection.RemoveLastSlash(nowFolder) + "/" == urlname)
                                        {
                                            //今のフォルダなら何もしない。
                                            path = null;
                                        }
                                        else if (WebDAVConnection.RemoveLastSlash(nowFolder) == urlname)
                                        {
                                            path = null;
                                        }
                                        else
                                        {
                                            path = dispPath;
                                        }
                                    }
                                    if (href.LocalName == "propstat" && href.HasChildNodes)
                                    {
                                        foreach (XmlNode prop in href.ChildNodes)
                                        {
                                            // Every child of every propstat is stored, both prop
                                            // and status elements, so callers get the raw nodes
                                            // and can check each propstat's status themselves.
                                            buff.Add(prop);
                                            if (prop.LocalName == "prop" && prop.HasChildNodes)
                                            {
                                                foreach (XmlNode display in prop.ChildNodes)
                                                {
                                                    if (display.LocalName == "displayname")
                                                    {
                                                        displayname = display.InnerText;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The key is the decoded href. One trailing slash is removed when
                                // the entry had a displayname element, e.g. "/dav/u/sub/" becomes
                                // "/dav/u/sub". A later response with the same key overwrites the
                                // earlier one.
                                if (path != null)
                                {
                                    if (displayname != null)
                                    {
                                        string newPath = path;
                                        if (path.EndsWith("/", StringComparison.Ordinal))
                                        {
                                            newPath = WebDAVConnection.RemoveLastSlash(path);
                                        }
                                        path = newPath;
                                    }
                                    files[path] = (XmlNode[])buff.ToArray(typeof(XmlNode));
                                }
                            }
                        }
                    }
                }
                return files;
            }
            catch (WebException ex)
            {
                // Passes null, so WebExceptionProcess does no cookie refresh here. 403 gets its
                // own prefix, and every failure it lets through becomes WebDAVException with the
                // WebException text appended.
                this.WebExceptionProcess(ex, null);
                string errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 126) + ex.Message;
                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    if (statusCode == HttpStatusCode.Forbidden)
                    {
                        errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 92) + ex.Message;
                    }
                }
                throw new WebDAVException(errorMessage, ex);
            }
            finally
            {
                if (readStream != null)
                {
                    readStream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// 指定されたリソースのバージョンツリーを取得する。(REPORTメソッド)
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual HttpWebResponse GetFileVersioning(string file, string[] propName)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                // REPORT version-tree body that lists the requested DAV: properties followed by
                // allprop.
                builder.Append("<D:version-tree xmlns:D='DAV:'>");
                builder.Append("<D:prop>");
                foreach (string prop in propName)
                {
                    builder.Append("<D:" + prop + "/>");
                }
                builder.Append("</D:prop>");
                builder.Append("<D:allprop/>");
                builder.Append("</D:version-tree>");
                NameValueCollection headers = new NameValueCollection();
                headers.Add("Depth", "0");
                if (IsUriFullPath(file))
                {
                    request = this.MakeRequestWithNoLock(file, "REPORT", headers);
                }
                else
                {
                    request = this.MakeRequestWithNoLock(this.RequestServer + file, "REPORT", headers);
                }
                // Only this REPORT request gets an extra fixed prefix in front of the normal
                // User-Agent.
                request.UserAgent = "Proself-Servlet/" + request.UserAgent;
                // The body is written after the User-Agent change, because headers cannot change
                // once the request stream is open. Unlike the MakeRequest overloads, this happens
                // without syncObject.
                this.MakeRequestInsertXml(request, builder.ToString());
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);
                // Returned open for the caller to read and close; the Timer is disposed in
                // finally.
                return response;
            }
            catch (WebException ex)
            {
                this.WebExceptionProcess(ex, request);
                if (ex.Response != null)
                {
                    switch (((HttpWebResponse)ex.Response).StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            this.log.WriteLog(ResourceMessage.GetMessage(typeof(WebDAVConnection), 92));
                            break;

                        case HttpStatusCode.NotFound:
                            this.log.WriteLog(ResourceMessage.GetMessage(typeof(WebDAVConnection), 93));
                            break;
                    }
                }
                // 403 and 404 are only logged. The ReportException always carries the generic
                // message.
                throw new ReportException(file, ResourceMessage.GetMessage(typeof(WebDAVConnection), 94), ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (request != null)
                {
                    this.log.WriteLog(request);
                }
                if (response != null)
                {
                    this.log.WriteLog(response);
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// 指定したリクエストにHTTP通信でHEADメソッドを送る。
        /// HEADメソッドしか許可しないリソースに使用することができる。
        /// </summary>
        /// <returns>HTTP通信が成功した場合はtrue</returns>
        /// <param name="requestUri">指定リクエスト文字列(URI)</param>
        /// <exception cref="SendHeadMethodException">HEAD通信に失敗した場合</exception>
        public bool HeadMethod(string requestUri)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;
            try
            {
                // requestUri is used as given, with no RequestServer prefix, so it must be a full
                // URL. Null or empty input throws ArgumentException, which the general catch logs
                // and rethrows.
                if (requestUri == null || requestUri.Length == 0)
                {
                    // 引数の異常
                    throw new ArgumentException();
                }

                // HEADリクエストを作成
                request = this.MakeRequestWithNoLock(requestUri, "HEAD");
                this.log.WriteLog(request);

                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);

                // Only 200 counts as success. Any other non-error status throws a bare
                // WebException; its status matches no specific case in WebExceptionProcess and it
                // has no Response, so it becomes SendHeadMethodException with the default
                // WebException message.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    throw new WebException();
                }
            }
            catch (WebException ex)
            {
                string errorMessage = "";
                this.WebExceptionProcess(ex, request);

                // For an error reply other than 403, errorMessage stays empty.
                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    if (statusCode == HttpStatusCode.Forbidden)
                    {
                        this.log.WriteLog(ResourceMessage.GetMessage(typeof(WebDAVConnection), 149));
                        errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 149);
                    }
                }
                else
                {
                    errorMessage = ex.Message;
                }
                throw new SendHeadMethodException(requestUri, errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// 指定したリクエストにパラメータを埋め込んでHTTP通信でPOSTメソッドを送る。
        /// </summary>
        /// <param name="requestUri">リクエスト先のURI</param>
        /// <param name="paramsData">送信するパラメータ</param>
        /// <returns>HTTP通信で得られた返却ストリーム</returns>
        /// <exception cref="WebDAVException">HTTP POST通信に失敗した場合</exception>
        public Stream PostMethod(string requestUri, Hashtable paramsData)
        {
            // Five attempts, one second apart. Each attempt sends the whole POST again.
            Exception t = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    return this.PostMethodInternal(requestUri, paramsData);
                }
				catch (RecoverableErrorException ex)
                {
					t = ex;
                }
                catch (XmlException ex)
                {
                    t = ex;
                }
                System.Threading.Thread.Sleep(1000);
            }
            throw t;
        }

        /// <summary>
        /// 指定したリクエストにパラメータを埋め込んでHTTP通信でPOSTメソッドを送る。
        /// </summary>
        /// <param name="requestUri">リクエスト先のURI</param>
        /// <param name="paramsData">送信するパラメータ</param>
        /// <returns>HTTP通信で得られた返却ストリーム</returns>
        /// <exception cref="WebDAVException">HTTP POST通信に失敗した場合</exception>
        protected Stream PostMethodInternal(string requestUri, Hashtable paramsData)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Timer timer = null;

            try
            {
                StringBuilder strBuff = new StringBuilder();
                // Builds key=value pairs joined by '&' in Hashtable order, so {a: 1, b: x} gives
                // "a=1&b=x" or "b=x&a=1". Keys and values are appended as given, so they must
                // already be form-encoded.
                foreach (string key in paramsData.Keys)
                {
                    if (strBuff.Length > 0)
                    {
                        strBuff.Append("&");
                    }
                    strBuff.Append(key);
                    strBuff.Append("=");
                    strBuff.Append(paramsData[key]);
                }

                // ContentLength is the UTF-8 byte length of that string.
                byte[] bytes = Encoding.UTF8.GetBytes(strBuff.ToString());

                lock (this.syncObject)
                {
                    // POSTリクエストを作成
                    request = this.MakeRequestWithNoLock(requestUri, "POST");
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = bytes.Length;

                    // HTTP POST通信
                    Stream requestStream = request.GetRequestStream();
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                }
                this.log.WriteLog(request);
                timer = new Timer(new TimerCallback(this.TimeOutTimerCallBack), request, request.Timeout + 10000, Timeout.Infinite); // WebRequestの永久待ちを防止する
                response = (HttpWebResponse)request.GetResponse();
                if (cookieURI != null)
                {
                    lastCookie = request.CookieContainer.GetCookies(cookieURI);
                }
                this.log.WriteLog(response);

                // Returns the open response stream; closing it is left to the caller. The Timer is
                // disposed when this method returns.
                return response.GetResponseStream();
            }
            catch (WebException ex)
            {
                string errorMessage = "";
                this.WebExceptionProcess(ex, request);
                if (ex.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)ex.Response).StatusCode;
                    if (statusCode == HttpStatusCode.Forbidden)
                    {
                        this.log.WriteLog(ResourceMessage.GetMessage(typeof(WebDAVConnection), 151));
                        errorMessage = ResourceMessage.GetMessage(typeof(WebDAVConnection), 151);
                    }
                }
                else
                {
                    errorMessage = ex.Message;
                }
                throw new WebDAVException(errorMessage, ex);
            }
            catch (Exception ex)
            {
                this.log.WriteLog(ex);
                // Any failure other than a WebException, including one raised while building the
                // request, becomes WebDAVException with a generic message.
                throw new WebDAVException(ResourceMessage.GetMessage(typeof(WebDAVConnection), 150), ex);
            }
            finally
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        public void TimeOutTimerCallBack(object o)
        {
            // Runs on a thread-pool thread when a method's Timer fires. Abort makes the pending
            // GetResponse throw a WebException with RequestCanceled, which WebExceptionProcess
            // turns into ConnectionTimeOutException.
            HttpWebRequest request = (HttpWebRequest)o;
            this.logger.Warn("Request Timeout:" + request.Method + " " + request.RequestUri.ToString());
            request.Abort();
        }

        /// <summary>
        /// サーバから返された更新日時を、ローカル時刻の短い形式にフォーマットする。
        /// </summary>
        /// <param name="lastModified"></param>
        /// <returns></returns>
        public static string ConvertLastModified(string lastModified)
        {
            try
            {
                // Accepts the two server formats, "ddd, dd MMM yyyy HH:mm:ss GMT" and the ISO form
                // ending in Z. Parsing with en-US means English day and month names are read
                // whatever the local settings are.
                IFormatProvider de = new CultureInfo("en-US", false);
                string[] formats = { "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'" };
                DateTime dt = DateTime.ParseExact(lastModified, formats, de, DateTimeStyles.None);
                // ParseExact gives an Unspecified kind because GMT and Z are quoted literals.
                // ToLocalTime treats Unspecified as UTC, so the server's UTC time is converted to
                // local time. "g" then formats the short date and time in the current culture.
                DateTime local = dt.ToLocalTime();
                return (local.ToString("g"));
            }
            catch (FormatException)
            {
                // Unparsable text gives an empty string. A null argument raises
                // ArgumentNullException, which is not caught here.
                return "";
            }
        }

        /// <summary>
        /// サーバから返された更新日時を、ローカル時刻の長い形式にフォーマットする。
        /// </summary>
        /// <param name="lastModified"></param>
        /// <returns></returns>
        public static string ConvertLastModifiedAsLongFormat(string lastModified)
        {
            try
            {
                // Same parsing as ConvertLastModified; "F" gives the current culture's full date
                // and long time pattern.
                IFormatProvider de = new CultureInfo("en-US", false);
                string[] formats = { "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'" };
                DateTime dt = DateTime.ParseExact(lastModified, formats, de, DateTimeStyles.None);
                DateTime local = dt.ToLocalTime();
                return (local.ToString("F"));
            }
            catch (FormatException)
            {
                return "";
            }
        }

        /// <summary>
        /// サーバから返された更新日時を、DateTime型にして返す。
        /// </summary>
        /// <param name="lastModified"></param>
        /// <returns></returns>
        public static DateTime ConvertLastModifiedAsDate(string lastModified)
        {
            DateTime retDt;
            try
            {
                IFormatProvider de = new CultureInfo("en-US", false);
                string[] formats = { "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'" };
                DateTime dt = DateTime.ParseExact(lastModified, formats, de, DateTimeStyles.None);
                retDt = dt.ToLocalTime();
            }
            catch (FormatException)
            {
                // Unparsable text gives DateTime.MinValue instead of throwing.
                retDt = DateTime.MinValue;
            }
            return retDt;
        }

        /// <summary>
        /// 16進数文字列をbyte[]に変換する。
        /// </summary>
        /// <param name="s">16進数文字列</param>
        /// <returns></returns>
        public static byte[] HexStringtoByte(string s)
        {
            //16進数文字列の文字数がおかしい。
            if (s.Length % 2 != 0) return null;

            // Each pair of characters becomes one byte: the first digit is added and shifted left
            // 4 bits, and the second is added before the byte is stored. "a3" gives 10 << 4 = 160,
            // plus 3 = 163. Any character that is not a hex digit adds 0.
            byte[] buff = new byte[s.Length / 2];

            int i = 0;
            for (int j = 0; j < s.Length; j++)
            {
                char c = s[j];
                if ('0' <= c && c <= '9')
                {
                    i += c - '0';
                }
                else if ('a' <= c && c <= 'f')
                {
                    i += c - 'a' + 10;
                }
                else if ('A' <= c && c <= 'F')
                {
                    i += c - 'A' + 10;
                }
                if (j % 2 == 0)
                {
                    i = i << 4;
                }
                else
                {
                    buff[j / 2] = (byte)i;
                    i = 0;
                }
            }
            return buff;
        }

        /// <summary>
        /// URLエンコードを行う。#や+、;、&もエンコードする。
        /// </summary>
        /// <param name="url">エンコードするURLパス</param>
        /// <returns>エンコードした文字列</returns>
        public static string URLEncode(string url)
        {
            // EscapeUriString leaves reserved characters alone, so '#', '+', ';' and '&' are
            // escaped afterwards and stay inside their path segment. "/a b#1" becomes
            // "/a%20b%231".
            return Uri.EscapeUriString(url)
                .Replace("#", "%23")
                .Replace("+", "%2B")
                .Replace(";", "%3B")
                .Replace("&", "%26")
                ;
        }

        /// <summary>
        /// URLデコードを行う
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string URLDecode(string url)
        {
            // '+' is turned into %20 before unescaping, so form-style spaces decode too. "a+b%2B"
            // gives "a b+", because the encoded plus is still escaped when the replacement runs.
            return System.Uri.UnescapeDataString(url.Replace("+", "%20"));
        }

        /// <summary>
        /// 要素値をHTMLエンコードを行う
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static string HTMLEncode(string src)
        {
            // The ampersand is replaced first, so the entities added afterwards are not escaped a
            // second time: "<a&b>" becomes "&lt;a&amp;b&gt;". Apostrophes are left unchanged.
            return src.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;");
        }

        /// <summary>
        /// url中のプレースホルダ${primary}、${user}を置き換え、
        /// プロトコル以降の連続した"/"を一つにまとめる。
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string ReplaceUserPath(string url)
        {
            //ユーザー名が未設定なら、${user}以降を切り捨てる
            int uPath = url.IndexOf("${user}", StringComparison.Ordinal);
            if (uPath != -1 && String.IsNullOrEmpty(this.user))
            {
                url = url.Substring(0, uPath);
            }
            url = url.Replace("${primary}", this.primary).Replace("${user}", this.user);

            // The URL must contain "//". Without it, IndexOf gives -1 and Substring throws
            // ArgumentOutOfRangeException. Only the part after the first "//" is collapsed, so the
            // scheme separator survives.
            String protocol = url.Substring(0, url.IndexOf("//", StringComparison.Ordinal));
            String rest = url.Substring(url.IndexOf("//", StringComparison.Ordinal) + 2);
            //"//"を"/"に書き換える
            while (rest.IndexOf("//", StringComparison.Ordinal) != -1)
            {
                // Replace is repeated until no "//" remains, because one pass turns "///" into
                // "//". "h///a" needs two passes to become "h/a".
                rest = rest.Replace("//", "/");
            }
            return (protocol + "//" + rest);
        }

        /// <summary>
        /// ユーザー名, プライマリドメインの情報を登録する。
        /// </summary>
        /// <param name="p"></param>
        /// <param name="u"></param>
        public void SetReplaceInfo(string p, string u)
        {
            // Overrides the values the probe sets. A later OPTIONS reply with status 200 sets user
            // again, and X-NG-Primary sets primary again.
            this.primary = p;
            this.user = u;
        }

        /// <summary>
        ///   Enables or disables processing of unsafe header parsing while your code is running.
        /// </summary>
        /// <param name="enable"> True to enable unsafe header parsing; otherwise, false.</param>
        /// <returns> True if the setting was changed; otherwise, false. </returns>
        public static bool ToggleAllowUnsafeHeaderParsing(bool enable)
        {
            //Get the assembly that contains the internal class
            Assembly assembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            // Uses reflection on framework internals: it gets the SettingsSectionInternal type,
            // reads its static Section instance and sets the private useUnsafeHeaderParsing field.
            // Any of these lookups can come back null on a runtime without these members, and the
            // method then returns false without changing anything.
            if (assembly != null)
            {
                //Use the assembly in order to get the internal type for the internal class
                System.Type settingsSectionType = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (settingsSectionType != null)
                {
                    //Use the internal static property to get an instance of the internal settings class.
                    //If the static instance isn't created already we invoke the properties getter to make it
                    object anInstance = settingsSectionType.InvokeMember("Section",
                      BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
                    if (anInstance != null)
                    {
                        //Locate the private field that contains the value for unsafe header parsing and update it.
                        FieldInfo aUseUnsafeHeaderParsing = settingsSectionType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            // The change applies to the whole AppDomain and affects how every
                            // HttpWebRequest response is parsed afterwards.
                            aUseUnsafeHeaderParsing.SetValue(anInstance, enable);
                            return true;
                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 通信デバッグ用のフラグ。
        /// </summary>
        public enum DebugFlagType
        {
            /// <summary>
            /// Member order gives the DebugFlag index, 0 to 7, matching the array length of 8.
            /// Reordering or inserting members would change which array slot each flag reads.
            /// </summary>
            MTU1454,
            ContentLanguage,
            Translate,
            Pragma,	// プロキシのキャッシュを利用しない。
            Cookie,
            UserAgent,
            ContentLength,
            Expect
        }

        /// <summary>
        ///   Provides an enumeration of the WebDAV HTTP status codes.
        /// </summary>
        /// <remarks> RFC 2518    HTTP Extensions for Distributed Authoring WEBDAV</remarks>
        /// <see href="http://tools.ietf.org/html/rfc2518">http://tools.ietf.org/html/rfc2518</see>
        public enum WebDAVStatusCode
        {
            /// <summary>
            /// These values are cast to HttpStatusCode in the switches above, so 207, 423 and 507
            /// can be matched alongside the standard codes.
            /// </summary>
            Processing = 102,
            MultiStatus = 207,
            UnprocessibleEntiry = 422,
            Locked = 423,
            FailedDependency = 424,
            InsufficientStorage = 507,
        }
    }
}
