/*
 * Supplies shared settings: a trash folder name, per-user and machine-wide data folders, a
 * registry path and resource names. The static constructor loads the message resources once,
 * before the first access to a static method or property; reading the const fields does not run
 * it, because their values are compiled into callers. SetUICulture sets the calling thread's UI
 * culture from the registry, or from the current culture when the key is absent.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using System.Threading;
using System.Globalization;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.ProselfDisk.Common
{
    /// <summary>
    /// 共通の設定値
    /// </summary>
    public class Constants
    {
        // ごみ箱フォルダ名
        public const string TRASH_BOX_FOLDER_NAME = "ごみ箱";

        // アプリデータ
        public const string APPLICATION_PATH = @"ElriBex\Proself Disk";
        public static string ApplicationDataDir
        {
            get
            {
                // Ends with a separator so callers can append a file name directly, e.g. the
                // roaming folder plus "\ElriBex\Proself Disk\".
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + APPLICATION_PATH + @"\";
            }
        }
        /// <summary>
        /// The machine-wide counterpart of ApplicationDataDir, with the same trailing separator.
        /// </summary>
        public static string CommonApplicationDataDir
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + APPLICATION_PATH + @"\";
            }
        }

        // リソース
        public const string RESOURCE_FILE = "ProselfDiskCommonLibraryResource";
        public const string DEFAULT_NAMESPACE = "ElriBex.Proself.ProselfDisk.Common";
        /// <summary>
        /// Resolves to Software\ElriBex\Proself Disk, which SetUICulture opens under
        /// HKEY_CURRENT_USER.
        /// </summary>
        public const string REG_PATH = @"Software\" + APPLICATION_PATH;
        public const string LANG_REG_KEY = "Language";

        // staticコンストラクタ
        static Constants()
        {

            Constants.LoadResource();

        }

        /// <summary>
        /// LoadResource
        /// </summary>
        public static void LoadResource()
        {
            ResourceMessage.LoadResource(
                DEFAULT_NAMESPACE,
                RESOURCE_FILE,
                System.Reflection.Assembly.GetExecutingAssembly()
            );
        }
        public static void SetUICulture()
        {
            try
            {
                // OpenSubKey returns null when the key does not exist, which selects the fallback
                // branch below.
                using (RegistryKey rkCU = Registry.CurrentUser.OpenSubKey(Constants.REG_PATH))
                {
                    string cultureStr = null;
                    if(rkCU != null)
                    {
                        // A missing value or a non-culture name makes the CultureInfo constructor
                        // throw, and the empty catch leaves the culture unchanged.
                        cultureStr = (string)rkCU.GetValue(Constants.LANG_REG_KEY);
                    }
                    else
                    {
                        // For example, ja-JP yields "ja", while fr-FR or en-US yields "en".
                        if(CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ja")
                        {
                            cultureStr = "ja";
                        }
                        else
                        {
                            cultureStr = "en";
                        }
                    }
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureStr);
                }
            }catch(Exception)
            {

            }
        }
    }
}
