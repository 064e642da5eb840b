/*
 * Declares Win32 functions from shell32.dll and user32.dll for P/Invoke, plus the SC_CLOSE and
 * MF_BYCOMMAND menu values. SHGetFileInfo fills an SHFILEINFO according to ShellFileInfoFlags.
 * When the icon flag is set, the handle it returns in hIcon has to be released with DestroyIcon,
 * which the icon helpers do after copying the icon.
 */
using System;
using System.Runtime.InteropServices;

namespace ElriBex.Common.File
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class Shell32
	{
		public const uint SC_CLOSE		= 0xF060;
		public const uint MF_BYCOMMAND	= 0;

		/// <summary>
		/// ファイル情報を取得します。
		/// </summary>
		/// <param name="filePath">ファイルのパス</param>
		/// <param name="fileAttributes">ファイルの属性（FILE_ATTRIBUTE_* 定数）</param>
		/// <param name="fileInfo">取得した情報を入れるバッファ（SHFILEINFO構造体）</param>
		/// <param name="countBytesFileInfo">fileInfoのバイト数（第3引数のサイズ）</param>
		/// <param name="flags">取得オプション（SHGFI_* 定数）</param>
		/// <returns>成功すると0 以外の値。失敗すると 0</returns>
		[DllImport("Shell32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr SHGetFileInfo(
			string filePath,
			int fileAttributes,
			out SHFILEINFO fileInfo,
			int countBytesFileInfo,
			ShellFileInfoFlags flags
		);

		//GetSystemMenu()：システムメニューのハンドル取得
		[DllImport("USER32.DLL")]
		public static extern IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);
		
		//RemoveMenu()：指定したメニューアイテムを削除
		[DllImport("USER32.DLL")]
		public static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);

		//DestroyIcon()：アイコンハンドルを破棄
		[DllImport("user32.dll")]
		public static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// lpIconPath is marshalled as an ANSI string, while SHGetFileInfo uses CharSet.Auto.
		/// </summary>
		[DllImport("shell32.dll")]
		public static extern IntPtr ExtractAssociatedIcon(IntPtr hInst,
		                                                  [MarshalAs(UnmanagedType.LPStr)] string lpIconPath, ref int lpiIcon);

		/// <summary>
		/// The private constructor leaves the class with only static declarations.
		/// </summary>
		private Shell32()
		{
		}
	}

}
