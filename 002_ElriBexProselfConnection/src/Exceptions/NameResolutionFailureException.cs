/*
 * Carries a fixed text, this type's resource message 1, and derives from ConnectFailureException,
 * so handlers for that type catch it too.
 */
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    /// <summary>
    /// 名前解決に失敗した場合に発生する例外クラス
    /// </summary>
    public class NameResolutionFailureException : ConnectFailureException
    {
        public NameResolutionFailureException()
            : base(ResourceMessage.GetMessage(typeof(NameResolutionFailureException), 1))
        {

        }
    }
}
