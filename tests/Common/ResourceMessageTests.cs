/*
 * Checks message lookup by type and number once both libraries have registered their resources.
 * Messages are formatted with their placeholders filled, and a type's namespace is matched against
 * the most specific registered resource set.
 */
using ElriBex.Common.Resource;
using ElriBex.Proself.Connection;
using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.ProselfDisk.Common;
using ElriBex.Proself.ProselfDisk.Common.Forms;
using Xunit;

namespace ElriBex.Tests.Common
{
    public class ResourceMessageTests
    {
        public ResourceMessageTests()
        {
            // Both registrations come before any lookup, so that each test finds the messages of
            // both libraries.
            ElriBex.Proself.Constants.LoadResource();
            ElriBex.Proself.ProselfDisk.Common.Constants.LoadResource();
        }

        [Fact]
        public void EachLibraryGivesItsMessagesWithTheirPlaceholders()
        {
            string connection = string.Format(ResourceMessage.GetMessage(typeof(WebDAVMethodException), 1), "http://h/dav/a.txt", "PUT", "失敗");
            Assert.Contains("http://h/dav/a.txt", connection);
            Assert.Contains("PUT", connection);
            Assert.Contains("失敗", connection);

            string disk = string.Format(ResourceMessage.GetMessage(typeof(DAVSetting), 1), "証明書なし");
            Assert.Contains("証明書なし", disk);
        }

        [Fact]
        public void TheLongestRegisteredNamespaceWins()
        {
            // DAVSetting's and DAVAuth's namespaces also start with the connection library's
            // "ElriBex.Proself", which holds no DAVSetting or DAVAuth messages.
            Assert.False(string.IsNullOrEmpty(ResourceMessage.GetMessage(typeof(DAVSetting), 27)));
            Assert.False(string.IsNullOrEmpty(ResourceMessage.GetMessage(typeof(DAVAuth), 6)));
            Assert.False(string.IsNullOrEmpty(ResourceMessage.GetMessage(typeof(WebDAVConnection), 151)));
            // A type outside every registered namespace, such as System.String, yields null rather
            // than an exception.
            Assert.Null(ResourceMessage.GetMessage(typeof(string), 1));
        }
    }
}
