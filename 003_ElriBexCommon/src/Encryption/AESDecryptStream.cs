using System.IO;
using System.Security.Cryptography;

namespace ElriBex.Common.Encryption
{
	/// <summary>
	/// AES復号化ストリーム
	/// </summary>
	public class AESDecryptStream : AESAbstractStream
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="stream">ストリーム</param>
		/// <param name="streamSize">ストリームのサイズ</param>
		/// <param name="key">キー</param>
		public AESDecryptStream(Stream stream, long streamSize, string key) : base(stream, streamSize, key)
		{
			// Built from the key and IV set in the base constructor. Read passes every block
			// through it.
			transform = rijndaelCipher.CreateDecryptor();
		}
	}
}
