// Stands in for Crosstales Bad Word Filter's BadWordManager: matches the word lists in Crosstales/BadWords/<source>.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Crosstales.BadWord
{
    public static class BadWordManager
    {
        static Dictionary<string, Regex> sources;

        // Each line of a source file is one word pattern (a regular expression, as in the real filter's lists); '#' starts a comment.
        static Dictionary<string, Regex> Sources
        {
            get
            {
                if (sources == null)
                {
                    sources = new Dictionary<string, Regex>(StringComparer.OrdinalIgnoreCase);
                    string dir = Path.Combine(AppContext.BaseDirectory, "Crosstales", "BadWords");
                    if (Directory.Exists(dir))
                    {
                        foreach (string file in Directory.GetFiles(dir, "*.txt"))
                        {
                            var words = File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"));
                            sources[Path.GetFileNameWithoutExtension(file)] =
                                new Regex(@"\b(" + string.Join("|", words) + @")\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("BadWordManager: no word lists in " + dir);
                    }
                }
                return sources;
            }
        }

        // No source names: all sources.
        static IEnumerable<Regex> Filters(string[] sourceNames)
        {
            if (sourceNames == null || sourceNames.Length == 0)
            {
                return Sources.Values;
            }
            return sourceNames.Where(n => n != null && Sources.ContainsKey(n)).Select(n => Sources[n]);
        }

        public static bool Contains(string text, params string[] sourceNames)
        {
            return !string.IsNullOrEmpty(text) && Filters(sourceNames).Any(r => r.IsMatch(text));
        }

        public static List<string> GetAll(string text, params string[] sourceNames)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }
            foreach (Regex r in Filters(sourceNames))
            {
                foreach (Match m in r.Matches(text))
                {
                    if (!result.Contains(m.Value))
                    {
                        result.Add(m.Value);
                    }
                }
            }
            return result;
        }

        public static string ReplaceAll(string text, params string[] sourceNames)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            foreach (Regex r in Filters(sourceNames))
            {
                text = r.Replace(text, m => new string('*', m.Length));
            }
            return text;
        }
    }
}
