/*
 * Runs in a fixed order: argument check, UI culture, settings, server root, then a
 * WebDAVConnection built from the same settings, a server check and the folder path with the user
 * resolved. With a second argument it uploads and downloads before listing, waiting for each
 * transfer thread and stopping at the first reported error. Exit codes are 2 for bad usage, 1 for
 * a missing server root or a failed transfer, and 0 after the listing.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Thread;
using ElriBex.Proself.ProselfDisk.Common;

namespace ElriBex.Example
{
    /// <summary>
    /// The project's example: loads a settings file, finds the server root, and lists the setting's
    /// folder on the storage server; given a local file, uploads it there first and downloads it back.
    /// Usage: Example.exe SETTINGS.ini [LOCALFILE]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe SETTINGS.ini [LOCALFILE]");
                return 2;
            }
            // Chooses the UI language and loads the library's messages.
            Constants.SetUICulture();

            // Made absolute so that a relative argument resolves against the current directory.
            DAVSetting setting = new DAVSetting(Path.GetFullPath(args[0]));
            // Asks for a login (dialog) or a certificate decision (message box) when needed.
            string serverRoot = setting.GetServerRoot();
            // A null root stops the run with exit code 1 before any connection is built.
            if (serverRoot == null)
            {
                return 1;
            }

            // Connect the way GetServerRoot does: policy, log, proxy, credentials.
            WebDAVConnection con;
            if (setting.UseProxy)
            {
                WebProxy proxy = new WebProxy(setting.GetProxyAddress());
                // Proxy credentials are set only when a proxy user name is present.
                if (!string.IsNullOrEmpty(setting.ProxyAuth.UsrAcc))
                {
                    proxy.Credentials = new NetworkCredential(setting.ProxyAuth.UsrAcc, setting.ProxyAuth.Password);
                }
                con = new WebDAVConnection(setting.Policy, setting.LogManager, proxy, setting.DisplayName);
            }
            else
            {
                con = new WebDAVConnection(setting.Policy, setting.LogManager, setting.DisplayName);
            }
            if (!string.IsNullOrEmpty(setting.EncryptKey))
            {
                con.EncryptKey = setting.EncryptKey;
            }
            con.HttpVersion = setting.UseHttpVersion;
            con.UserToLower = setting.UserToLower;
            // The stored login, or the one typed into GetServerRoot's dialog.
            if (!string.IsNullOrEmpty(setting.AuthInfo.UsrAcc) && setting.AuthInfo.Password != null)
            {
                con.AddCredential(setting.AuthInfo);
            }
            con.IsDAVServer(setting.FullPath);
            string folder = con.ReplaceUserPath(setting.FullPath);

            if (args.Length > 1)
            {
                string local = Path.GetFullPath(args[1]);
                // Plain concatenation needs folder to end in a slash, so .../dav/u/ plus
                // C:\data\a.txt gives .../dav/u/a.txt.
                string remote = folder + Path.GetFileName(local);
                UploadThread upload = con.FileUpload(local, remote, 0, false, null, null);
                // Join has no timeout here, so the run waits as long as the transfer takes.
                upload.Thread.Join();
                // Both a null list and an empty list count as success, and only the first entry is
                // printed.
                if (upload.Errors != null && upload.Errors.Count > 0)
                {
                    Console.Error.WriteLine("upload failed: " + ((FileTransferExceptionContainer)upload.Errors[0]).Exception.Message);
                    return 1;
                }
                // The copy goes beside the original with a marker before the extension, so
                // C:\data\a.txt comes back as C:\data\a.downloaded.txt without overwriting it.
                string back = Path.Combine(Path.GetDirectoryName(local), Path.GetFileNameWithoutExtension(local) + ".downloaded" + Path.GetExtension(local));
                DownloadThread download = con.FileDownload(back, remote);
                download.Thread.Join();
                if (download.Errors != null && download.Errors.Count > 0)
                {
                    Console.Error.WriteLine("download failed: " + ((FileTransferExceptionContainer)download.Errors[0]).Exception.Message);
                    return 1;
                }
                Console.WriteLine("uploaded " + remote + ", downloaded to " + back);
            }

            log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Program));
            Hashtable list = con.GetFileList(folder, serverRoot);
            Console.WriteLine(folder);
            foreach (WebDAVResource item in WebDAVResource.CreateFromHash(list, serverRoot, con.PublicHost, logger))
            {
                // Directories get a trailing slash; the name is left-aligned in 30 columns and the
                // size right-aligned in 10.
                Console.WriteLine("{0,-30} {1,10} {2:yyyy-MM-dd HH:mm:ss} {3}",
                    item.FileName + (item.ContentType == WebDAVResource.DAVContentType.Directory ? "/" : ""),
                    item.FileSize, item.FileInformation.LastWriteTime, item.GetColumnValue());
            }
            return 0;
        }
    }
}
