/*
 * Encrypts and decrypts whole files with DES, using the same UTF-8 key bytes as both key and IV
 * after ResizeBytesArray fits them to eight bytes. EncryptFile reads the entire file into memory
 * and writes fileName + ".enc". DecryptFile reads through a CryptoStream in 256-byte chunks and
 * writes them to a new file. Every path is passed to TrimGuardUtils.GuardPath before it is opened.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using ElriBex.Common.Util;

namespace ElriBex.Common.Encryption
{
	/// <summary>
	/// ファイル暗号化クラスです。
	/// </summary>
	public sealed class FileEncryption
	{
		private FileEncryption()
		{
		}

		/// <summary>
		/// ファイルの暗号化を行います。「ファイル名.enc」で暗号化したファイルを元のファイルと同じディレクトリに保存します。
		/// </summary>
		/// <param name="fileName">暗号化するファイル名を"ファイル名"で指定</param>
		/// <param name="key">暗号化キーを指定</param>
		public static void EncryptFile(string fileName,string key)
		{
			FileStream fin  = new FileStream( TrimGuardUtils.GuardPath(fileName), FileMode.Open,  FileAccess.Read);
			byte[]     bin  = new byte[fin.Length];
			fin.Read(bin, 0, bin.Length);
			fin.Close();

			DESCryptoServiceProvider des = new DESCryptoServiceProvider();

			byte[] bKey = UTF8Encoding.UTF8.GetBytes(key);
			// A new DESCryptoServiceProvider already holds a generated key; only its length, 8
			// bytes, is used here to size the key and the IV.
			des.Key     = ResizeBytesArray(bKey,des.Key.Length);
			des.IV      = ResizeBytesArray(bKey,des.IV.Length);
			
			FileStream     fout    = new FileStream( TrimGuardUtils.GuardPath(fileName + ".enc"), FileMode.Create,  FileAccess.Write);
			ICryptoTransform desEncryptor = des.CreateEncryptor();
			CryptoStream     encStream    = new CryptoStream(fout, desEncryptor, CryptoStreamMode.Write);
			encStream.Write(bin, 0, bin.Length);

			// Closing the CryptoStream writes the final padded block, so it has to happen before
			// the output file is closed.
			encStream.Close();
			fout.Close();
		}

		/// <summary>
		/// ファイルの復号化を行います。復号化に既に保存してある場合は、上書きされるので利用する際は、既に保存してあるかどうか確認してください。
		/// ファイル名が「~.enc」で終わっている場合は、暗号化時にそのファイル名を復元して、元あったディレクトリに復元ファイルを保存します。
		/// 「~.enc」で終わっていないファイル名の場合は、ディレクトリは移動せず、ファイル名に「.dec」を付加して同じディレクトリに保存ファイルを作成します。
		/// </summary>
		///
		/// <param name="fileName">復号化するファイル名を指定</param>
		/// <param name="key"> 暗号化時に指定したキー</param>
		public static void DecryptFile(string fileName, string key)
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();

			byte[] bKey = UTF8Encoding.UTF8.GetBytes(key);
			des.Key     = ResizeBytesArray(bKey,des.Key.Length);
			des.IV      = ResizeBytesArray(bKey,des.IV.Length);

			FileStream     fin           = new FileStream( TrimGuardUtils.GuardPath(fileName), FileMode.Open,  FileAccess.Read);
			ICryptoTransform desDecryptor  = des.CreateDecryptor();
			CryptoStream     decStream     = new CryptoStream(fin, desDecryptor, CryptoStreamMode.Read);
			
			String newFileName;
			// The check ignores case, so "report.ENC" also loses its last four characters and
			// becomes "report"; any other name gets ".dec" appended.
			if(fileName.ToLower().EndsWith(".enc",StringComparison.Ordinal)){
				newFileName = fileName.Substring(0,fileName.Length - 4);
			}else{
				newFileName = fileName + ".dec";
			}
			
			FileStream     fout          = new FileStream( TrimGuardUtils.GuardPath(newFileName), FileMode.Create,  FileAccess.Write);

			byte[] tmpBuffer = new byte[256];
			int bytesRead;
			try
			{
				// An exception from decryption still reaches finally, which closes both files and
				// leaves whatever was already written in the output file.
				while( (bytesRead = decStream.Read(tmpBuffer, 0, tmpBuffer.Length)) > 0)
				{
					fout.Write(tmpBuffer, 0, bytesRead);
				}

				decStream.Close();
			}
			finally
			{
				fin.Close();
				fout.Close();
			}
		}

		/// <summary>
		/// 変換データサイズが異なる際の修復処理
		/// </summary>
		static private byte[] ResizeBytesArray(byte[] bytes, int newSize)
		{
			// Shorter input is zero-padded and longer input is XOR-folded cyclically; 10 bytes
			// folded into 8 give b0^b8, b1^b9, and then b2 through b7.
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
