// Stand-in for FuzzyString: fuzzy string comparison scores computed for real (0 = same, larger = further apart).
using System;
using System.Collections.Generic;
using System.Text;

namespace FuzzyString
{
    /// <summary>
    /// The FuzzyString library's enum has many more options, one for each metric plus
    /// CaseSensitive; this stub offers only these two.
    /// </summary>
    public enum FuzzyStringComparisonOptions
    {
        UseOverlapCoefficient,
        RemoveWhitespace
    }

    public static class ComparisonMetrics
    {
        /// <summary>
        /// A 0..1 distance (0 = equal): 1 - overlap coefficient, the one metric there is (also
        /// when UseOverlapCoefficient is not passed). Case is ignored; RemoveWhitespace drops all
        /// white space first.
        /// </summary>
        public static double GetFuzzyEqualityScore(string source, string target, params FuzzyStringComparisonOptions[] options)
        {
            var chosen = new HashSet<FuzzyStringComparisonOptions>(options ?? Array.Empty<FuzzyStringComparisonOptions>());
            return 1.0 - OverlapCoefficient(Normalize(source, chosen), Normalize(target, chosen));
        }

        /// <summary>|A ∩ B| / min(|A|, |B|) over the strings' character bigrams (single characters for one-letter strings).</summary>
        private static double OverlapCoefficient(string source, string target)
        {
            if (source.Length == 0 && target.Length == 0)
            {
                return 1.0;
            }
            if (source.Length == 0 || target.Length == 0)
            {
                return 0.0;
            }
            HashSet<string> a = Grams(source);
            HashSet<string> b = Grams(target);
            if (source.Length == 1 || target.Length == 1)
            {
                a = Characters(source);
                b = Characters(target);
            }
            int shared = 0;
            foreach (string gram in a)
            {
                if (b.Contains(gram))
                {
                    shared++;
                }
            }
            return (double)shared / Math.Min(a.Count, b.Count);
        }

        private static string Normalize(string text, HashSet<FuzzyStringComparisonOptions> options)
        {
            text = (text ?? string.Empty).ToLowerInvariant();
            if (!options.Contains(FuzzyStringComparisonOptions.RemoveWhitespace))
            {
                return text;
            }
            var builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        private static HashSet<string> Grams(string text)
        {
            var grams = new HashSet<string>();
            for (int i = 0; i + 1 < text.Length; i++)
            {
                grams.Add(text.Substring(i, 2));
            }
            return grams;
        }

        private static HashSet<string> Characters(string text)
        {
            var characters = new HashSet<string>();
            foreach (char c in text)
            {
                characters.Add(c.ToString());
            }
            return characters;
        }
    }
}
