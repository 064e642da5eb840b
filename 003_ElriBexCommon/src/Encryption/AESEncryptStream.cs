using System.IO;
using System.Security.Cryptography;

namespace ElriBex.Common.Encryption
{
	/// <summary>
	/// AES暗号化ストリーム
	/// </summary>
	public class AESEncryptStream : AESAbstractStream
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="stream">ストリーム</param>
		/// <param name="streamSize">ストリームのサイズ</param>
		/// <param name="key">キー</param>
		public AESEncryptStream(Stream stream, long streamSize, string key) : base(stream, streamSize, key)
		{
			// Built from the key and IV set in the base constructor. Read passes every block
			// through it.
			transform = rijndaelCipher.CreateEncryptor();
		}
	}
}
