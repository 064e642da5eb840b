/*
 * Wraps a stream and passes its bytes through an AES transform using CBC, PKCS7, a 256-bit key and
 * a 128-bit block; each subclass constructor sets transform to either an encryptor or a decryptor.
 * Read keeps three pieces of state between calls. outputBuffer holds transformed bytes the caller
 * had no room for. streamBuffer, with streamBufferOffset, holds a partial block not yet
 * transformed. streamPosition, once it reaches streamSize, makes Read call TransformFinalBlock.
 * streamSize must therefore equal the number of bytes the wrapped stream will deliver.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ElriBex.Common.Util;

namespace ElriBex.Common.Encryption
{
	/// <summary>
	/// アルゴリズムがAESのストリームを実装する抽象クラス
	/// </summary>
	public abstract class AESAbstractStream
	{
		/// <summary>
		/// バッファサイズ
		/// </summary>
		protected const int	BUFFER_SIZE 		= 8192;
		/// <summary>
		/// ブロックバイトサイズ
		/// </summary>
		protected const int BLOCK_BYTE_SIZE 	= 16;
		
		/// <summary>
		/// キー文字列<see cref="String"/>
		/// </summary>
		protected string key;
		/// <summary>
		/// 対象ストリーム
		/// </summary>
		protected Stream stream;
		/// <summary>
		/// 暗号化・復号化アルゴリズムを管理する
		/// </summary>
		protected RijndaelManaged rijndaelCipher;
		/// <summary>
		/// 暗号化・復号化
		/// </summary>
		protected ICryptoTransform transform;
		/// <summary>
		/// 対象ストリームのサイズ
		/// </summary>
		protected long streamSize;
		/// <summary>
		/// ストリームの位置
		/// </summary>
		protected long streamPosition;
		/// <summary>
		/// 出力バッファ
		/// </summary>
		protected byte[] outputBuffer;
		/// <summary>
		/// ストリームのバッファオフセット
		/// </summary>
		protected int streamBufferOffset = 0;

		/// <summary>
		/// ストリームのサイズ
		/// </summary>
		public long StreamSize {
			get {
				return streamSize;
			}
			set {
				streamSize = value;
			}
		}

		/// <summary>
		/// ストリームの位置
		/// </summary>
		public long StreamPosition {
			get {
				return streamPosition;
			}
			set {
				streamPosition = value;
			}
		}

		/// <summary>
		/// ストリームのバッファ
		/// </summary>
		protected byte[] streamBuffer = new byte[BUFFER_SIZE];

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="stream">ストリーム</param>
		/// <param name="streamSize">ストリームのサイズ</param>
		/// <param name="key">キー</param>
		public AESAbstractStream(Stream stream, long streamSize, string key){
			this.key = key;
			this.stream = stream;
			this.StreamSize = streamSize;
			
			rijndaelCipher = new RijndaelManaged();
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.PKCS7;
			rijndaelCipher.KeySize = 256;
			rijndaelCipher.BlockSize = 128;
			
			// The key is the UTF-8 key copied into 32 zero-filled bytes and cut off after 32, and
			// the IV is the first 16 of those bytes. Example: key "abc" gives 61 62 63 followed by
			// 29 zero bytes as the key, and 61 62 63 plus 13 zero bytes as the IV.
			byte[] keyBytes = Encoding.UTF8.GetBytes(key);
			byte[] keyEncoded = new byte[32];
			byte[] blockEncoded = new byte[AESAbstractStream.BLOCK_BYTE_SIZE];
			int length = keyBytes.Length;
			if(length > keyEncoded.Length){
				length = keyEncoded.Length;
			}
			System.Array.Copy(keyBytes,keyEncoded,length);
			Array.Copy(keyEncoded,blockEncoded,AESAbstractStream.BLOCK_BYTE_SIZE);
	
			rijndaelCipher.Key = keyEncoded;
			rijndaelCipher.IV = blockEncoded;
		}
		
		/// <summary>
		/// ストリームの読み込み
		/// </summary>
		/// <param name="buffer">バッファ</param>
		/// <param name="offset">開始オフセット</param>
		/// <param name="count">読み込みサイズ</param>
		/// <returns>読み込まれたサイズ</returns>
		public int Read(byte[] buffer, int offset, int count){
			
			int read = 0;
			int streamCount = 0;
			
			try{
				if(outputBuffer != null){
					// Leftover output is served before any new stream read: if 100 bytes wait and
					// count is 40, 40 are returned and the other 60 move to a new outputBuffer.
					if(outputBuffer.Length <= count){
						System.Array.Copy(outputBuffer, 0, buffer, offset, outputBuffer.Length);
						read = outputBuffer.Length;
						outputBuffer = null;
					}else{	
						System.Array.Copy(outputBuffer, 0, buffer, offset, count);
						read = count;
						byte[] reduceBuffer = new byte[outputBuffer.Length - count];
						System.Array.Copy(outputBuffer, count, reduceBuffer, 0, outputBuffer.Length - count);
						outputBuffer = reduceBuffer;
					}
				}else{
					byte[] inputBuffer = new byte[AESAbstractStream.BUFFER_SIZE];
					byte[] resultBuffer = null;

					if(streamBufferOffset > 0){
						System.Array.Copy(streamBuffer, 0, inputBuffer, 0, streamBufferOffset);
					}

					read = streamBufferOffset;
					// 復号は最後の 1 ブロックを保留するので、2 ブロック以上読んでから変換する（1 ブロックでは 0 バイトを返し、呼び出し側が終端と見なす）。
					do{
						streamCount = stream.Read(inputBuffer,read,inputBuffer.Length - read);
						streamPosition += streamCount;
						read += streamCount;
						
					}while(read < AESAbstractStream.BLOCK_BYTE_SIZE * 2 && streamCount > 0);
					streamBufferOffset = 0;

					if(read > 0){
						int resultSize = 0;
						// streamPosition counts the bytes taken from the wrapped stream. Once it
						// reaches streamSize, every byte still held is finalized in one call,
						// which adds or strips the padding.
						if(streamSize <= streamPosition){
							//最後まで読み込んだ場合
							resultBuffer = transform.TransformFinalBlock(inputBuffer, 0, read);
							resultSize = resultBuffer.Length;
						}else{
							//それ以外
							resultBuffer = new byte[streamBuffer.Length];
							// Only whole blocks go through TransformBlock. For read = 100, 96
							// bytes are transformed and the last 4 are carried in streamBuffer,
							// which the next call copies to the front of its input.
							resultSize = transform.TransformBlock(inputBuffer, 0, read / AESAbstractStream.BLOCK_BYTE_SIZE * AESAbstractStream.BLOCK_BYTE_SIZE, resultBuffer, 0);
							if(read % AESAbstractStream.BLOCK_BYTE_SIZE > 0){
								System.Array.Copy(inputBuffer, read / AESAbstractStream.BLOCK_BYTE_SIZE * AESAbstractStream.BLOCK_BYTE_SIZE,streamBuffer,0, read % AESAbstractStream.BLOCK_BYTE_SIZE);
								streamBufferOffset = read % AESAbstractStream.BLOCK_BYTE_SIZE;
							}
						}
	
						// Output larger than count is split, and the rest is kept in outputBuffer
						// for the next Read.
						if(resultSize <= count){
							System.Array.Copy(resultBuffer, 0, buffer, offset, resultSize);
							read = resultSize;
						}else{	//残りを保存する
							System.Array.Copy(resultBuffer, 0, buffer, offset, count);
							outputBuffer = new byte[resultSize - count];
							System.Array.Copy(resultBuffer, count, outputBuffer, 0, resultSize - count);
							read = count;
						}
					}
				}
			}catch (Exception e){
				throw e;
			}
			return read;
		}
		
		/// <summary>
		/// ストリームを閉じる
		/// </summary>
		public void Close(){
			stream.Close();
		}
	}
}
