using System;
using ElriBex.Common.Util;

namespace ElriBex.Common.File
{
	/// <summary>
	/// ファイルの詳細情報を取得するクラスです。
	/// 取得できるファイル種類名などは、ルートディレクトリで右クリックメニューから「新規作成」で表示されるメニュー名と等しくなります。
	/// </summary>
	public sealed class FileInfo
	{
		/// <summary>
		/// Only static methods; no instances are created.
		/// </summary>
		private FileInfo()
		{
		}

		
		/// <summary>
		/// ファイルを作成して拡張子の一時ファイルのパスを返します。
		/// </summary>
		/// <param name="ext">拡張子</param>
		/// <returns>生成した一時ファイルのパス</returns>
		public static string GetExtensionTempFile(string ext)
		{
			try{
				// Null or empty input returns "", which GetTypeName maps to the generic "ファイル".
				if(ext == null || ext.Length == 0){
					return "";
				}
				
				// Accepts "txt" and ".txt" alike.
				if(!ext.StartsWith(".", StringComparison.Ordinal)){
					ext = "." + ext;
				}
				// E.g. "txt" gives "<temp dir>txt.txt". The file is named after its extension so
				// the shell reports the type for that extension.
				string path = System.IO.Path.GetTempPath() + ext.Substring(1) + ext;

				// An existing file of that name is reused, not overwritten.
				if(!System.IO.File.Exists(TrimGuardUtils.GuardPath(path))){
					System.IO.File.Create(TrimGuardUtils.GuardPath(path)).Close();
				}
				return path;
			}catch(Exception){
				return null;
			}
		}
		
		
		/// <summary>
		/// スモールアイコンを取得します。
		/// </summary>
		/// <param name="filePath">アイコンを取得したいファイルのパス</param>
		/// <returns>スモールアイコン/System.Drawing</returns>
		public static System.Drawing.Icon GetSmallFileIcon(string filePath)
		{
			SHFILEINFO fileInfo = new SHFILEINFO();
			// SHGFI_ICON is needed for hIcon to be filled, and SHGFI_SMALLICON selects the 16x16
			// size.
			ShellFileInfoFlags flags = ShellFileInfoFlags.SHGFI_ICON|ShellFileInfoFlags.SHGFI_SMALLICON;
			Shell32.SHGetFileInfo(
				filePath, 0,
				out fileInfo,
				System.Runtime.InteropServices.Marshal.SizeOf(typeof(SHFILEINFO)),
				flags
			);
			// FromHandle does not own the handle: the icon is copied, then the shell's handle is destroyed.
			System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(fileInfo.hIcon).Clone();
			Shell32.DestroyIcon(fileInfo.hIcon);
			return icon;
		}
		
		/// <summary>
		/// ラージアイコンを取得します。
		/// </summary>
		/// <param name="filePath">アイコンを取得したいファイルのパス</param>
		/// <returns>ラージアイコン</returns>
		public static System.Drawing.Icon GetLargeFileIcon(string filePath)
		{
			SHFILEINFO fileInfo = new SHFILEINFO();
			// Without SHGFI_SMALLICON the large icon is returned, since SHGFI_LARGEICON is zero.
			ShellFileInfoFlags flags = ShellFileInfoFlags.SHGFI_ICON;
			Shell32.SHGetFileInfo(
				filePath, 0,
				out fileInfo,
				System.Runtime.InteropServices.Marshal.SizeOf(typeof(SHFILEINFO)),
				flags
			);
			// FromHandle does not own the handle: the icon is copied, then the shell's handle is destroyed.
			System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(fileInfo.hIcon).Clone();
			Shell32.DestroyIcon(fileInfo.hIcon);
			return icon;
		}
		
		/// <summary>
		/// 拡張子からファイルの種類を取得します。
		/// 一時ディレクトリに「拡張子名.拡張子」の形式でファイルを生成して、GetTypeNameメソッドで取得しています。
		/// ファイルの作成に失敗した場合は、"ファイル"とだけ表示されます。（MSDNライブラリと同様）
		/// </summary>
		/// <returns>ファイルの種類</returns>
		public static string GetTypeMessageFromExtension(string ext){
			return GetTypeName(GetExtensionTempFile(ext));
		}
		
		/// <summary>
		/// ファイルタイプ名を取得します。
		/// </summary>
		/// <param name="filePath">ファイルパス</param>
		/// <returns>ファイルタイプ名</returns>
		public static string GetTypeName(string filePath){
			if(filePath == null || filePath.Length == 0){
				return "ファイル";
			}
			SHFILEINFO fileInfo = new SHFILEINFO();
			ShellFileInfoFlags flags = ShellFileInfoFlags.SHGFI_TYPENAME;
			// The return value is not checked. szTypeName is read as the call left it.
			Shell32.SHGetFileInfo(
				filePath, 0,
				out fileInfo,
				System.Runtime.InteropServices.Marshal.SizeOf(typeof(SHFILEINFO)),
				flags
			);
			return fileInfo.szTypeName;
		}
	}
}
