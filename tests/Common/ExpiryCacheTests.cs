/*
 * Checks that a value is returned before its absolute expiry time and gone after it. The 1200 ms
 * sleep runs 200 ms past the one-second expiry.
 */
using System;
using System.Threading;
using ElriBex.Common.Caching;
using Xunit;

namespace ElriBex.Tests.Common
{
    public class ExpiryCacheTests
    {
        [Fact]
        public void ValueIsGoneAfterItsExpiry()
        {
            ExpiryCache cache = new ExpiryCache();
            cache.Insert("a", "value", DateTime.Now.AddSeconds(1));
            Assert.Equal("value", cache.Get("a"));
            Thread.Sleep(1200);
            Assert.Null(cache.Get("a"));
        }
    }
}
