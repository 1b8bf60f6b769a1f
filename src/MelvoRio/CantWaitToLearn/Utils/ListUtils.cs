/*
 * Shuffles a list in place with the Fisher–Yates method, drawing from one shared System.Random.
 */
using System.Collections;
using System.Collections.Generic;
using Random = System.Random;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class ListUtils
    {
        private static Random rng = new Random();

        public static void Shuffle<T>(this IList<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                // k ranges over 0..n, so each slot n, from last down to 1, swaps with a random
                // slot at or before it; lists of 0 or 1 items stay unchanged.
                int k = rng.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
