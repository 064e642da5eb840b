/*
 * WebDAV exception with only a parameterless constructor and the default message.
 */
namespace ElriBex.Proself.Connection.Exceptions
{
	/// <summary>
	/// webpublicのアップロード権限がない場合に返される例外クラス
	/// </summary>
	public class WebPublicException :WebDAVException
	{
		public WebPublicException()
		{
		}
	}
}
