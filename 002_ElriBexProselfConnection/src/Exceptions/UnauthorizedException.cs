/*
 * Every constructor uses this type's resource message 1 as Message. The reason text is set only by
 * the two-argument constructor and is null otherwise.
 */
using System;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    /// <summary>
    /// 認証失敗時にthrowされる例外クラス
    /// </summary>
    public class UnauthorizedException : WebDAVException
    {
        protected string reason;

        public string Reason
        {
            get
            {
                return reason;
            }
        }

        public UnauthorizedException()
            : base(ResourceMessage.GetMessage(typeof(UnauthorizedException), 1))
        {
        }

        public UnauthorizedException(Exception innerException)
            : base(ResourceMessage.GetMessage(typeof(UnauthorizedException), 1), innerException)
        {
        }

        /// <summary>
        /// Extra detail is kept in reason, apart from Message, which stays the fixed resource text.
        /// </summary>
        public UnauthorizedException(string reason, Exception innerException)
            : base(ResourceMessage.GetMessage(typeof(UnauthorizedException), 1), innerException)
        {
            this.reason = reason;
        }
    }
}
