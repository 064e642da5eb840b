/*
 * Gathers the string constants for registry paths, WebDAV property names and Proself HTTP headers,
 * and ties resource loading to first use of the class. The static constructor calls LoadResource,
 * which hands the fixed namespace, the resource file name and this assembly to ResourceMessage.
 * Because C# const values are copied into the code that uses them, reading a constant alone does
 * not run the static constructor. Only calling one of the static methods does.
 */
using System.Reflection;
using System.Windows.Forms;
using ElriBex.Common.Resource;

namespace ElriBex.Proself
{
	public class Constants
	{
		/// <summary>
		/// REG_PATH is APPLICATION_PATH placed under Software, written as a verbatim string so that
		/// its backslashes stay single.
		/// </summary>
		public const string APPLICATION_PATH = "ElriBex\\Proself Client";
		public const string REG_PATH = @"Software\ElriBex\Proself Client";
		public const string LANG_REG_KEY = "Language";

		//NameSpace
		//各プロパティに渡すURLの末尾に付加する文字列の識別に使用します。
		public const string NG_NAMESPACE = @"http://www.elribex.co.jp/proself/";
		public const string SLIDE_NAMESPACE = @"http://jakarta.apache.org/slide/";

		//Proself独自のプロパティの属性情報です。
		public const string PROP_FOLDERTYPE = "foldertype";
		public const string PROP_ENCRYPTSHA = "encryptsha";
		public const string PROP_SUSPEND = "suspend";

		public const string PERMISSION_PROSELF_HEADER = "X-NG-Proself-Enable"; // proselfの機能に権限がない場合返却
		public const string PERMISSION_READ_ONLY_HEADER = "X-NG-Readonly-Enable"; // 自分が読み取り専用属性の変更権限を持っているか
		public const string PERMISSION_WEB_PUBLIC_HEADER = "X-NG-Publicweb-Enable"; // 自分がwebpublic属性の変更権限を持っているか
		public const string PERMISSION_SENDMAIL_HEADER = "X-NG-Sendmail-Enable"; // 自分がsendmail属性の変更権限を持っているか

		//Webpublicに関するプロパティのHTTPヘッダ情報です。
		public const string WEBPUBLIC_HEADER = "X-NG-SET-PUBLIC";
		public const string WEBPUBLIC_CANCEL_HEADER = "X-NG-CANCEL-PUBLIC";
		public const string WEBPUBLIC_CHANGE_HEADER = "X-NG-CHANGE-PUBLIC";

		//Webpublic用のプロパティ属性情報です。
		public const string WEBPUBLIC_PROP_ADDRESS = "publicaddress";
		public const string WEBPUBLIC_PROP_EXPIRE = "publicexpire";
		public const string WEBPUBLIC_PROP_UPDATEFLG = "_updateflg";

		public const string WEBPUBLIC_PROP_EXPIRE_ID = "publicexpireid";
		public const string WEBPUBLIC_PROP_PUBLICTYPE = "publictype";
		public const string WEBPUBLIC_PROP_DOWNLOAD_COUNT = "deleteafterdownload";
		public const string WEBPUBLIC_PROP_SENDMAIL = "sendmailafterdownload";

		public const string WEBPUBLIC_PROP_SUBFOLDER_NOTVISIBLE = "publicsubfoldernotvisible";
		public const string WEBPUBLIC_PROP_COMMENT = "publiccomment";
		public const string WEBPUBLIC_PROP_MAILAUTH_MAILADDRESS_SET = "public_mailauth_mailaddress_set";
		public const string WEBPUBLIC_PROP_MAILAUTH = "public_mailauth";
		public const string WEBPUBLIC_PROP_MAILAUTH_ANONYMOUS = "public_mailauth_anonymous";

		public const string WEBPUBLIC_PROP_NOT_VISIBLE = "publicfilenotvisible";

		public const string WEBPUBLIC_PROP_PASSWORD = "password";
		public const string WEBPUBLIC_PROP_PUBLICMODE = "publicmode";
		public const string WEBPUBLIC_PUBLICMODE_UPLOAD = "upload";

		public const string WEBPUBLIC_PROP_MAILAUTH_WEBPUB_USE = "public_mailauth_webpub_use";

		//Read ONlyに関するプロパティのHTTPヘッダ情報です。
		public const string SET_READONLY_HEADER = "X-NG-SET-READONLY";
		public const string REMOVE_READONLY_HEADER = "X-NG-CANCEL-READONLY";

		//リソース
		public const string RESOURCE_FILE = "OblaNexResource";

		//ログ
		public const string DEFAULT_NAMESPACE = "ElriBex.Proself";
		public const string DEFAULT_LOGFILE = "log.txt";

		/// <summary>
		/// Runs at most once per application domain, before the first call to any static method, so
		/// resources are loaded before DebugWrite or LoadResource itself executes.
		/// </summary>
		static Constants()
		{
			LoadResource();
		}

		/// <summary>
		/// Public, so it can be called again after the static constructor; each call repeats the
		/// same ResourceMessage call with the same three arguments.
		/// </summary>
		static public void LoadResource()
		{
			ResourceMessage.LoadResource(DEFAULT_NAMESPACE, RESOURCE_FILE, Assembly.GetExecutingAssembly());
		}

		public static void DebugWrite(object o)
		{
			// Converts the argument through ToString and forwards it to the string overload; a
			// null argument throws NullReferenceException here before it gets there.
			DebugWrite(o.ToString());
		}

		public static void DebugWrite(string message)
		{
		}

		public enum FileLockType
		{
			/// <summary>
			/// Noneは最初の読み取り/書き込み可能な状態
			/// </summary>
			None = 0,
			/// <summary>
			/// ReadOnlyはReadOnlyが移された状態(変更は自分以外でも可能)の状態
			/// </summary>
			ReadOnly = 1,		//	 読み取り専用ファイル
			/// <summary>
			/// Lockはロックファイルの状態(変更は自分のみ可能)の状態
			/// </summary>
			Locked = 2			//  ロックファイル
		}
	}
}
