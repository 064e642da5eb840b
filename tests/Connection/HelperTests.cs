/*
 * Checks the connection's static string helpers and its placeholder replacement in paths. Each
 * test compares fixed inputs with exact expected outputs, and only the replacement test needs a
 * connection object.
 */
using System;
using ElriBex.Proself.Connection;
using Xunit;

namespace ElriBex.Tests.Connection
{
    /// <summary>Job 17: the static and path helpers of WebDAVConnection.</summary>
    public class HelperTests
    {
        [Fact]
        public void UrlAndHtmlEncodingRoundTrip()
        {
            // The path mixes a space, '#', '+', ';', '&' and non-ASCII characters. Slashes stay as
            // they are, each of the others becomes a percent escape, and each Japanese character
            // becomes the escapes of its three UTF-8 bytes.
            string path = "/dav/alice/a b#1+2;3&4/日本.txt";
            string encoded = WebDAVConnection.URLEncode(path);
            Assert.Equal("/dav/alice/a%20b%231%2B2%3B3%264/%E6%97%A5%E6%9C%AC.txt", encoded);
            // Decoding gives back the exact original, so this path survives the round trip
            // unchanged.
            Assert.Equal(path, WebDAVConnection.URLDecode(encoded));
            // a form-encoded "+" is a space
            Assert.Equal("a b", WebDAVConnection.URLDecode("a+b"));
            // The ampersand, both angle brackets and the double quotes each become an entity, and
            // the spaces are left alone.
            Assert.Equal("a &amp; &lt;b&gt; &quot;c&quot;", WebDAVConnection.HTMLEncode("a & <b> \"c\""));
        }

        [Fact]
        public void ReplaceUserPathFillsPlaceholdersAndCutsWithoutUser()
        {
            WebDAVConnection con = new WebDAVConnection("HelperTests");
            con.SetReplaceInfo("corp", "alice");
            // Both placeholders take the values set just above. Runs of slashes in the path
            // collapse to one, while the '//' after the scheme and the trailing slash are kept.
            Assert.Equal("http://host:8080/dav/corp/alice/x/", con.ReplaceUserPath("http://host:8080//dav/${primary}//${user}///x/"));
            con.SetReplaceInfo("", "");
            // With empty values the result is cut just before the ${user} placeholder, so the '/x'
            // after it is dropped as well and the result ends at 'dav/'.
            Assert.Equal("https://host/dav/", con.ReplaceUserPath("https://host/dav//${user}/x"));
        }

        [Fact]
        public void LastModifiedIsReadInBothServerFormsAndEmptyWhenUnreadable()
        {
            // The expected value is built in UTC and converted to local time, so the test holds in
            // any time zone.
            DateTime local = new DateTime(2024, 2, 29, 23, 5, 9, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal(local, WebDAVConnection.ConvertLastModifiedAsDate("Thu, 29 Feb 2024 23:05:09 GMT"));
            Assert.Equal(local, WebDAVConnection.ConvertLastModifiedAsDate("2024-02-29T23:05:09Z"));
            Assert.Equal(local.ToString("g"), WebDAVConnection.ConvertLastModified("Thu, 29 Feb 2024 23:05:09 GMT"));
            Assert.Equal(local.ToString("F"), WebDAVConnection.ConvertLastModifiedAsLongFormat("2024-02-29T23:05:09Z"));
            // A form neither parser reads gives DateTime.MinValue instead of an exception, and the
            // string variants give an empty string for it.
            Assert.Equal(DateTime.MinValue, WebDAVConnection.ConvertLastModifiedAsDate("29.02.2024"));
            Assert.Equal("", WebDAVConnection.ConvertLastModified("29.02.2024"));
            Assert.Equal("", WebDAVConnection.ConvertLastModifiedAsLongFormat(""));
        }

        [Fact]
        public void HexStringBecomesBytesAndOddLengthGivesNull()
        {
            // Ten hex digits give five bytes, one per pair, and upper- and lower-case digits are
            // read alike.
            Assert.Equal(new byte[] { 0x00, 0xff, 0x7f, 0xa0, 0x19 }, WebDAVConnection.HexStringtoByte("00ff7FA019"));
            // Three digits cannot pair up, so the result is null rather than an exception.
            Assert.Null(WebDAVConnection.HexStringtoByte("abc"));
        }
    }
}
