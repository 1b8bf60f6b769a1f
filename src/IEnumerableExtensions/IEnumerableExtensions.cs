/*
 * Small LINQ helpers for key-based de-duplication, indexing, random picks, appending a single
 * element, and a TakeWhile that can keep the element where it stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEnumerableExtensions
{
    public static class IEnumerableDistinctBy
    {
        /// <summary>
        /// Keeps the first item for each key, in order of first appearance; a null source gives
        /// null.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TSelector>(this IEnumerable<T> self, Func<T, TSelector> projection)
            => self?.Select(item => (item, key: projection(item)))
                   .GroupBy(pair => pair.key)
                   .Select(group => group.First().item);

    }
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// A null source yields an empty sequence rather than null.
        /// </summary>
        public static IEnumerable<(T value, int index)> WithIndex<T>(this IEnumerable<T> self)
            => self?.Select((item, index) => (item, index)) ?? new List<(T item, int index)>();
        public static IEnumerable<T> RandomTake<T>(this IEnumerable<T> enumerable, int count)
        {
            // Orders by a fresh Guid per element to shuffle the sequence; a count above the length
            // returns every element.
            return enumerable.OrderBy(_ => Guid.NewGuid()).Take(count);
        }
        public static T RandomOrDefault<T>(this IEnumerable<T> enumerable)
        {
            return enumerable.RandomTake(1).FirstOrDefault();
        }

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> enumerable, T element)
        {
            return enumerable.Concat(new[] { element });
        }

        public static IEnumerable<T> TakeWhile<T>(this IEnumerable<T> source, Func<T, bool> predicate, bool inclusive)
        {
            foreach (T element in source)
            {
                if (predicate(element))
                    yield return element;
                else
                {
                    // With inclusive set, the first failing element is also yielded: for 1,2,5,3
                    // with x < 3 the result is 1,2,5.
                    if (inclusive)
                        yield return element;
                    break;
                }
            }
        }
    }
}
