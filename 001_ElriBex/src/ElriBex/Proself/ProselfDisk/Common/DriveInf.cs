/*
 * Keeps a small per-drive info file whose name is built from the drive letter: the path of a
 * setting file plus an encrypted session string holding the account, password, primary domain and
 * user ID. Save writes these values after EncryptSession packs the four fields. Load reads them
 * back and hands the session line to DecryptSession, which fills authInfo, primary and uid. The
 * static IsProselfDrive tests for the same file name without creating an instance.
 */
using System;
using System.Text;
using System.IO;
using ElriBex.Common.Encryption;

namespace ElriBex.Proself.ProselfDisk.Common
{
    /// <summary>
    /// Proselfドライブの情報
    /// </summary>
    public class DriveInf
    {
        /// <summary>
        /// Combined with the application data directory to form filePath; it is not used after
        /// that.
        /// </summary>
        protected string driveLetter;
        protected string settingFile;
        protected string filePath;
        protected string primary;
        protected string uid;

        /// <summary>
        /// 設定ファイルパス
        /// </summary>
        public string SettingFile
        {
            get { return settingFile; }
        }

        protected ElriBex.Proself.Connection.AuthInfomation authInfo = new ElriBex.Proself.Connection.AuthInfomation();
        /// <summary>
        /// ユーザアカウントとパスワード
        /// </summary>
        public ElriBex.Proself.Connection.AuthInfomation AuthInfo
        {
            get { return authInfo; }
            set { authInfo = value; }
        }
        /// <summary>
        /// プライマリドメイン
        /// </summary>
        public string Primary
        {
            // Maps null to an empty string, so an unset domain becomes an empty field in the
            // session text.
            get { if (primary == null) { return ""; } return primary; }
            set { primary = value; }
        }
        /// <summary>
        /// ユーザID
        /// </summary>
        public string UID
        {
            get { if (uid == null) { return ""; } return uid; }
            set { uid = value; }
        }

        /// <summary>
        /// ドライブレター、設定ファイルのパスを与えてインスタンス化する
        /// </summary>
        /// <param name="driveLetter">ドライブレター : "Q:"のように指定する </param>
        /// <param name="settingFile">設定ファイルのパス</param>
        public DriveInf(string driveLetter, string settingFile)
            : this(driveLetter)
        {
            this.settingFile = settingFile;
        }

        /// <summary>
        /// ドライブレターを与えてインスタンス化する。このインスタンスでは、Load()コマンドで情報ファイルからロードし、Save()で書き込む
        /// </summary>
        /// <param name="driveLetter">ドライブレター :"Q:"のように指定する </param>
        public DriveInf(string driveLetter)
        {
            this.driveLetter = driveLetter;
            // Plain concatenation with no separator added, so for "Q:" the name ends in "Q:.inf";
            // IsProselfDrive must build the path the same way.
            this.filePath = Constants.ApplicationDataDir + driveLetter + ".inf";
        }

        /// <summary>
        /// ファイルの内容をmountPointと設定ファイルに読み込む
        /// </summary>
        public void Load()
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(filePath);
                // Peek returns -1 at end of stream, so the loop reads every line, including the
                // last one without a newline.
                while (sr.Peek() > -1)
                {
                    string line = sr.ReadLine();
                    string[] kv = null;
                    // Splits only at the first '=', so any later '=' (for example Base64 padding
                    // in the session) stays in the value.
                    int i = line.IndexOf("=");
                    if (i < 0)
                    {
                        kv = new string[1];
                        kv[0] = line;
                    }
                    else
                    {
                        kv = new string[2];
                        kv[0] = line.Substring(0, i);
                        kv[1] = line.Substring(i + 1);
                    }

                    // Only the keys "file" and "session0" are used; the "[setting]" header and
                    // unknown lines are skipped.
                    if (kv[0] == "file")
                    {
                        this.settingFile = kv[1];
                    }
                    else if (kv[0] == "session0")
                    {
                        DecryptSession(kv[1]);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                if (sr != null) { sr.Close(); }
            }

        }
        /// <summary>
        /// セッション識別子をAES256暗号化する。因果関係が逆だが、IRESTconnectionの実装とあわせる
        /// </summary>
        /// <returns></returns>
        public string EncryptSession()
        {
            
            // Next(0x1000000) gives 0 to 16777215, which fits in 3 bytes. For example, 0x123456 is
            // stored low byte first as 0x56, 0x34, 0x12.
            int salt = new Random().Next(0x1000000);//24bit -> 3byte
            byte[] saltBA = new byte[3];
            saltBA[0] = (byte)(salt & 0xFF);
            saltBA[1] = (byte)((salt >> 8) & 0xFF);
            saltBA[2] = (byte)((salt >> 16) & 0xFF);
            // Three bytes always encode to exactly 4 Base64 characters with no padding, which
            // DecryptSession depends on.
            string saltStr = Convert.ToBase64String(saltBA);
            string basePasswordBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("Proself Disk Session"));

            // The salt is added in plain form in front of the ciphertext and is also part of the
            // password. The plain text is the four fields joined by '>'.
            return saltStr + 
                StringEncryption.StringEncryptionForAES256(
                authInfo.UsrAcc + ">" + authInfo.Password + ">" + Primary + ">" + UID, 
                saltStr + basePasswordBase64);
        }

        /// <summary>
        /// セッション識別子をAES256復号する
        /// </summary>
        /// <param name="session"></param>
        public void DecryptSession(string session)
        {
            try
            {
                // Takes the 4-character salt that EncryptSession wrote in front of the ciphertext,
                // then rebuilds the same password from it.
                string saltStr = session.Substring(0, 4);
                string basePasswordBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("Proself Disk Session"));
                string[] account = ElriBex.Common.Encryption.StringEncryption.StringDecryptionForAES256(
                    session.Substring(4), 
                    saltStr + basePasswordBase64).Split('>');
                
                // Fields are assigned in order. If there are fewer than four parts, the index
                // error is caught after the earlier fields are already set.
                authInfo.UsrAcc = account[0];
                authInfo.Password = account[1];
                this.primary = account[2];
                this.uid = account[3];
            }
            catch (Exception) { }
        }


        /// <summary>
        /// マウントポイント、設定ファイル、セッション識別子をファイルに書き込む
        /// </summary>
        public void Save()
        {

            StreamWriter sw = null;
            try
            {
                // Passing false overwrites any existing file instead of appending.
                sw = new StreamWriter(filePath, false);

                sw.WriteLine("[setting]");
                sw.WriteLine("file=" + this.settingFile);
                // Encrypts using authInfo, Primary and UID as they are when Save is called, so set
                // them first.
                sw.WriteLine("session0=" + EncryptSession());

            }
            catch (Exception) { }
            finally
            {
                if (sw != null) { sw.Close(); }
            }
        }

        /// <summary>
        /// 情報ファイルを削除する
        /// </summary>
        public void Delete()
        {
            File.Delete(this.filePath);
        }

        /// <summary>
        /// 情報ファイルが存在するかを判定して指定したドライブレターがProself Diskによるものかを判定する
        /// </summary>
        /// <param name="driveLetter">ドライブレター : "Q:"のように指定する</param>
        /// <returns>情報ファイルが存在したらtrue、それ以外false</returns>
        public static bool IsProselfDrive(string driveLetter)
        {
            // Only checks that the file exists; it does not read or validate its contents.
            return File.Exists(Constants.ApplicationDataDir + driveLetter + ".inf");
        }
    }
}
