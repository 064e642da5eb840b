/*
 * Recoverable-error subtype. All three constructors forward unchanged, so it has no default
 * message, and RecoverableErrorException handlers catch it.
 */
using System;

namespace ElriBex.Proself.Connection.Exceptions
{
	/// <summary>
	/// キープアライブの失敗、もしくは現在サービスを利用できません、の際に使用される例外クラス
	/// </summary>
	public class KeepAliveFailureException : RecoverableErrorException
	{
		public KeepAliveFailureException()
			: base()
		{
		}

		public KeepAliveFailureException(string message)
			:base(message)
		{
		}

		public KeepAliveFailureException(string message, Exception innerException) 
			: base(message, innerException)
		{
		}
	}
}
