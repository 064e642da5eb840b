/*
 * Checks how the command-line parser groups arguments. Each option, marked by "-" or "/", collects
 * the arguments after it up to the next option, and the leading bare arguments go under the
 * empty-string key.
 */
using ElriBex.Common.CommandLine;
using Xunit;

namespace ElriBex.Tests.Common
{
    public class CommandLineParserTests
    {
        [Fact]
        public void OptionsTakeTheFollowingArgumentsAndBarePathsComeUnderTheEmptyOption()
        {
            CommandLineParser parser = new CommandLineParser(new string[] { "-", "a.txt", "-u", "alice", "bob", "/p", "x" });

            // A lone "-" is a path (a file may be named so), not an option.
            Assert.Equal(new string[] { "-", "a.txt" }, parser.GetParameter(""));
            Assert.True(parser.HasOption("u"));
            Assert.True(parser.HasOption("p"));
            Assert.False(parser.HasOption("-"));
            // GetFullParameter joins an option's arguments with single spaces, while
            // GetSingleParameter gives only the first of them.
            Assert.Equal("alice bob", parser.GetFullParameter("u"));
            Assert.Equal("alice", parser.GetSingleParameter("u"));
            Assert.Equal("x", parser.GetSingleParameter("p"));
            Assert.Null(parser.GetParameter("q"));
            Assert.Equal("", parser.GetFullParameter("q"));
        }
    }
}
