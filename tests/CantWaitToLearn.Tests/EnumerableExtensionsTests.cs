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
            Assert.Equal(new[] { "apple", "banana", "cherry" }, words.DistinctBy(w => w[0]).ToArray());
            Assert.Null(((IEnumerable<string>)null).DistinctBy(w => w.Length));
        }
    }
}
