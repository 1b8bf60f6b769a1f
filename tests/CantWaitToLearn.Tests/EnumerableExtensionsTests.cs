/*
 * Checks that DistinctBy keeps each key's first item in source order and returns null for a null
 * source.
 */
using System.Collections.Generic;
using System.Linq;
using IEnumerableExtensions;
using Xunit;

namespace CantWaitToLearn.Tests
{
    public class EnumerableExtensionsTests
    {
        [Fact]
        public void DistinctByKeepsFirstOfEachKeyInOrder()
        {
            var words = new[] { "apple", "avocado", "banana", "blueberry", "cherry" };
            // Keyed by first letter, avocado and blueberry repeat a and b, so both are dropped.
            Assert.Equal(new[] { "apple", "banana", "cherry" }, IEnumerableDistinctBy.DistinctBy(words, w => w[0]).ToArray());
            Assert.Null(IEnumerableDistinctBy.DistinctBy((IEnumerable<string>)null, w => w.Length));
        }
    }
}
