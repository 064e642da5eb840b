/*
 * Holds one connection profile for a WebDAV-backed drive: server paths, user and proxy
 * credentials, certificate checks, logging, and local drive and startup options. Load parses a
 * text file of key = value lines into the fields, and Save writes the same keys back, passing
 * passwords and the encryption key through StringEncryption with a fixed key string per entry. The
 * client certificate file is loaded into the shared certificate policy either by the CERFile
 * setter or once at the end of Load. GetServerRoot builds a WebDAVConnection from the current
 * settings, asks for the collection properties of FullPath, and derives the server root from the
 * returned href, retrying after credential dialogs. Static helpers list setting files and choose
 * an unused file name.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using ElriBex.Proself.Util.AutoProxy;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.Connection.Log;
using ElriBex.Proself.ProselfDisk.Common.Forms;
using ElriBex.Common.Resource;
using ElriBex.Common.Encryption;
using System.Windows.Forms;

namespace ElriBex.Proself.ProselfDisk.Common
{
    /// <summary>
    /// Each instance owns its own policy, log manager and two credential objects, created at field
    /// initialization, so loading, editing and connecting all work on those same objects unless a
    /// setter replaces them.
    /// </summary>
    public class DAVSetting : ICloneable
    {
        /// <summary>
        /// 設定ファイルの拡張子
        /// </summary>
        public const string SETTING_FILE_EXTENSION = ".ini";

        /// <summary>
        /// ゴミ箱を有効にするか
        /// </summary>
        public const bool ENABLE_TRASH_BOX = false;

        /// <summary>
        /// キャシュサイズデフォルト 200MB
        /// </summary>
        public const int DEFAULT_CACHE_FILE_SIZE = 200;

        /// <summary>
        /// 設定ファイルのパス
        /// </summary>
        private string settingFile;

        /// <summary>
        /// クライアント証明書のパス
        /// </summary>
        private string clientCertificate;

        /// <summary>
        /// より一般的な証明書の認証を行うクラス
        /// </summary>
        private CustomCertificatePolicy policy = new CustomCertificatePolicy();

        /// <summary>
        /// ログ処理管理クラス
        /// </summary>
        private LogManager log = new LogManager();

        /// <summary>
        /// 認証情報
        /// </summary>
        private AuthInfomation authInfo = new AuthInfomation();

        /// <summary>
        /// プロキシの認証情報
        /// </summary>
        private AuthInfomation proxyAuth = new AuthInfomation();

        /// <summary>
        /// プロキシを使うかどうかのフラグ
        /// </summary>
        private bool useProxy;

        /// <summary>
        /// 自動プロキシを使用するかどうかのフラグ
        /// </summary>
        private bool useAutoProxy;

        /// <summary>
        /// 自動プロキシが設定されたスクリプトのURL
        /// </summary>
        private string pacAddress;

        /// <summary>
        /// プロキシのアドレス
        /// </summary>
        private System.Net.WebProxy proxy;

        /// <summary>
        /// プロキシの認証を要求するかどうかのフラグ
        /// </summary>
        private bool useProxyAuth;

        /// <summary>
        /// 認証とするかどうかのフラグ
        /// </summary>
        private bool isAuthentication;

        /// <summary>
        /// 設定名
        /// </summary>
        private string displayName;

        /// <summary>
        /// 表示するパス
        /// </summary>
        private string fullPath;

        /// <summary>
        /// DAV操作のパス
        /// </summary>
        private string davRoot;

        /// <summary>
        /// サーバのパス(FullPathと違いuserのディレクトリを含まない)
        /// </summary>
        private string serverRoot;

        /// <summary>
        /// アップロードする際の最小ファイルサイズ
        /// </summary>
        private long uploadDivideSize;

        /// <summary>
        /// セキュリティーに使用するキー
        /// </summary>
        private string encryptKey;

        /// <summary>
        /// ファイルをOfficeとして関連づけて開くかどうか
        /// </summary>
        private bool openWithOffice = true;

        /// <summary>
        /// スタートアップとして登録するかどうかのフラグ
        /// </summary>
        private bool startup;

        /// <summary>
        /// Proself Diskのドライブ名
        /// </summary>
        private string driveletter = "C:\\";

        /// <summary>
        /// ネットワークドライブとして登録するかどうかのフラグ
        /// </summary>
        private bool networkdrive;

        /// <summary>
        /// ゴミ箱を使用するかどうかのフラグ
        /// </summary>
        private bool useTrashBox;

        /// <summary>
        /// ゴミ箱のデータを保管する期間
        /// </summary>
        private int trashBoxExpire = 30;

        /// <summary>
        /// 更新の必要なファイルを置く一時ディレクトリ
        /// ${temp}：使用中の一時ディレクトリ
        /// </summary>
        private string temporaryPath = "${temp}";

        /// <summary>
        /// HTTP/1.1 or HTTP/1.0
        /// </summary>
        private HTTPVersion httpVersion;

        /// <summary>
        /// 自分の表示で、/user/〜/を表示するか
        /// </summary>
        private bool showUserID;

        /// <summary>
        /// サーバーに送信するユーザ名を小文字に統一
        /// </summary>
        private bool userToLower;

        /// <summary>
        /// OPTIONSメソッドのタイムアウト；-1(デフォルト)はタイムアウトしない（OSの設定依存）
        /// </summary>
        private int optionsTimeout = -1;

        /// <summary>
        /// PVPキャッシュファイルサイズ(MB)
        /// </summary>
        private int cacheFileSize = DEFAULT_CACHE_FILE_SIZE;

        /// <summary>
        /// スタートアップ時に初期化を遅らせる時間
        /// </summary>
        private int startupwait;

        /// <summary>
        /// Raw configured value, which may still contain the ${temp} placeholder; Load and Save
        /// keep it in this raw form, and ReplacedTemporaryPath resolves it.
        /// </summary>
        public string TemporaryPath
        {
            get { return temporaryPath; }
            set { temporaryPath = value; }
        }

        /// <summary>
        /// 実際の一時ディレクトリの解釈を取得
        /// </summary>
        public string ReplacedTemporaryPath
        {
            // Substitutes the current user's temp folder for every ${temp} and appends a fixed
            // subfolder name, for example "${temp}" with a temp path of "C:\Temp\" gives
            // "C:\Temp\" plus that subfolder.
            get
            {
                // Config の Temporary Path の ${temp} を、使用中の一時ディレクトリに置き換える
                string tempDir = temporaryPath.Replace("${temp}", Path.GetTempPath());
                // Ensures exactly one backslash before the subfolder: "D:\work" becomes "D:\work\"
                // plus the name, while "D:\work\" gets no second separator.
                if (tempDir.EndsWith("\\"))
                    return tempDir + "Proself Disk";
                else
                    return tempDir + "\\Proself Disk";
            }
        }

        /// <summary>
        /// Read-only here; only Load sets it, and GetServerRoot passes it to both credential
        /// dialogs.
        /// </summary>
        public bool ShowUserID
        {
            get { return showUserID; }
        }

        /// <summary>
        /// GetServerRoot copies this onto each WebDAVConnection it creates.
        /// </summary>
        public bool UserToLower
        {
            get { return userToLower; }
        }

        /// <summary>
        /// Starts at -1; Save writes it only when greater than zero, so a value of 0 is not
        /// persisted and a reload comes back as -1.
        /// </summary>
        public int OptionsTimeout
        {
            get { return optionsTimeout; }
        }

        /// <summary>
        /// Proself Diskのドライブ名
        /// </summary>
        public string Driveletter
        {
            // Defaults to "C:\\" until Load finds a driveletter line; the value is stored and
            // saved as given, without checking.
            get { return driveletter; }
            set { driveletter = value; }
        }

        /// <summary>
        /// スタートアップに登録するかどうかのフラグ
        /// </summary>
        public bool Startup
        {
            get { return startup; }
            set { startup = value; }
        }

        /// <summary>
        /// Load parses this with Convert.ToInt32 and no local handler, so a non-numeric value ends
        /// Load through its general catch.
        /// </summary>
        public int StartupWait
        {
            get { return startupwait; }
            set { startupwait = value; }
        }

        /// <summary>
        /// 自動プロキシを使用するかどうかのフラグ
        /// </summary>
        public bool UseAutoProxy
        {
            // When true, GetProxyAddress asks the PAC script at PacAddress instead of using
            // ProxyAddress.
            get { return useAutoProxy; }
            set { useAutoProxy = value; }
        }

        /// <summary>
        /// 自動プロキシが設定されたスクリプトのURL
        /// </summary>
        public string PacAddress
        {
            // Read only by GetProxyAddress, and only while UseAutoProxy is true.
            get { return pacAddress; }
            set { pacAddress = value; }
        }

        /// <summary>
        /// より一般的な証明書の認証を行うクラス
        /// </summary>
        public CustomCertificatePolicy Policy
        {
            // The setter swaps in another instance; the CERFile setter, Load and GetServerRoot all
            // write into whichever instance is current at that moment.
            get { return policy; }
            set { policy = value; }
        }

        /// <summary>
        /// ログ処理管理クラス
        /// </summary>
        public LogManager LogManager
        {
            // The constructor sets file output and a default path on the initial instance; a
            // replacement instance does not get those defaults.
            get { return log; }
            set { log = value; }
        }

        /// <summary>
        /// 設定名
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        /// <summary>
        /// 表示するパス
        /// </summary>
        public string FullPath
        {
            // Always ends with "/" unless empty, because the setter appends one.
            get { return fullPath; }
            // PropertyDialogから呼ばれる。
            set
            {
                // The value must not be null, since Length is read right after the assignment.
                fullPath = value;
                // A slash is added only to a non-empty value without one: "x/dav" becomes
                // "x/dav/", and "" stays "".
                if (fullPath.Length > 0 && !fullPath.EndsWith("/"))
                {
                    fullPath += "/";
                }
            }
        }

        /// <summary>
        /// 認証情報
        /// </summary>
        public AuthInfomation AuthInfo
        {
            get { return authInfo; }
            set { authInfo = value; }
        }

        /// <summary>
        /// DAV操作のパス
        /// </summary>
        public string DAVRoot
        {
            // Neither Load nor Save touches this value; it lives only in memory.
            get { return davRoot; }
            set { davRoot = value; }
        }

        /// <summary>
        /// サーバのパス(FullPathと違いuserのディレクトリを含まない)
        /// </summary>
        public string ServerRoot
        {
            // Load sets this together with authInfo.RequestUri, while this setter changes only the
            // path.
            get { return serverRoot; }
            set { serverRoot = value; }
        }

        /// <summary>
        /// 認証とするかどうかのフラグ
        /// </summary>
        public bool IsAuthentication
        {
            // Save writes the user name and password only when this is true; GetServerRoot starts
            // from this value but can switch on authentication for its own attempt.
            get { return isAuthentication; }
            set { isAuthentication = value; }
        }

        /// <summary>
        /// 設定ファイルのパス
        /// </summary>
        public string SettingFile
        {
            // Save() with no argument writes to this path; Load and Save(string) both replace it.
            get { return settingFile; }
            set { settingFile = value; }
        }

        /// <summary>
        /// クライアント証明書のパス
        /// </summary>
        public string CERFile
        {
            get { return clientCertificate; }
            set
            {
                // The path is stored first, so the getter returns it even while the certificate is
                // being read.
                clientCertificate = value;
                // Reads the certificate right away, so a bad file is reported when the property is
                // set rather than when connecting.
                try
                {
                    // A null or empty path loads nothing and leaves any certificate already on the
                    // policy in place.
                    if (clientCertificate != null && clientCertificate != "")
                    {
                        policy.ClientCertificate = X509Certificate.CreateFromCertFile(clientCertificate);
                    }
                }
                catch (Exception e)
                {
                    // On failure the user sees the exception message in a dialog, the path is
                    // cleared to "", and the policy keeps its previous certificate.
                    MessageBox.Show(String.Format(ResourceMessage.GetMessage(typeof(DAVSetting), 1), e.Message), ResourceMessage.GetMessage(typeof(DAVSetting), 4), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    clientCertificate = "";
                }
            }
        }

        /// <summary>
        /// プロキシを使うかどうかのフラグ
        /// </summary>
        public bool UseProxy
        {
            // Besides enabling the proxy in GetServerRoot, this decides the HTTP version when
            // HttpVersion is Auto.
            get { return useProxy; }
            set { useProxy = value; }
        }

        /// <summary>
        /// プロキシのアドレス
        /// </summary>
        public System.Net.WebProxy Proxy
        {
            // Derived from ProxyAddress: null when no address is set, otherwise the WebProxy built
            // by that setter.
            get { return this.proxy; }
        }

        public string ProxyAddress
        {
            get { return (proxy == null) ? "" : proxy.Address.ToString(); }
            set
            {
                // Null or empty clears the proxy, making Proxy null and this getter return "".
                if (value == null || value == "")
                {
                    proxy = null;
                    return;
                }
                // An address that cannot become a Uri throws out of the setter; during Load that
                // ends loading through the general catch.
                proxy = new System.Net.WebProxy(value);
            }
        }

        /// <summary>
        /// プロキシの認証を要求するかどうかのフラグ
        /// </summary>
        public bool UseProxyAuth
        {
            get { return useProxyAuth; }
            set { useProxyAuth = value; }
        }

        /// <summary>
        /// プロキシの認証情報
        /// </summary>
        public AuthInfomation ProxyAuth
        {
            get { return proxyAuth; }
            set { proxyAuth = value; }
        }

        /// <summary>
        /// HTTPリクエスト本文の最大サイズ 使用しない
        /// </summary>
        public long UploadDivideSize
        {
            // Stored as long, but Load parses it with Convert.ToInt32, so a value outside int
            // range fails and leaves the current value unchanged.
            get { return uploadDivideSize; }
            set { uploadDivideSize = value; }
        }

        /// <summary>
        /// ファイルをOfficeとして関連づけて開くかどうか
        /// </summary>
        public bool OpenWithOffice
        {
            // Defaults to true before any Load.
            get { return openWithOffice; }
            set { openWithOffice = value; }
        }

        /// <summary>
        /// セキュリティーに使用するキー
        /// </summary>
        public string EncryptKey
        {
            // Kept in plain form in memory; Save encrypts it and Load decrypts it, and
            // GetServerRoot passes it to the connection only when non-empty.
            get { return encryptKey; }
            set { encryptKey = value; }
        }

        /// <summary>
        /// ネットワークドライブとして登録するかどうかのフラグ
        /// </summary>
        public bool NetworkDrive
        {
            get { return networkdrive; }
            set { networkdrive = value; }
        }

        /// <summary>
        /// ゴミ箱を使用するかどうかのフラグ
        /// </summary>
        public bool UseTrashBox
        {
            get { return useTrashBox; }
            set { useTrashBox = value; }
        }

        /// <summary>
        /// ゴミ箱のデータを保管する期間
        /// </summary>
        public int TrashBoxExpire
        {
            // Defaults to 30; Load overwrites it with Convert.ToInt32 and no local handler.
            get { return trashBoxExpire; }
            set { trashBoxExpire = value; }
        }

        /// <summary>
        /// HTTP/1.1 or HTTP/1.0
        /// </summary>
        public HTTPVersion HttpVersion
        {
            // Save writes the numeric enum value, and Load maps "1" to VER10, "2" to VER11 and
            // anything else to Auto, so the round trip depends on those numeric values.
            get { return httpVersion; }
            set { httpVersion = value; }
        }


        /// <summary>
        /// 使用するHTTPバージョンを返す
        /// </summary>
        public System.Version UseHttpVersion
        {
            get
            {
                // An explicit setting wins; only Auto falls through to the proxy-based choice
                // below.
                if (httpVersion == HTTPVersion.VER10)
                    return new Version(1, 0);
                else if (httpVersion == HTTPVersion.VER11)
                    return new Version(1, 1);
                else
                {
                    // With Auto, a proxy gives HTTP 1.0 and a direct connection gives 1.1.
                    if (useProxy == true)
                        return new Version(1, 0);
                    else
                        return new Version(1, 1);
                }
            }
        }

        /// <summary>
        /// PVPキャッシュファイルサイズ(MB)
        /// </summary>
        public int CacheFileSize
        {
            // The getter returns the stored value as is; only Load replaces non-positive values
            // with the 200 default.
            get
            {
                return this.cacheFileSize;
            }
            set
            {
                this.cacheFileSize = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DAVSetting()
        {
            // Default logging goes to a file; Load can override both options through logoutput and
            // logpath.
            log.FileOption = true;
            // Path.GetTempPath always ends with a separator, so plain concatenation forms a valid
            // path inside the temp folder.
            log.LogPath = Path.GetTempPath() + "Proself Disk\\log.txt";
        }

        /// <summary>
        /// コンストラクタ 指定したパスのファイルを開く
        /// </summary>
        /// <param name="settingFile"></param>
        public DAVSetting(string settingFile)
            : this()
        {
            // The bool result is discarded, so a file that fails to parse still yields an object
            // with whatever was read before the failure; a missing file throws
            // FileNotFoundException out of this constructor.
            Load(settingFile);
        }

        /// <summary>
        /// 指定された設定をDAVSettingに反映する
        /// </summary>
        /// <param name="settingFile">設定ファイル</param>
        public bool Load(string settingFile)
        {
            // Reader is declared outside the try so the finally block can close it on every path.
            StreamReader sr = null;
            // The existence check sits outside the try, so FileNotFoundException goes to the
            // caller instead of to the dialogs below, and SettingFile stays unchanged.
            if (!File.Exists(settingFile))
                throw new FileNotFoundException(ResourceMessage.GetMessage(typeof(DAVSetting), 2), settingFile);

            // SettingFile is updated before parsing, so it points to this file even if parsing
            // later fails.
            this.settingFile = settingFile;
            try
            {
                sr = new StreamReader(settingFile);

                string[] parameter;
                string line;

                // Peek returns -1 at end of stream, so every line is read, including the last one
                // without a newline.
                while (sr.Peek() > -1)
                {
                    line = sr.ReadLine();

                    // Only the first "=" splits the line, so a value may itself contain "=":
                    // "key=a=b" gives key "key" and value "a=b".
                    int index = line.IndexOf("=");
                    // =が無いのでデータが何も無いのと同等
                    if (index < 0)
                    {
                        // A line without "=" becomes a one-element array, which the length check
                        // below skips; blank lines take this path too.
                        parameter = new String[] { line };
                    }
                    else
                    {
                        parameter = new String[] { line.Substring(0, index), line.Substring(index + 1) };
                    }

                    // コメントはスキップ
                    if (parameter[0].StartsWith("#"))
                        continue;
                    // Skips lines that have no value part, whatever their content.
                    if (parameter.Length < 2)
                    {
                        continue;
                    }
                    // Keys are trimmed and lower-cased, so "FullPath = x" as written by Save
                    // matches "fullpath" with value "x".
                    parameter[0] = parameter[0].Trim().ToLower();
                    parameter[1] = parameter[1].Trim();

                    // Unknown keys fall through every branch and are ignored; a key that appears
                    // twice keeps its last value.
                    if (parameter[0] == "displayname")
                    {
                        DisplayName = parameter[1];
                    }
                    else if (parameter[0] == "fullpath")
                    {
                        // Goes through the FullPath setter so the trailing slash is added.
                        FullPath = parameter[1];
                    }
                    else if (parameter[0] == "serverroot")
                    {
                        // The server root also becomes the request URI of the user credentials.
                        ServerRoot = parameter[1];
                        // 認証の情報の接続先を更新
                        authInfo.RequestUri = parameter[1];
                    }
                    else if (parameter[0] == "httpversion")
                    {
                        // Only the exact text "1" or "2" selects a fixed version; anything else,
                        // such as "1.1", gives Auto.
                        if (parameter[1].ToLower() == "1")
                            httpVersion = HTTPVersion.VER10;
                        else if (parameter[1].ToLower() == "2")
                            httpVersion = HTTPVersion.VER11;
                        else
                            httpVersion = HTTPVersion.Auto;
                    }
                    else if (parameter[0] == "logpath")
                    {
                        log.LogPath = parameter[1];
                    }
                    else if (parameter[0] == "logoutput")
                    {
                        // This and the other flags below become true only for the text "true" in
                        // any letter case; any other text, including "yes" or "1", gives false.
                        log.FileOption = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "loglevel")
                    {
                        try
                        {
                            // A non-numeric level is ignored and the current level stays.
                            log.Level = Convert.ToInt32(parameter[1]);
                        }
                        catch { /* Do Nothing */ }
                    }
                    else if (parameter[0] == "usracc")
                    {
                        AuthInfo.UsrAcc = parameter[1];
                    }
                    else if (parameter[0] == "password")
                    {
                        try
                        {
                            // Decrypts with the same key string Save uses when writing; a failure
                            // leaves the current password unchanged.
                            AuthInfo.Password = StringEncryption.DecryptString(parameter[1], "Proself Client");
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (parameter[0] == "authtype")
                    {
                        // int.Parse has no local handler: a non-numeric value ends Load through
                        // the general catch, and later lines are not read.
                        AuthInfo.AuthType = (AuthType)int.Parse(parameter[1]);
                    }
                    else if (parameter[0] == "isauthentication")
                    {
                        IsAuthentication = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "cerfile")
                    {
                        // Assigns the field directly instead of using the CERFile setter, so the
                        // certificate is read only once, after all lines, at the end of the loop.
                        clientCertificate = parameter[1];
                    }
                    else if (parameter[0] == "expired")
                    {
                        policy.Expired = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "untrustroot")
                    {
                        policy.UntrustRoot = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "wrongusage")
                    {
                        policy.WrongUsage = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "proxy")
                    {
                        // Only stores the flag; the address itself comes from the proxyaddress
                        // line.
                        this.UseProxy = parameter[1].ToLower() == "true";
                    }
                    else if (parameter[0] == "autoproxy")
                    {
                        this.UseAutoProxy = parameter[1].ToLower() == "true";
                    }
                    else if (parameter[0] == "pacaddress")
                    {
                        this.PacAddress = parameter[1];
                    }
                    else if (parameter[0] == "proxyauth")
                    {
                        UseProxyAuth = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "proxyaddress")
                    {
                        // Goes through the ProxyAddress setter, which builds the WebProxy or
                        // clears it when the value is empty.
                        ProxyAddress = parameter[1];
                    }
                    else if (parameter[0] == "proxyusracc")
                    {
                        ProxyAuth.UsrAcc = parameter[1];
                    }
                    else if (parameter[0] == "proxypassword")
                    {
                        try
                        {
                            // Uses the proxy key string that Save also uses when writing
                            // ProxyPassword; a failure leaves the password unchanged.
                            ProxyAuth.Password = StringEncryption.DecryptString(parameter[1], "Proself Client Proxy");
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (parameter[0] == "encryptkey")
                    {
                        try
                        {
                            // Decrypted with the key string Save uses for EncryptKey; a failure
                            // leaves EncryptKey as it was.
                            EncryptKey = StringEncryption.DecryptString(parameter[1], "Proself Client EncryptKey");
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (parameter[0] == "uploaddividesize")
                    {
                        try
                        {
                            // Parsed as int and widened to long; values that do not parse are
                            // ignored.
                            UploadDivideSize = Convert.ToInt32(parameter[1]);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (parameter[0] == "openwithoffice")
                    {
                        openWithOffice = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "startup")
                    {
                        startup = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "startupwait")
                    {
                        // No local handler here: a non-numeric value ends Load through the general
                        // catch.
                        startupwait = Convert.ToInt32(parameter[1]);
                    }
                    else if (parameter[0] == "driveletter")
                    {
                        driveletter = parameter[1];
                    }
                    else if (parameter[0] == "networkdrive")
                    {
                        networkdrive = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "usetrashbox")
                    {
                        useTrashBox = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "trashboxexpire")
                    {
                        // Same as startupwait: a non-numeric value aborts Load instead of being
                        // ignored.
                        trashBoxExpire = Convert.ToInt32(parameter[1]);
                    }
                    else if (parameter[0] == "temporarypath")
                    {
                        // Kept raw, so a ${temp} placeholder survives until ReplacedTemporaryPath
                        // resolves it.
                        temporaryPath = parameter[1];
                    }
                    else if (parameter[0] == "showuserid")
                    {
                        showUserID = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "usertolower")
                    {
                        userToLower = (parameter[1].ToLower() == "true");
                    }
                    else if (parameter[0] == "optionstimeout")
                    {
                        try
                        {
                            // A non-numeric value is ignored and the -1 default remains.
                            optionsTimeout = Convert.ToInt32(parameter[1]);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (parameter[0] == "cachefilesize")
                    {
                        try
                        {
                            // Zero or negative sizes fall back to 200, so "CacheFileSize = 0"
                            // loads as 200; non-numeric text leaves the current size.
                            cacheFileSize = Convert.ToInt32(parameter[1]);
                            if (cacheFileSize <= 0)
                                cacheFileSize = DEFAULT_CACHE_FILE_SIZE;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Runs after all lines, so the last cerfile entry decides; unlike the setter, a
                // failure here goes to the general catch and the path is not cleared.
                if (clientCertificate != null && clientCertificate != "")
                {
                    policy.ClientCertificate = X509Certificate.CreateFromCertFile(clientCertificate);
                }

                // Reached only when every line was parsed and the certificate, if any, was read.
                return true;
            }
            catch (WebDAVException ex)
            {
                // Each handler shows its own message and returns false; fields set from lines read
                // before the failure keep their new values.
                MessageBox.Show(string.Format(ResourceMessage.GetMessage(typeof(DAVSetting), 3), ex.Message), ResourceMessage.GetMessage(typeof(DAVSetting), 4), MessageBoxButtons.OK);
                return false;
            }
            catch (IOException ex)
            {
                // Covers read errors after the file was opened, such as an access or sharing
                // failure while reading.
                MessageBox.Show(string.Format(ResourceMessage.GetMessage(typeof(DAVSetting), 5), ex.Message), ResourceMessage.GetMessage(typeof(DAVSetting), 6), MessageBoxButtons.OK);
                return false;
            }
            catch (Exception ex)
            {
                // Catches parse failures from the unguarded conversions, such as a bad authtype or
                // trashboxexpire.
                MessageBox.Show(string.Format(ResourceMessage.GetMessage(typeof(DAVSetting), 7), ex.Message), ResourceMessage.GetMessage(typeof(DAVSetting), 8), MessageBoxButtons.OK);
                return false;
            }
            finally
            {
                // Closes the reader on success and on every handled failure.
                if (sr != null)
                    sr.Close();
            }
        }

        /// <summary>
        /// 指定されたファイルにセッティングを保存する
        /// </summary>
        /// <param name="filePath">保存先ファイルパス</param>
        public void Save(string filePath)
        {
            // Writer is declared outside the try so the finally block can close it.
            StreamWriter sw = null;
            try
            {
                // Overwrites any existing file; a missing directory surfaces as an IOException,
                // which is rethrown below.
                sw = new StreamWriter(filePath, false);

                // Section headers start with "#", which Load skips, and every entry uses "Key =
                // value", which Load trims back.
                sw.WriteLine("#接続先");
                sw.WriteLine("FullPath = " + FullPath);
                // ServerRoot is omitted when empty, so a reload leaves that property at its prior
                // value.
                if (ServerRoot != null && ServerRoot != "")
                    sw.WriteLine("ServerRoot = " + ServerRoot);
                // Written as the enum's number so Load's "1"/"2" mapping can read it back.
                sw.WriteLine("HTTPVersion = " + (int)httpVersion);
                sw.WriteLine("");

                sw.WriteLine("#ビュー上での表示名");
                sw.WriteLine("DisplayName = " + DisplayName);
                sw.WriteLine("");

                sw.WriteLine("#ログ出力パス");
                // The three log settings are written under the keys Load reads: LogPath, LogOutput
                // and LogLevel.
                sw.WriteLine("LogPath = " + LogManager.LogPath);
                sw.WriteLine("LogOutput = " + LogManager.FileOption.ToString());
                sw.WriteLine("LogLevel = " + LogManager.Level);
                sw.WriteLine("");

                sw.WriteLine("#認証情報");
                sw.WriteLine("IsAuthentication = " + this.IsAuthentication.ToString());
                // Written as a number because Load parses it with int.Parse; it is written even
                // when authentication is off.
                sw.WriteLine("AuthType = " + (int)authInfo.AuthType);
                // The user name and encrypted password are stored only when authentication is on;
                // otherwise both keys are written with blank values.
                if (IsAuthentication)
                {
                    sw.WriteLine("UsrAcc = " + authInfo.UsrAcc);
                    sw.WriteLine("Password = " + StringEncryption.EncryptString(authInfo.Password, "Proself Client"));
                }
                else
                {
                    sw.WriteLine("UsrAcc = ");
                    sw.WriteLine("Password = ");
                }
                // The certificate path is written as plain text, and an empty path gives a blank
                // value.
                sw.WriteLine("CERFile = " + clientCertificate);
                sw.WriteLine("");

                sw.WriteLine("#SSL認証設定");
                // bool.ToString gives "True" or "False", which Load's lower-case comparison
                // accepts.
                sw.WriteLine("expired = " + Policy.Expired.ToString());
                sw.WriteLine("untrustroot = " + Policy.UntrustRoot.ToString());
                sw.WriteLine("wrongusage = " + Policy.WrongUsage.ToString());
                sw.WriteLine("");

                sw.WriteLine("#プロキシ設定");
                sw.WriteLine("Proxy = " + UseProxy.ToString());
                // Implicit string conversion of the bool, the same "True"/"False" form as the
                // explicit ToString calls.
                sw.WriteLine("AutoProxy = " + UseAutoProxy);
                sw.WriteLine("PacAddress = " + PacAddress);
                // Writes the normalized Uri form from the ProxyAddress getter, or a blank value
                // when no proxy is set.
                sw.WriteLine("ProxyAddress = " + ProxyAddress);
                sw.WriteLine("ProxyAuth = " + UseProxyAuth);
                // Proxy credentials are handled like the user credentials: encrypted only when
                // proxy authentication is on.
                if (UseProxyAuth)
                {
                    sw.WriteLine("ProxyUsrAcc = " + ProxyAuth.UsrAcc);
                    sw.WriteLine("ProxyPassword = " + StringEncryption.EncryptString(ProxyAuth.Password, "Proself Client Proxy"));
                }
                else
                {
                    sw.WriteLine("ProxyUsrAcc = ");
                    sw.WriteLine("ProxyPassword = ");
                }
                sw.WriteLine("");

                sw.WriteLine("#アップロード分割設定");
                // Written as a long, but Load reads it back with Convert.ToInt32.
                sw.WriteLine("UploadDivideSize = " + uploadDivideSize);
                sw.WriteLine("");

                sw.WriteLine("#セキュリティ");
                // Omitted when null or empty, so after a reload EncryptKey keeps its in-memory
                // value.
                if (EncryptKey != null && EncryptKey.Length > 0)
                    sw.WriteLine("EncryptKey = " + StringEncryption.EncryptString(EncryptKey, "Proself Client EncryptKey"));
                sw.WriteLine("");

                sw.WriteLine("#Proself Disk");
                sw.WriteLine("OpenWithOffice = " + openWithOffice.ToString());
                sw.WriteLine("StartUp = " + startup.ToString());
                sw.WriteLine("StartUpWait = " + startupwait);
                sw.WriteLine("DriveLetter = " + driveletter);
                sw.WriteLine("NetworkDrive = " + networkdrive.ToString());
                sw.WriteLine("UseTrashBox = " + useTrashBox.ToString());
                sw.WriteLine("TrashBoxExpire = " + trashBoxExpire);
                sw.WriteLine("");
                // Saved raw, keeping the ${temp} placeholder.
                sw.WriteLine("TemporaryPath = " + temporaryPath);
                sw.WriteLine("ShowUserID = " + showUserID.ToString());
                sw.WriteLine("UserToLower = " + userToLower.ToString());
                // Only positive timeouts are saved; 0 and -1 both reload as the -1 default.
                if (optionsTimeout > 0)
                {
                    sw.WriteLine("OptionsTimeout = " + optionsTimeout);
                }
                // The size is written only when it differs from 200, so the default stays implicit
                // in the file.
                if (cacheFileSize != DEFAULT_CACHE_FILE_SIZE)
                {
                    sw.WriteLine("CacheFileSize = " + cacheFileSize);
                }

                // Fileの保存先を指定したファイルに変更
                SettingFile = filePath;
                // Flushing pushes out the buffered text; an I/O error here is rethrown after
                // SettingFile has already been changed to filePath.
                sw.Flush();
                sw.Close();
            }
            catch (UnauthorizedAccessException)
            {
                // Permission and I/O failures go back to the caller, while any other exception is
                // shown in a dialog and Save returns normally.
                throw;
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception ex)
            {
                MessageBox.Show("接続先「" + this.DisplayName + "」はエラーにより保存できませんでした。\r\n" + ex.Message, "保存の失敗", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Closing an already closed StreamWriter is allowed, so this also runs harmlessly
                // after the close on the success path.
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// セットされたファイルに上書き保存する
        /// </summary>
        public void Save()
        {
            // Overwrites the file this setting came from or was last saved to; with no such path,
            // the writer constructor fails and the general handler shows the error.
            this.Save(this.settingFile);
        }

        /// <summary>
        /// プロキシのアドレスを取得する
        /// </summary>
        /// <returns class="info">プロキシのアドレス</returns>
        public string GetProxyAddress()
        {
            // With auto proxy, the PAC script at PacAddress is evaluated for FullPath through
            // WinHTTP; a null result makes GetServerRoot stop with an error dialog.
            if (this.UseAutoProxy)
            {
                return WinHTTP.GetProxyForUrlUsingPac(this.FullPath, this.PacAddress);
            }
            else
            {
                // Otherwise the fixed proxy address is returned, which is "" when none is set.
                return this.ProxyAddress;
            }
        }

        /// <summary>
        /// サーバの絶対パスを取得する。
        /// </summary>
        /// <returns class="info">サーバの絶対パス</returns>
        public string GetServerRoot()
        {
            /* 認証情報を一時保存 */
            bool _IsAuthentication = this.IsAuthentication;
            // Both flags are false on the first pass and become true once the matching credential
            // dialog has been accepted; they are passed to later dialogs.
            bool isFirstAccessTrustFailure = false;
            bool isFirstAccessProxyASK = false;
            // These local variables refer to the same credential objects as AuthInfo and
            // ProxyAuth, so changes made through them persist on this setting.
            AuthInfomation _authInfo = this.AuthInfo;
            AuthInfomation _proxyauth = new AuthInfomation();
            _proxyauth = this.ProxyAuth;

            // The policy learns which URL is being checked before any request is sent.
            this.policy.ServerURL = this.FullPath;

            // The loop repeats only after an accepted credential dialog or an accepted certificate
            // error; every other path returns a root or null.
            while (true)
            {
                // Checked on every pass because the Policy and LogManager setters could have
                // replaced them with null.
                if (this.Policy == null)
                {
                    throw new NullReferenceException("Policyがnull");
                }
                if (this.LogManager == null)
                {
                    throw new NullReferenceException("LogManagerがnull");
                }

                // Declared inside the loop so the finally block closes only this pass's response
                // and stream.
                System.Net.HttpWebResponse webResponse = null;
                Stream st = null;

                try
                {
                    /* 証明書認証の結果などのオブジェクトを生成 */
                    WebDAVConnection webDavConnection = null;

                    /* プロキシの設定が必要であればプロキシを作成し、通信オブジェクトに設定。 */
                    if (this.UseProxy == true)
                    {
                        // With auto proxy this address comes from the PAC script, otherwise from
                        // ProxyAddress.
                        string proxyAddress = this.GetProxyAddress();
                        if (proxyAddress == null)
                        {
                            // A null proxy address stops the lookup with an error dialog and a
                            // null result.
                            MessageBox.Show(ResourceMessage.GetMessage(typeof(DAVSetting), 27), ResourceMessage.GetMessage(typeof(DAVSetting), 11), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return null;
                        }
                        System.Net.WebProxy p = new System.Net.WebProxy(proxyAddress);
                        p = new System.Net.WebProxy(proxyAddress);
                        // The check reads ProxyAuth.UsrAcc, and the credential is built from
                        // _proxyauth. Both refer to the same object; no user means no credential.
                        if (!string.IsNullOrEmpty(this.ProxyAuth.UsrAcc))
                        {
                            p.Credentials = new System.Net.NetworkCredential(_proxyauth.UsrAcc, _proxyauth.Password);
                        }
                        // The connection takes the policy, the log manager and the proxy built
                        // above.
                        webDavConnection = new WebDAVConnection(this.Policy, this.LogManager, p, this.DisplayName);
                    }
                    else
                    {
                        // Without a proxy the connection is built from the policy, the log manager
                        // and the display name only.
                        webDavConnection = new WebDAVConnection(this.Policy, this.LogManager, this.DisplayName);
                    }

                    // 暗号化キー
                    if (this.EncryptKey != null && this.EncryptKey.Length > 0)
                        webDavConnection.EncryptKey = this.EncryptKey;
                    // With HttpVersion set to Auto and a proxy in use, requests go out as HTTP
                    // 1.0.
                    webDavConnection.HttpVersion = this.UseHttpVersion;

                    webDavConnection.UserToLower = UserToLower;

                    /* 認証ありのならば認証情報を追加 */
                    if (_IsAuthentication == true)
                    {
                        // Credentials are added when the setting requires them, or after an
                        // Unauthorized reply turned them on for this call; the IsAuthentication
                        // property itself is not changed here.
                        webDavConnection.AddCredential(_authInfo);
                    }

                    /* DAVサーバでない場合もじき。通信不可もじき */
                    if (!webDavConnection.IsDAVServer(this.FullPath))
                    {
                        // A failed probe of FullPath ends the lookup with a dialog and null,
                        // without retrying.
                        MessageBox.Show(ResourceMessage.GetMessage(typeof(DAVSetting), 10), ResourceMessage.GetMessage(typeof(DAVSetting), 11), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return null;
                    }
                    /* 通信実行*/
                    string _davRoot = webDavConnection.ReplaceUserPath(this.FullPath);

                    // The response body is parsed as XML to find the multistatus element.
                    System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();

                    System.Xml.XmlNode multiStatus = null;

                    // Errors from this request arrive as the typed exceptions handled below, such
                    // as Unauthorized or proxy authentication required.
                    webResponse = webDavConnection.GetCollectionProperty(_davRoot);

                    // The stream is closed right after parsing; the finally block closes it again,
                    // which a Stream allows.
                    st = webResponse.GetResponseStream();
                    xmlDocument.Load(st);
                    st.Close();

                    // Only top-level nodes are checked, matched by local name so any namespace
                    // prefix is accepted; the last match wins.
                    foreach (System.Xml.XmlNode node in xmlDocument.ChildNodes)
                    {
                        if (node.LocalName == "multistatus")
                        {
                            multiStatus = node;
                        }
                    }

                    /* XMLの解析し、ディレクトリ情報を取得。 */
                    string serverRoot = null;
                    // Parsing continues only when multistatus exists and its first child has
                    // children; otherwise control reaches the exception at the end of the try.
                    if (multiStatus != null && multiStatus.FirstChild.HasChildNodes == true)
                    {
                        foreach (System.Xml.XmlNode childNode in multiStatus.ChildNodes)
                        {
                            if (childNode.LocalName == "response")
                            {
                                foreach (System.Xml.XmlNode dataNode in childNode.ChildNodes)
                                {
                                    if (dataNode.LocalName == "href")
                                    {
                                        // The href is unescaped, so "%20" becomes a space, and a
                                        // slash is appended so it compares like the
                                        // slash-terminated _davRoot.
                                        string href = Uri.UnescapeDataString(dataNode.InnerText);
                                        href = href.EndsWith("/") ? href : href + "/";
                                        // The root is what remains of _davRoot after removing the
                                        // href suffix: href "/a/b" becomes "/a/b/", and for a
                                        // _davRoot of "S/a/b/" the result is "S/".
                                        if (_davRoot.EndsWith(href))
                                        {
                                            serverRoot = _davRoot.Substring(0, _davRoot.Length - href.Length) + "/";
                                        }
                                    }
                                    else if (dataNode.LocalName == "propstat")
                                    {
                                        foreach (System.Xml.XmlNode propStatNode in dataNode.ChildNodes)
                                        {
                                            if (propStatNode.LocalName == "prop")
                                            {
                                                foreach (System.Xml.XmlNode propertyNode in propStatNode.ChildNodes)
                                                {
                                                    if (propertyNode.LocalName == "foldertype")
                                                    {
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The first response whose href matches ends the method; later
                                // responses are not examined.
                                if (serverRoot != null)
                                {
                                    return serverRoot;
                                }
                            }
                        }
                    }
                    // Reached when no href matched; the general catch below reports it in a dialog
                    // and returns null.
                    throw new Exception(ResourceMessage.GetMessage(typeof(DAVSetting), 14));
                }
                catch (TrustFailureException trustEx)
                {
                    // When this call returns true the catch ends without returning, and the loop
                    // sends the request again; otherwise the lookup gives up with null.
                    if (!trustEx.ConformConnectOnSSLWithError(this.FullPath, this.Policy))
                    {
                        return null;
                    }
                }
                catch (ConnectFailureException)
                {
                    // Connection failures are not retried; the user sees a dialog and gets null.
                    MessageBox.Show(ResourceMessage.GetMessage(typeof(DAVSetting), 21), ResourceMessage.GetMessage(typeof(DAVSetting), 22), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
                catch (UnauthorizedException)
                {
                    /* 認証用ダイアログを表示*/
                    DAVAuth authFormDialog = new DAVAuth(_authInfo, isFirstAccessTrustFailure, false, this.showUserID);

                    // Cancel ends the lookup with null; any other result retries.
                    if (DialogResult.Cancel == authFormDialog.ShowDialog())
                    {
                        return null;
                    }
                    // Forces credentials onto the next connection even if the setting had
                    // authentication off.
                    _IsAuthentication = true;
                    isFirstAccessTrustFailure = true;
                    continue;
                }
                catch (ProxyAuthenticationRequiredException)
                {
                    /* 認証用ダイアログを表示*/
                    DAVAuth authFormDialog
                        = new DAVAuth(_proxyauth, isFirstAccessProxyASK, true, this.showUserID);

                    // Cancel returns null; any other result makes the loop retry with the proxy
                    // credentials.
                    if (DialogResult.Cancel == authFormDialog.ShowDialog())
                    {
                        return null;
                    }
                    isFirstAccessProxyASK = true;
                    continue;
                }
                catch (WebDAVMethodException ex)
                {
                    // 404 and 403 get specific messages and any other status gets a generic one
                    // with the exception text; none are retried.
                    if (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        MessageBox.Show(ResourceMessage.GetMessage(typeof(DAVSetting), 15), ResourceMessage.GetMessage(typeof(DAVSetting), 16), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        MessageBox.Show(ResourceMessage.GetMessage(typeof(DAVSetting), 17), ResourceMessage.GetMessage(typeof(DAVSetting), 18), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show(ResourceMessage.GetMessage(typeof(DAVSetting), 23) + ex.Message, ResourceMessage.GetMessage(typeof(DAVSetting), 24), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return null;
                }
                catch (WebDAVException ex)
                {
                    // Other WebDAV errors are shown with the exception text and end the lookup
                    // with null.
                    MessageBox.Show(ResourceMessage.GetMessage(typeof(DAVSetting), 23) + ex.Message, ResourceMessage.GetMessage(typeof(DAVSetting), 24), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
                catch (Exception ex)
                {
                    // Also receives the exception thrown when no href matched, as well as XML
                    // parse errors.
                    MessageBox.Show(ResourceMessage.GetMessage(typeof(DAVSetting), 25) + ex.Message, ResourceMessage.GetMessage(typeof(DAVSetting), 26), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
                finally
                {
                    // Runs after every pass, including retried ones, so each response is closed
                    // before the next request.
                    if (st != null)
                        st.Close();
                    if (webResponse != null)
                        webResponse.Close();
                }
            }
        }

        /// <summary>
        /// デフォルトのセッティングファイルの保存先を新規作製
        /// </summary>
        /// <returns>保存先</returns>
        public static string GetDefaultSettingFilePath()
        {            
            // Only builds the path under the roaming application data folder; it does not create
            // the directory.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ElriBex\\Proself Disk";
        }
        #region ICloneable メンバ

        /// <summary>
        /// Builds a new instance through the parameterless constructor; the nested initializers for
        /// AuthInfo and Policy set members on the new instance's own objects rather than sharing
        /// the source's, and anything not listed keeps the constructor defaults.
        /// </summary>
        public Object Clone()
        {
            DAVSetting instance = new DAVSetting
            {
                CERFile = this.CERFile,
                DisplayName = this.DisplayName,
                FullPath = this.FullPath,
                IsAuthentication = this.IsAuthentication,
                AuthInfo = {UsrAcc = AuthInfo.UsrAcc, RequestUri = AuthInfo.RequestUri, AuthType = AuthInfo.AuthType, Password = AuthInfo.Password},
                EncryptKey = this.EncryptKey,
                HttpVersion = this.HttpVersion,
                Policy = {Expired = this.Policy.Expired, UntrustRoot = this.Policy.UntrustRoot, WrongUsage = this.Policy.WrongUsage},
                ProxyAddress = this.ProxyAddress,
                ProxyAuth = {UsrAcc = ProxyAuth.UsrAcc, RequestUri = ProxyAuth.RequestUri, AuthType = ProxyAuth.AuthType, Password = ProxyAuth.Password},
                ServerRoot = this.ServerRoot,
                UploadDivideSize = this.UploadDivideSize,
                UseProxy = this.UseProxy,
                UseProxyAuth = this.UseProxyAuth,
                UseAutoProxy = this.UseAutoProxy,
                PacAddress = this.PacAddress
            };
            
            // CERFile went through its setter, so the certificate was read again for the copy,
            // with the same failure dialog if the file cannot be read.
            return instance;
        }

        #endregion
        
        /// <summary>
        /// 空いてる番号の接続設定ファイル名を返します
        /// </summary>
        /// <returns></returns>
        public static string GetEmptyFileName()
        {
            // Numbering starts at 1 and the first free slot is reused: with only disk2 present the
            // result is disk1, and with disk1 and disk2 present it is disk3.
            int i = 1;
            while (true)
            {
                string fileName = Constants.ApplicationDataDir + "\\disk" + i + DAVSetting.SETTING_FILE_EXTENSION;

                // Only checks for the file without creating it, so two calls before a save return
                // the same name.
                if (!File.Exists(fileName))
                {
                    return fileName;
                }
                i++;
            }
        }
        
        /// <summary>
        /// 設定ディレクトリからProself Disk設定ファイルを取得する
        /// 拡張子は .ini
        /// </summary>
        /// <returns></returns>
        public static string[] GetAllSettingFiles()
        {
            // The per-user directory is created if missing so the enumeration below cannot fail on
            // it.
            if (!Directory.Exists(Constants.ApplicationDataDir))
            {
                Directory.CreateDirectory(Constants.ApplicationDataDir);
            }
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(Constants.ApplicationDataDir))
            {
                // The extension comparison is case-sensitive, so a file ending in ".INI" is
                // skipped.
                if (Path.GetExtension(file) == DAVSetting.SETTING_FILE_EXTENSION)
                {
                    files.Add(file);
                }
            }

            // The shared directory is read only if it exists and is never created; its files come
            // after the per-user ones in the result.
            if (Directory.Exists(Constants.CommonApplicationDataDir))
            {
                foreach (string file in Directory.GetFiles(Constants.CommonApplicationDataDir))
                {
                    if (Path.GetExtension(file) == DAVSetting.SETTING_FILE_EXTENSION)
                    {
                        files.Add(file);
                    }
                }
            }

            // Returns an empty array when neither directory has matching files.
            return files.ToArray();
        }
    }
}
