/*
 * Tests drive information persistence and UI-culture selection without a server. One test saves a
 * DriveInf under a random drive name and checks that the information file exists without the
 * account name in plain text. It then reloads the file and checks that Delete removes it. The
 * other test clears the registry key and runs Constants.SetUICulture on fresh threads with chosen
 * system cultures and registry language values, comparing the UI culture each run ends with.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using ElriBex.Proself.ProselfDisk.Common;
using Microsoft.Win32;
using Xunit;

namespace ElriBex.Tests.Disk
{
    /// <summary>DriveInf's information file and Constants.SetUICulture (no server needed).</summary>
    [Collection("Disk application data")]
    public class DriveAndCultureTests
    {
        [Fact]
        public void DriveInformationSurvivesSaveAndLoadUntilDeleted()
        {
            // T, six hex characters and a colon: a name no real drive or earlier run's information
            // file uses.
            string drive = "T" + Guid.NewGuid().ToString("N").Substring(0, 6) + ":";
            Directory.CreateDirectory(Constants.ApplicationDataDir);
            DriveInf saved = new DriveInf(drive, "/settings/disk1.ini");
            saved.AuthInfo.UsrAcc = "alice";
            saved.AuthInfo.Password = "p=ss word";
            saved.Primary = "example";
            saved.UID = "1001";
            Assert.False(DriveInf.IsProselfDrive(drive));
            saved.Save();
            try
            {
                Assert.True(DriveInf.IsProselfDrive(drive));
                // The account name must not appear verbatim in the saved file, yet Load below
                // still restores it along with the password, primary and UID.
                Assert.DoesNotContain("alice", File.ReadAllText(Constants.ApplicationDataDir + drive + ".inf"));

                DriveInf loaded = new DriveInf(drive);
                loaded.Load();
                Assert.Equal("/settings/disk1.ini", loaded.SettingFile);
                Assert.Equal("alice|p=ss word|example|1001", string.Join("|", loaded.AuthInfo.UsrAcc, loaded.AuthInfo.Password, loaded.Primary, loaded.UID));
            }
            finally
            {
                saved.Delete();
            }
            Assert.False(DriveInf.IsProselfDrive(drive));

            // After Delete, loading the same drive does not fail; it leaves SettingFile null and
            // Primary empty.
            DriveInf absent = new DriveInf(drive);
            absent.Load();
            Assert.Null(absent.SettingFile);
            Assert.Equal("", absent.Primary);
        }

        /// <summary>Runs SetUICulture on a fresh thread whose culture is <paramref name="system"/>; returns the UI culture it chose.</summary>
        private static string UICultureAfterSet(string system)
        {
            string result = null;
            // A separate thread keeps the culture changes off the test runner's thread. The UI
            // culture starts as fr-FR so a run that leaves it unchanged can be told apart.
            Thread t = new Thread(() =>
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(system);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                Constants.SetUICulture();
                result = Thread.CurrentThread.CurrentUICulture.Name;
            });
            t.Start();
            t.Join();
            return result;
        }

        [Fact]
        public void LanguageInTheRegistryChoosesTheUICulture()
        {
            // Without the registry value, a ja-JP system culture gives ja and de-DE gives en. A
            // stored en overrides ja-JP. With the key present but the value deleted, the thread's
            // fr-FR UI culture is left as it was.
            Registry.CurrentUser.DeleteSubKeyTree(Constants.REG_PATH, false);
            Assert.Equal("ja", UICultureAfterSet("ja-JP"));
            Assert.Equal("en", UICultureAfterSet("de-DE"));
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REG_PATH))
                {
                    key.SetValue(Constants.LANG_REG_KEY, "en");
                }
                Assert.Equal("en", UICultureAfterSet("ja-JP"));

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REG_PATH))
                {
                    key.DeleteValue(Constants.LANG_REG_KEY);
                }
                Assert.Equal("fr-FR", UICultureAfterSet("ja-JP"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(Constants.REG_PATH, false);
            }
        }
    }
}
