// Stand-in for the I2 Localization plug-in: English texts read from CSV files with a "Term,English" header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static readonly object gate = new object();
        private static Dictionary<string, string> terms;

        /// <summary>The English text of the term, or null when the term is unknown.</summary>
        public static string GetTermTranslation(string Term)
        {
            lock (gate)
            {
                EnsureLoaded();
                return Term != null && terms.TryGetValue(Term, out string text) ? text : null;
            }
        }

        /// <summary>Host API: loads another CSV of the same format; its terms override earlier ones.</summary>
        public static void AddSource(string csvPath)
        {
            lock (gate)
            {
                EnsureLoaded();
                Load(csvPath);
            }
        }

        public static UnityEngine.Object FindAsset(string value) => UnityEngine.Resources.Load(value);

        // The game's own terms, copied next to the game assembly, come first.
        private static void EnsureLoaded()
        {
            if (terms != null)
            {
                return;
            }
            terms = new Dictionary<string, string>(StringComparer.Ordinal);
            string path = Path.Combine(AppContext.BaseDirectory, "Terms.csv");
            if (File.Exists(path))
            {
                Load(path);
            }
        }

        private static void Load(string csvPath)
        {
            List<List<string>> rows = ReadCsv(File.ReadAllText(csvPath));
            if (rows.Count == 0)
            {
                return;
            }
            int english = rows[0].IndexOf("English");
            if (english < 1)
            {
                english = 1;
            }
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count > english && row[0].Length > 0)
                {
                    terms[row[0]] = row[english];
                }
            }
        }

        // RFC 4180: fields split by commas, records by CRLF or LF; quoted fields may hold commas,
        // line breaks and "" for a quote. Line breaks inside fields come back as "\n".
        private static List<List<string>> ReadCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, pending = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                bool crlf = c == '\r' && i + 1 < text.Length && text[i + 1] == '\n';
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else if (!crlf)
                    {
                        field.Append(c);
                    }
                    continue;
                }
                if (c == '"')
                {
                    quoted = pending = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    pending = true;
                }
                else if (c == '\n' || c == '\r')
                {
                    if (crlf)
                    {
                        i++;
                    }
                    row.Add(field.ToString());
                    rows.Add(row);
                    row = new List<string>();
                    field.Clear();
                    pending = false;
                }
                else
                {
                    field.Append(c);
                    pending = true;
                }
            }
            if (pending)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }

    public class Localize : UnityEngine.MonoBehaviour
    {
        public static string MainTranslation;
    }
}
