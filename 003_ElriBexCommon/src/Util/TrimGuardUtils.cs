/*
 * Appends a period to a path ending in an ideographic space (U+3000); any other path, including an
 * empty one, is returned unchanged.
 */
using System;

namespace ElriBex.Common.Util
{
	
	/// 
	/// OLE や WinAnt のパス末尾トリム対策のためのクラスです。
	/// 
	public class TrimGuardUtils
	{
		/// 
		/// 最後が全角空白で終わっている場合、もう1文字付加します。
		/// このメソッド単体では意味がなく、Exec系と組み合わせて使用します。
		/// 
		/// 対象パス
		public static string GuardPath(string targetPath)
		{
			string ret = targetPath;
			if(targetPath.EndsWith("\u3000", StringComparison.Ordinal) ){
				ret += ".";
			}
			return ret;
		}
		
	}
}
