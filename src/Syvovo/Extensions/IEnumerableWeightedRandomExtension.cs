/*
 * Picks one element at random, with odds in proportion to its weight and negative weights counted
 * as zero. It draws r in [0, total) and returns the first item whose running sum reaches r. An
 * empty collection gives default(T).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvovo.Extensions
{
    public static class IEnumerableWeightedRandomExtension
    {
        public static Random Random = new Random();

        public static T RandomElementByWeight<T>(this IEnumerable<T> collection, Func<T, float> weightSelector)
        {
            float totalWeight = collection.Sum(item => Math.Max(0, weightSelector(item)));
            float r = (float)Random.NextDouble() * totalWeight;
            float weightSum = 0;
            foreach (T item in collection)
            {
                weightSum += Math.Max(0, weightSelector(item));
                // With weights 1 and 3 and r = 2.5, the sums are 1 and then 4, so the second item
                // is returned.
                if (weightSum >= r) return item;
            }
            return default(T);
        }
    }
}
