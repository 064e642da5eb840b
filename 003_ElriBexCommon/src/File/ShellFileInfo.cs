using System;
using System.Runtime.InteropServices;

//for Interop
namespace ElriBex.Common.File
{	
	/// <summary>
	/// SHFILEINFO をラップした構造体です。
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct SHFILEINFO{
		/// <summary>
		/// ファイルに関連するアイコンのハンドル
		/// </summary>
		public IntPtr hIcon;
		/// <summary>
		/// システム イメージ リスト内のファイルに関連するアイコンのインデックス
		/// </summary>
		public int iIcon;
		/// <summary>
		/// ファイルの属性。
		/// </summary>
		public int dwAttributes;
		/// <summary>
		/// ファイルの表示名
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
		public string szDisplayName;
		/// <summary>
		/// ファイル型とみなされる文字列（"txt"や"exe"などではない）
		/// 例)"テキスト ドキュメント"、"README Text Document"
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
		public string szTypeName;
	};

	
	/// <summary>
	/// SHFILEINFO 構造体のシステムファイル情報のフラグを表しています。
	/// </summary>
	public enum ShellFileInfoFlags{
		/// <summary>
		/// ファイルのアイコンを取得。SHFILEINFO.hIcon で返されます。
		/// </summary>
		SHGFI_ICON              = 0x000000100,     // get icon
		/// <summary>
		/// ファイルの表示名を取ります。オブジェクトが FALSE の場合には、パスを解析して表示名を取得します。SHFILEINFO.szDisplayName.で返されます。
		/// </summary>
		SHGFI_DISPLAYNAME       = 0x000000200,     // get display name
		/// <summary>
		/// ファイルのファイル型を文字列返されます（拡張子は、exeやtxtなどではなく、返される文字列は「テキスト ドキュメント」や、「実行可能ファイル」のような文字列が返る）取得する値は、SHFILEINFO.szTypeName で返されます。
		/// </summary>
		SHGFI_TYPENAME          = 0x000000400,     // get type name
		/// <summary>
		/// ファイルの属性を取得。SHFILEINFO.dwAttributes で返されます。
		/// </summary>
		SHGFI_ATTRIBUTES        = 0x000000800,     // get attributes
		/// <summary>
		/// アイコンが格納されているファイルの名前を取得。SHFILEINFO.szDisplayName で返される。
		/// </summary>
		SHGFI_ICONLOCATION      = 0x000001000,     // get icon location
		/// <summary>
		/// EXE、DLL、OCX ファイルが実行可能かどうか。SHGetFileInfo() の戻り値で返される。
		/// </summary>
		SHGFI_EXETYPE           = 0x000002000,     // return exe type
		/// <summary>
		/// システム イメージのインデックスを取得。
		/// </summary>
		SHGFI_SYSICONINDEX      = 0x000004000,     // get system icon index
		/// <summary>
		/// ショートカット アイコンを追加。SHGetFileInfo()は、SHFILEINFO.iIconで、オーバーレイ アイコンが内蔵されたアイコンを含むシステム イメージ リストのインデックスを返ります。
		/// </summary>
		SHGFI_LINKOVERLAY       = 0x000008000,     // put a link overlay on icon
		/// <summary>
		/// アイコンの状態を反転して返します
		/// </summary>
		SHGFI_SELECTED          = 0x000010000,     // show icon in selected state
		/// <summary>
		/// Used with SHGFI_ATTRIBUTES so that only the attributes already set in dwAttributes on
		/// input are retrieved.
		/// </summary>
		SHGFI_ATTR_SPECIFIED    = 0x000020000,     // get only specified attributes
		/// <summary>
		/// ラージ アイコンを取得。ラージ アイコンのSHGFI_ICONは32x32ピクセルです。
		/// </summary>
		SHGFI_LARGEICON         = 0x000000000,     // get large icon
		/// <summary>
		/// スモール アイコンを取得。（SHGFI_ICON と SHGFI_SMALLICON は16x16ピクセルです。）
		/// </summary>
		SHGFI_SMALLICON         = 0x000000001,     // get small icon
		/// <summary>
		/// Combined with SHGFI_ICON or SHGFI_SYSICONINDEX to get the open form of an icon, such as
		/// an open folder.
		/// </summary>
		SHGFI_OPENICON          = 0x000000002,     // get open icon
		/// <summary>
		/// Combined with SHGFI_ICON to get the shell-sized icon instead of the default system size.
		/// </summary>
		SHGFI_SHELLICONSIZE     = 0x000000004,     // get shell size icon
		/// <summary>
		/// pszPath はPIDL
		/// </summary>
		SHGFI_PIDL              = 0x000000008,     // Set if upath is a PIDL
		/// <summary>
		/// FILE_ATTRIBUTE_* 属性でSHGetFileInfoを呼び出て標準ファイル属性としてpszPathを指定。SHGetFileInfo()は、pszPath が存在するかどうかを確認せず、与えられたファイル属性のファイルの情報を返します。
		/// </summary>
		SHGFI_USEFILEATTRIBUTES = 0x000000010,     // use passed dwFileAttribute
	}

}
