/*
 * Parses the text once, in the constructor, into a map that the getters read. Lines are split on
 * '\n' and trimmed, so a trailing '\r' is dropped.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// A properties text: one key=value (or key: value) per line; lines starting with # or ! are
    /// comments.
    /// </summary>
    public class Properties
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public Properties(string text)
        {
            foreach (var raw in (text ?? string.Empty).Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#' || line[0] == '!')
                {
                    continue;
                }
                // Splits at whichever of '=' or ':' comes first, so "a:b=c" gives key "a" and
                // value "b=c". A line with no separator, or one that starts with a separator, is
                // skipped.
                int split = line.IndexOfAny(new[] { '=', ':' });
                if (split > 0)
                {
                    // A repeated key keeps its last value.
                    values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
        }

        public string GetString(string key, string def)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : def;
        }

        public bool GetBool(string key, bool def)
        {
            bool value;
            // An absent key gives null here, so TryParse fails and def is returned, as it is for
            // text other than true or false in any letter case.
            return bool.TryParse(GetString(key, null), out value) ? value : def;
        }
    }
}
