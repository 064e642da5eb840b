/*
 * Rewrites a string between composed Unicode (FormC, in ConvertMacToWin) and decomposed Unicode
 * (FormD, in ConvertWinToMac), one character or surrogate pair at a time, so that code points in
 * IsExclusionChar's ranges keep their original form. Each method first swaps '〜' and '～'. It then
 * normalizes the whole string only to test whether anything would change; if nothing changes, the
 * swapped string is returned as it is. Otherwise it fills an output array, and offset tracks how
 * far output positions have drifted from input positions.
 */
using System;
using System.Text;

namespace ElriBex.Common.Encode
{
	/// <summary>
	/// Mac上のファイル名とWindows上のファイル名を正規化し、同じ文字列表現に合わせます。
	/// </summary>
	public class UTFConvertUtil {
		
		/// <summary>
		/// 文字列を濁音分解しない方式に正規化する。
		/// </summary>
		/// <param name="str">変換前の文字列</param>
		public static string ConvertMacToWin(string str){
			str				= str.Replace('〜','～');

			//濁音合成形式に統一
			string unicode_type = str.Normalize(NormalizationForm.FormC);

			//合成形式と異なる場合
			if(unicode_type != str){
				char[] normalChars = str.ToCharArray();
				char[] normalizedChars = new char[unicode_type.ToCharArray().Length];
				int offset = 0;

				for(int i=0; i < normalChars.Length; i++){
					System.Globalization.UnicodeCategory unicategory = Char.GetUnicodeCategory(normalChars[i]);
					// A high surrogate and the low surrogate after it are handled together: i++
					// steps past the low one, and the pair is written back starting at the high
					// surrogate's slot.
					if(unicategory == System.Globalization.UnicodeCategory.Surrogate){
						//charcode >65535 (char.GetUnicodeCategory is only retun Surrogate)
						i++;
						//exclusion list
						if(IsExclusionChar(Char.ConvertToUtf32(normalChars[i-1],normalChars[i]))){
							normalizedChars[i-1+offset] = normalChars[i-1];
							normalizedChars[i+offset] = normalChars[i];
						}else{
							//formatting
							char[] normalized = (Char.ConvertFromUtf32(Char.ConvertToUtf32(normalChars[i-1],normalChars[i]))).Normalize(NormalizationForm.FormC).ToCharArray();
							for(int j=0;j < normalized.Length;j++){
								normalizedChars[i-1+j+offset] = normalized[j];
							}
						}
					}else if(unicategory == System.Globalization.UnicodeCategory.NonSpacingMark){
						//for mac file-system unicode nonspacingmark
						string textPair = new string(normalChars,i-1,2);
						// A combining mark is composed with the character before it, which was
						// already written one slot back, so that slot is overwritten. Example: 'か'
						// followed by U+3099 at i = 1 composes to 'が' at index 0, and the offset--
						// below leaves offset at -1, so the next character lands at index 1.
						char[] normalized = textPair.Normalize(NormalizationForm.FormC).ToCharArray();
						for(int j=0;j < normalized.Length;j++){
							normalizedChars[i-1+j+offset] = normalized[j];
							if(j>0){
								offset++;
							}
						}
						offset--;
					}else{
						//exclusion list
						if(IsExclusionChar(normalChars[i])){
							normalizedChars[i+offset] = normalChars[i];
						}else{
							//formatting
							string textChar = new string(normalChars[i],1);
							char[] normalized = textChar.Normalize(NormalizationForm.FormC).ToCharArray();
							for(int j=0;j < normalized.Length;j++){
								normalizedChars[i+j+offset] = normalized[j];
								if(j>0){
									offset++;
								}
							}
						}
					}
				}
				return new string(normalizedChars);
			}
			return str;
		}
		
		/// <summary>
		/// 文字列を濁音分解方式に正規化する。
		/// </summary>
		/// <param name="str">変換前の文字列</param>
		public static string ConvertWinToMac(string str){

			str = str.Replace('～','〜');
			//濁音分解形式に統一
			string unicode_type = str.Normalize(NormalizationForm.FormD);
				
			if(unicode_type != str){
				char[] normalChars = str.ToCharArray();
				char[] normalizedChars = new char[unicode_type.ToCharArray().Length];
				int offset = 0;

				for(int i=0; i < normalChars.Length; i++){
					if(Char.GetUnicodeCategory(normalChars[i]) == System.Globalization.UnicodeCategory.Surrogate){
						//charcode >65535 (char.GetUnicodeCategory is only retun Surrogate)
						i++;
						//exclustion list
						if(IsExclusionChar(Char.ConvertToUtf32(normalChars[i-1],normalChars[i]))){
							normalizedChars[i-1+offset] = normalChars[i-1];
							normalizedChars[i+offset] = normalChars[i];
						}else{
							//format
						    char[] normalized = (Char.ConvertFromUtf32(Char.ConvertToUtf32(normalChars[i-1],normalChars[i]))).Normalize(NormalizationForm.FormD).ToCharArray();
							for(int j=0;j < normalized.Length;j++){
								normalizedChars[i-1+j+offset] = normalized[j];
							}
						}
					}else{
						//exclustion list
						if(IsExclusionChar(normalChars[i])){
							normalizedChars[i+offset] = normalChars[i];
						}else{
							//format
							string textChar = new string(normalChars[i],1);
							char[] normalized = textChar.Normalize(NormalizationForm.FormD).ToCharArray();
							// A character that decomposes into n chars fills n slots and raises
							// offset by n-1; 'が' becomes 'か' plus U+3099, so offset grows by 1.
							for(int j=0;j < normalized.Length;j++){
								normalizedChars[i+j+offset] = normalized[j];
								if(j>0){
									offset++;
								}
							}
						}
					}
				}
				// Excluded characters stay composed, so fewer characters than the decomposed length may be written.
				return new string(normalizedChars, 0, normalChars.Length + offset);
			}
			return str;
		}

		/// <summary>
		/// combined indicator, combined diacritical mark Character Mappings
		/// CJK Compatibility Ideographs
		/// </summary>
		/// <param name="charcode">char To Utf32 int</param>
		protected static bool IsExclusionChar(int charcode)
		{
			// Takes a code point, not a UTF-16 unit, and keeps characters in three inclusive
			// ranges unchanged. The third range (194560 to 195327) lies above 65535, so it can
			// match only through the surrogate-pair path.
			if(8192 <= charcode && charcode <= 12287){
				return true;
			}
			else if(63744 <= charcode && charcode <= 64255){
				return true;
			}
			else if(194560 <= charcode && charcode <= 195327){
				return true;
			}
			return false;
		}
	}
}
