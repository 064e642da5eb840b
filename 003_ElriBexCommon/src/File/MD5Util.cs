/*
 * Computes MD5 digests of files, then compares or formats them. GetFileMD5ByteArray checks that
 * the file exists and opens it for reading while others may still read and write it. Except under
 * Mono, it locks the file's whole length, then hashes it and closes it in finally. The other
 * methods build on it.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using ElriBex.Common.Util;

namespace ElriBex.Common.File
{
	/// <summary>
	/// ファイルのMD5ハッシュを扱うクラスです。
	/// </summary>
	public class MD5Util
	{
		private MD5Util()
		{
		}
		
		
		/// <summary>
		/// Both files are hashed in full before comparing, and a missing file throws
		/// FileNotFoundException instead of returning false.
		/// </summary>
		public static bool EqualsFile(string file1,string file2)
		{
			byte[] ary1 = GetFileMD5ByteArray(file1);
			byte[] ary2 = GetFileMD5ByteArray(file2);
	
			if(ary1.Length == ary2.Length){
				for(int i=0;i<ary1.Length;i++){
					if(ary1[i] != ary2[i]){
						return false;
					}
				}
				return true;
			}else{
				return false;
			}
		}

		public static string MD5ByteArrayToString(byte[] arrInput) 
		{ 
			int i; 
			System.Text.StringBuilder sOutput = new System.Text.StringBuilder(arrInput.Length); 
			for (i=0; i < arrInput.Length; i++) { 
				// Writes two hex digits per byte and lowercases them afterwards: {0xAB, 0x01}
				// gives "ab01", and a 16-byte digest gives 32 characters.
				sOutput.Append(arrInput[i].ToString("X2")); 
			} 
			return sOutput.ToString().ToLower(); 
		} 

		public static byte[] GetFileMD5ByteArray(string filePath){
			if(!System.IO.File.Exists(TrimGuardUtils.GuardPath(filePath))){
				throw new FileNotFoundException(filePath + "が存在しません。");
			}
			
			FileStream fs = null;
			try{
				MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
				fs = new FileStream( TrimGuardUtils.GuardPath(filePath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				// Mono の FileStream.Lock は書き込みロックを取るため、読み取り専用で開いたここでは失敗する。Mono ではロックしない。
				if(Type.GetType("Mono.Runtime") == null){
					fs.Lock(0,fs.Length);
				}
				return md5.ComputeHash(fs);
			}catch(Exception){
				throw;
			}finally{
				if(fs != null){
					fs.Close();
				}
			}
		}
		
		
		public static string GetFileMD5String(string filePath){
			if(!System.IO.File.Exists(TrimGuardUtils.GuardPath(filePath))){
				throw new FileNotFoundException(filePath + "が存在しません。");
			}
			
			return MD5ByteArrayToString(GetFileMD5ByteArray(filePath));
		}

	}
}
