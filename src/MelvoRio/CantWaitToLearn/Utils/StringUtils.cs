/*
 * A string extension for case-insensitive equality.
 */
using System;

namespace MelvoRio.CantWaitToLearn.Utils
{
    /// <summary>
    /// Helper functions for strings
    /// </summary>
    public static class StringUtils
    {
        public static bool IsEqualsIgnoreCase(this string a, string b)
        {
            // Uses the invariant culture, so results do not depend on the device locale; two nulls
            // compare equal.
            return String.Equals(a, b, StringComparison.InvariantCultureIgnoreCase); 
        }
    }
}
