// Stand-in for Polyglot (Polyglot.LocalizationImporter): imports a localization sheet (CSV or TSV) into the keys and languages.
using System;
using System.Collections.Generic;
using System.Text;

namespace Polyglot
{
    /// <summary>
    /// Sheet layout: one row per key; column 0 is the key, column 1 a comment, then one column per
    /// Language in enum order (English first). A header row whose cells name languages (e.g.
    /// "Key,Comment,English,French") overrides that order; other rows with an empty key are skipped.
    /// Later imports add to and overwrite earlier ones.
    /// </summary>
    public static class LocalizationImporter
    {
        public static void ImportTextFile(string text, GoogleDriveDownloadFormat format)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            char separator = format == GoogleDriveDownloadFormat.TSV ? '\t' : ',';
            List<List<string>> rows = ParseRows(text, separator);
            Localization localization = Localization.Instance;

            Dictionary<int, Language> columns = null;
            foreach (List<string> row in rows)
            {
                if (row.Count == 0 || string.IsNullOrWhiteSpace(row[0]))
                {
                    continue;
                }
                if (columns == null)
                {
                    columns = TryReadHeader(row);
                    if (columns != null)
                    {
                        continue;
                    }
                    columns = DefaultColumns();
                }

                string key = row[0].Trim();
                foreach (KeyValuePair<int, Language> column in columns)
                {
                    if (column.Key >= row.Count)
                    {
                        continue;
                    }
                    string cell = row[column.Key];
                    localization.SetText(key, column.Value, cell);
                    if (!string.IsNullOrEmpty(cell))
                    {
                        // Supported languages grow from whichever columns hold text, whereas in
                        // Polyglot they are a list set on the Localization asset rather than taken
                        // from the sheet.
                        localization.MarkSupported(column.Value);
                    }
                }
            }
            localization.InvokeOnLocalize();
        }

        /// <summary>The same text for a key in every language, for texts that need no translation.</summary>
        public static void AddToAllLanguages(string key, string text)
        {
            Localization localization = Localization.Instance;
            foreach (Language language in Enum.GetValues(typeof(Language)))
            {
                localization.SetText(key, language, text);
            }
        }

        private static Dictionary<int, Language> DefaultColumns()
        {
            var columns = new Dictionary<int, Language>();
            foreach (Language language in Enum.GetValues(typeof(Language)))
            {
                columns[(int)language + 2] = language;
            }
            return columns;
        }

        private static Dictionary<int, Language> TryReadHeader(List<string> row)
        {
            var columns = new Dictionary<int, Language>();
            for (int i = 1; i < row.Count; i++)
            {
                string name = row[i].Trim().Replace(' ', '_');
                if (Enum.TryParse(name, true, out Language language) && !int.TryParse(name, out _))
                {
                    columns[i] = language;
                }
            }
            return columns.Count > 0 ? columns : null;
        }

        private static List<List<string>> ParseRows(string text, char separator)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            cell.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        cell.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == separator)
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    row.Add(cell.ToString());
                    cell.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                {
                    cell.Append(c);
                }
            }
            if (cell.Length > 0 || row.Count > 0)
            {
                row.Add(cell.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
