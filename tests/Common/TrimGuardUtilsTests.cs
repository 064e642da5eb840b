/*
 * Checks that a dot is appended only when a path ends in an ideographic space (U+3000). A trailing
 * ASCII space, or a U+3000 elsewhere in the path, leaves the path unchanged.
 */
using ElriBex.Common.Util;
using Xunit;

namespace ElriBex.Tests.Common
{
    public class TrimGuardUtilsTests
    {
        [Fact]
        public void OnlyAPathEndingInAnIdeographicSpaceGetsADot()
        {
            Assert.Equal("/tmp/メモ\u3000.", TrimGuardUtils.GuardPath("/tmp/メモ\u3000"));
            Assert.Equal("/tmp/メモ ", TrimGuardUtils.GuardPath("/tmp/メモ "));
            Assert.Equal("/tmp/\u3000メモ", TrimGuardUtils.GuardPath("/tmp/\u3000メモ"));
        }
    }
}
