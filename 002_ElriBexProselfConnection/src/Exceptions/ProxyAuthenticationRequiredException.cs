/*
 * WebDAV exception with a single constructor, which always uses this type's resource message 1.
 */
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    public class ProxyAuthenticationRequiredException : WebDAVException
    {
        public ProxyAuthenticationRequiredException()
            : base(ResourceMessage.GetMessage(typeof(ProxyAuthenticationRequiredException), 1))
        {

        }
    }
}
