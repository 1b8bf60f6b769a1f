/*
 * Joins URL segments into one string, putting exactly one slash between neighbouring segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class UrlUtils
    {
        public static string UrlCombine(params string[] paths)
        {
            return UrlCombine(paths as IEnumerable<string>);
        }

        public static string UrlCombine(IEnumerable<string> paths)
        {
            if(paths == null || paths.Count() == 0)
            {
                return String.Empty;
            }

            if(paths.Count() == 1)
            {
                return paths.ElementAt(0);
            }

            var first = paths.ElementAt(0)?.TrimEnd('/', '\\');
            var rest = UrlCombine(paths.Skip(1))?.TrimStart('/', '\\');

            return first + "/" + rest;
        }
    }
}
