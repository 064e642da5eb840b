/*
 * Turns strings into Base64 ciphertext and back with three schemes, and each method works only
 * with its own partner. The AES pairs use CBC and PKCS7, with the UTF-8 key cut or zero-padded to
 * 16 bytes (AES) or 32 bytes (AES256) and reused as the IV. Their output is Base64 with '/' and
 * '+' replaced by '_' and '-'. EncryptString and DecryptString use DES in the provider's default
 * mode, take key and IV from ResizeBytesArray, and produce plain Base64. The last pair uses DES in
 * ECB mode with a byte-array key cut to its first eight bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using ElriBex.Common.Util;

namespace ElriBex.Common.Encryption
{
	/// <summary>
	/// 文字列暗号化の処理を格納するクラスです。
	/// 異なる処理を格納する場合は、メソッド名先頭に文字列タイプを記述してください。
	/// </summary>
	public sealed class StringEncryption
	{
		//aes
		/// <summary>
		/// AESを利用して128ビット（16バイト）ブロック暗号を行います。暗号化文字列<see cref="String"/>と鍵文字列<see cref="String"/>から、復号化後の文字列<see cref="String"/>を返します。（AES128）
		/// </summary>
		public static String StringDecryptionForAES(string cryptStr, string key)
		{
			//AESの実装インスタンスを作成
			RijndaelManaged aes = new RijndaelManaged();
			//利用設定
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.KeySize = 128;
			aes.BlockSize = 128;
			
			// Undoes the substitution made by the AES encrypt method; Base64 never uses '_' or
			// '-', so the reverse mapping is exact, and '=' padding is left as it is.
			cryptStr = cryptStr.Replace("_","/");
			cryptStr = cryptStr.Replace("-","+");
			// Throws FormatException if the text is not valid Base64 after the swap.
			byte[] cryptBytes = Convert.FromBase64String(cryptStr);
			
			//鍵を作成
			byte[] keyBytes = Encoding.UTF8.GetBytes(key);
			// Key bytes past the sixteenth are dropped and shorter keys are zero-padded, so two
			// keys that share their first 16 UTF-8 bytes decrypt the same data. A one-character
			// key such as "k" gives one byte followed by 15 zeros.
			byte[] keyEncoded = new byte[16];
			int length = keyBytes.Length;
			if(length > keyEncoded.Length){
				length = keyEncoded.Length;
			}			
			Array.Copy(keyBytes,keyEncoded,length);
			
			aes.Key = keyEncoded;
			// The IV is the same 16 bytes as the key, matching the encrypt method; a different IV
			// would garble the first decrypted block.
			aes.IV = keyEncoded;
			
			//簡易暗号文字列作成
			byte[] resultBytes = aes.CreateDecryptor().TransformFinalBlock(cryptBytes,0,cryptBytes.Length);
			return Encoding.UTF8.GetString(resultBytes);
		}
		
		/// <summary>
		/// AESを利用して128ビット（16バイト）ブロック暗号を行います。暗号化元文字列<see cref="String"/>と鍵文字列<see cref="String"/>から、暗号化後の文字列を返します。（AES128）
		/// </summary>
		public static String StringEncryptionForAES(string cryptStr, string key)
		{
			//バイト文字列に変換
			byte[] textBytes = Encoding.UTF8.GetBytes(cryptStr);
			//AESの実装インスタンスを作成
			RijndaelManaged aes = new RijndaelManaged();
			//利用設定
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.KeySize = 128;
			aes.BlockSize = 128;
			
			byte[] keyBytes = Encoding.UTF8.GetBytes(key);
			byte[] keyEncoded = new byte[16];
			int length = keyBytes.Length;
			if(length > keyEncoded.Length){
				length = keyEncoded.Length;
			}			
			Array.Copy(keyBytes,keyEncoded,length);
			
			aes.Key = keyEncoded;
			aes.IV = keyEncoded;
			
			//簡易暗号文字列作成
			ICryptoTransform transform = aes.CreateEncryptor();
			// FlushFinalBlock must run before ToArray, or the padded last block is missing.
			// Example: 5 bytes of text become one 16-byte block and 24 Base64 characters, while
			// exactly 16 bytes get a full extra padding block and give 32 bytes.
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream stream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			stream.Write(textBytes,0,textBytes.Length);
			stream.FlushFinalBlock();
			byte[] resultBytes = memoryStream.ToArray();
			stream.Close();
			memoryStream.Close();
			
			return Convert.ToBase64String(resultBytes).Replace("/","_").Replace("+","-");
		}
		
		
		//aes256
		/// <summary>
		/// AESを利用して256ビット（32バイト）ブロック暗号を行います。暗号化文字列<see cref="String"/>と鍵文字列<see cref="String"/>から、復号化後の文字列<see cref="String"/>を返します。（AES256）
		/// </summary>
		public static String StringDecryptionForAES256(string cryptStr, string key)
		{
			//AESの実装インスタンスを作成
			RijndaelManaged aes = new RijndaelManaged();
			//利用設定
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.KeySize = 256;
			// RijndaelManaged accepts a 256-bit block here, so the IV must be 32 bytes, which the
			// 32-byte key array fits, and the ciphertext comes in 32-byte blocks.
			aes.BlockSize = 256;
			
			cryptStr = cryptStr.Replace("_","/");
			cryptStr = cryptStr.Replace("-","+");
			byte[] cryptBytes = Convert.FromBase64String(cryptStr);
			
			//鍵を作成
			byte[] keyBytes = Encoding.UTF8.GetBytes(key);
			byte[] keyEncoded = new byte[32];
			int length = keyBytes.Length;
			if(length > keyEncoded.Length){
				length = keyEncoded.Length;
			}
			Array.Copy(keyBytes,keyEncoded,length);

			aes.Key = keyEncoded;
			aes.IV = keyEncoded;

			//簡易暗号文字列作成
			byte[] resultBytes = aes.CreateDecryptor().TransformFinalBlock(cryptBytes,0,cryptBytes.Length);
			return Encoding.UTF8.GetString(resultBytes);
		}
		
		/// <summary>
		/// AESを利用して256ビット（32バイト）ブロック暗号を行います。暗号化元文字列<see cref="String"/>と鍵文字列<see cref="String"/>から、暗号化後の文字列を返します。（AES256）
		/// </summary>
		public static String StringEncryptionForAES256(string cryptStr, string key)
		{
			//バイト文字列に変換
			byte[] textBytes = Encoding.UTF8.GetBytes(cryptStr);
			
			//AESの実装インスタンスを作成
			RijndaelManaged aes = new RijndaelManaged();

			//利用設定
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.KeySize = 256;
			aes.BlockSize = 256;
			
			byte[] keyBytes = Encoding.UTF8.GetBytes(key);
			byte[] keyEncoded = new byte[32];
			int length = keyBytes.Length;
			if(length > keyEncoded.Length){
				length = keyEncoded.Length;
			}			
			Array.Copy(keyBytes,keyEncoded,length);

			aes.Key = keyEncoded;
			aes.IV = keyEncoded;
			
			//簡易暗号文字列作成
			ICryptoTransform transform = aes.CreateEncryptor();
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream stream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			stream.Write(textBytes,0,textBytes.Length);
			// Example: 5 bytes of text pad to one 32-byte block, which gives 44 Base64 characters.
			stream.FlushFinalBlock();
			byte[] resultBytes = memoryStream.ToArray();
			stream.Close();
			memoryStream.Close();
			
			return Convert.ToBase64String(resultBytes).Replace("/","_").Replace("+","-");
		}
		
		//DESを利用した暗号化
		
		/// <summary>
		/// DESを利用した暗号化
		/// </summary>
		/// <param name="str">暗号化したい文字列</param>
		/// <param name="key">暗号化に利用する鍵</param>
		/// <returns>暗号化された文字列</returns>
		public static string EncryptString(string str,string key)
		{
			// Null or empty text or key returns null instead of ciphertext.
			if (String.IsNullOrEmpty(str) || String.IsNullOrEmpty(key))
			{
				return null;
			}
			
			// 暗号化する文字列をバイト型配列に変換
			byte[] targetBytes = UTF8Encoding.UTF8.GetBytes(str);

			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			
			byte[] bKey = UTF8Encoding.UTF8.GetBytes(key);
			// DES needs an 8-byte key and IV, and both get the same bytes; "pass" gives 70 61 73
			// 73 and four zeros. The mode stays at the provider default, CBC with PKCS7.
			des.Key     = ResizeBytesArray(bKey,des.Key.Length);
			des.IV      = ResizeBytesArray(bKey,des.IV.Length);

			//暗号化データを格納するMemoryStreamを作成
			MemoryStream ms = new MemoryStream();

			ICryptoTransform desEncryptor = des.CreateEncryptor();
			CryptoStream cs = new CryptoStream(ms, desEncryptor, CryptoStreamMode.Write);
			//ここに書き込みを行ったバイトデータが、msに書き込まれる
			cs.Write(targetBytes, 0, targetBytes.Length);
			//最後のブロックをパディングして書き込む
			cs.FlushFinalBlock();

			byte[] encryptBytes = ms.ToArray();
			cs.Close();
			ms.Close();

			//暗号化した文字列をBase64形式の文字列に変換
			string strResult = Convert.ToBase64String(encryptBytes);
			return strResult;
		}
		
		
		/// <summary>
		/// DESを利用した復号化
		/// </summary>
		/// <param name="str">暗号化された文字列</param>
		/// <param name="key">暗号化に利用した鍵</param>
		/// <returns>復号化された文字列</returns>
		public static string DecryptString(string str, string key)
		{
			// Null or empty text returns null; a null key throws ArgumentNullException from
			// GetBytes.
			if (String.IsNullOrEmpty(str))
			{
				return null;
			}
			
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			
			byte[] bKey = UTF8Encoding.UTF8.GetBytes(key);
			des.Key     = ResizeBytesArray(bKey,des.Key.Length);
			des.IV      = ResizeBytesArray(bKey,des.IV.Length);

			//Base64形式の文字列をバイト型配列に変換する
			byte[] targetBytes = Convert.FromBase64String(str);

			//暗号化されたデータをMemoryStreamに書き込み
			MemoryStream ms = new MemoryStream(targetBytes);

			ICryptoTransform desDecryptor = des.CreateDecryptor();
			CryptoStream cs = new CryptoStream(ms, desDecryptor, CryptoStreamMode.Read);
			
			// StreamReader decodes the decrypted bytes as UTF-8, the encoding EncryptString used
			// for the plain text.
			StreamReader sr = new StreamReader(cs, Encoding.UTF8);
			string strResult = sr.ReadToEnd();
			sr.Close();
			cs.Close();
			ms.Close();

			return strResult;
		}
		
		/// <summary>
		/// プロセルフ4.6.xで暗号化したデータを復号化するメソッド
		/// </summary>
		/// <param name="cryptStr">暗号化した文字列</param>
		/// <param name="key">暗号化に使用したキー</param>
		/// <returns>復号化した文字列</returns>
		public static string StringDecryptForProselfUpdate(string cryptStr, byte[] key){
			// Keys longer than 8 bytes are cut to their first 8, so ResizeBytesArray here only
			// zero-pads; a 12-byte key loses its last 4 bytes.
			if(key.Length > 8) {
				byte[] mydesKey = new byte[8];
				
			  for(int i=0;i<8;i++)
			  {
			    mydesKey[i] = key[i];
			  }
			  key = mydesKey;
			}

			DESCryptoServiceProvider  desProvider = new DESCryptoServiceProvider();
			// ECB transforms each 8-byte block on its own, so decryption needs no IV.
			desProvider.Mode = CipherMode.ECB;
			desProvider.Padding = PaddingMode.PKCS7;
			
			// 変換元の文字列をBase64形式の文字列からバイト配列に変換する
			byte[] bytesTargetText = Convert.FromBase64String(cryptStr);

			desProvider.Key = ResizeBytesArray(key,desProvider.Key.Length);

			// 暗号化されたデータをMemoryStreamに書き込む
			MemoryStream encryptedBytesStream = new MemoryStream(bytesTargetText);

			ICryptoTransform icryptoTransform = desProvider.CreateDecryptor();
			CryptoStream encryptStream = new CryptoStream(encryptedBytesStream,icryptoTransform,CryptoStreamMode.Read);

			// 元の文字列の文字コードをUTF8として、バイト配列をストリームリーダーからとり出す
			StreamReader readstrm = new StreamReader(encryptStream,Encoding.UTF8);
			string strResult = readstrm.ReadToEnd();
			
			readstrm.Close();
			encryptStream.Close();
			encryptedBytesStream.Close();
			
			return strResult;
		}

		/// <summary>
		/// プロセルフ4.6.xで暗号化を行うメソッド、DESを利用します。
		/// </summary>
		/// <param name="cryptStr">暗号化したい文字列</param>
		/// <param name="key">暗号化に使用するキー</param>
		/// <returns>暗号化した文字列</returns>
		public static string StringEncryptForProselfUpdate(string cryptStr, byte[] key){
			// Applies the same 8-byte cut as the decrypt method, so both sides derive the same
			// key.
			if(key.Length > 8) {
				byte[] mydesKey = new byte[8];
			  for(int i=0;i<8;i++)
			  {
			    mydesKey[i] = key[i];
			  }
			  key = mydesKey;
			}
			DESCryptoServiceProvider  desProvider = new DESCryptoServiceProvider ();
			desProvider.Mode = CipherMode.ECB;
			desProvider.Padding = PaddingMode.PKCS7;

			desProvider.Key = ResizeBytesArray(key,desProvider.Key.Length);
			// The plain text is turned into Shift_JIS bytes, not UTF-8, before encryption.
			byte[] bytesTargetText;
			byte[] result;
			// 変換元の文字列をバイト配列に取り出す

			bytesTargetText=System.Text.Encoding.GetEncoding("Shift_JIS").GetBytes(cryptStr);

			desProvider.Key = ResizeBytesArray(key,desProvider.Key.Length);
			desProvider.IV = ResizeBytesArray(key,desProvider.IV.Length);

			// 暗号化されたデータを書き込むMemoryStreamを作成する
			MemoryStream cryptedBytesStream = new MemoryStream ();

			//暗号化された文字列をMemoryStreamに渡す
			ICryptoTransform icryptoTransform = desProvider.CreateEncryptor ();
			CryptoStream encryptStream = new CryptoStream
				(cryptedBytesStream,icryptoTransform,CryptoStreamMode.Write);

			//ここに書き込みを行ったバイトデータが、cryptedBytesStreamに書き込まれる
			encryptStream.Write(bytesTargetText,0,bytesTargetText.Length);
			// Pads the last 8-byte block before ToArray; 3 bytes of text give 8 bytes of
			// ciphertext and 12 Base64 characters.
			encryptStream.FlushFinalBlock();

			result = cryptedBytesStream.ToArray();
			encryptStream.Close();
			cryptedBytesStream.Close();
			
			return Convert.ToBase64String(result);
		}

		
		/// <summary>
		/// Copies the input into newSize bytes, zero-padding when it is shorter and XOR-folding it
		/// cyclically when it is longer; 10 bytes folded into 8 give b0^b8, b1^b9, and then b2
		/// through b7.
		/// </summary>
		static private byte[] ResizeBytesArray(byte[] bytes, int newSize)
		{
			byte[] newBytes = new byte[newSize];
			if(bytes.Length <= newSize){
				for(int i=0; i < bytes.Length; i++)
				{
					newBytes[i] = bytes[i];
				}
			}else{
				int counter = 0;
				for(int i=0; i < bytes.Length; i++)
				{
					newBytes[counter++] ^= bytes[i];
					if(counter >= newBytes.Length){
						counter = 0;
					}
				}
			}
			return newBytes;
		}
	}
}
