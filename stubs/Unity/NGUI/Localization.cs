// Stand-in for NGUI's Localization: a CSV dictionary (first row KEY,<language>...) with a current language column.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    private static bool mLoaded;
    private static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
    private static string[] mLanguages = new string[0];
    /// <summary>
    /// Nothing is saved to or read from PlayerPrefs here, unlike NGUI, which remembers the chosen
    /// language under its "Language" key. On a fresh start the stub picks the first loaded column.
    /// </summary>
    private static string mLanguage;
    private static int mIndex = -1;

    /// <summary>The current language column; setting a language that is not loaded keeps the previous one.</summary>
    public static string language
    {
        get
        {
            EnsureLoaded();
            return mLanguage;
        }
        set
        {
            EnsureLoaded();
            int index = Array.IndexOf(mLanguages, value);
            if (index < 0)
            {
                Debug.LogWarning("[Localization] unknown language " + value + ", keeping " + mLanguage);
                return;
            }
            // Only the current column changes here. NGUI's setter also notifies listeners and
            // broadcasts OnLocalize so labels redraw, but this stub does not, so a UILocalize that
            // has already started keeps its old text until its key is set again.
            mLanguage = value;
            mIndex = index;
        }
    }

    public static string[] knownLanguages
    {
        get
        {
            EnsureLoaded();
            return (string[])mLanguages.Clone();
        }
    }

    /// <summary>The text of the key in the current language, or the key itself when there is none.</summary>
    public static string Get(string key)
    {
        EnsureLoaded();
        string[] values;
        if (key != null && mIndex >= 0 && mDictionary.TryGetValue(key, out values)
            && mIndex < values.Length && !string.IsNullOrEmpty(values[mIndex]))
        {
            return values[mIndex];
        }
        return key;
    }

    /// <summary>
    /// Reads a UTF-8 CSV whose first row is KEY,<language>... merge adds languages and adds or
    /// overwrites keys; without merge the file replaces everything loaded before.
    /// </summary>
    public static bool LoadCSV(byte[] bytes, bool merge)
    {
        if (merge)
        {
            EnsureLoaded();
        }
        mLoaded = true;
        if (bytes == null)
        {
            return false;
        }
        List<List<string>> rows = ParseCsv(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));
        if (rows.Count == 0 || rows[0].Count < 2)
        {
            Debug.LogWarning("[Localization] CSV without a KEY,<language> header");
            return false;
        }
        if (!merge)
        {
            mDictionary = new Dictionary<string, string[]>();
            mLanguages = new string[0];
        }
        List<string> header = rows[0];
        List<string> languages = new List<string>(mLanguages);
        int[] columns = new int[header.Count];
        for (int c = 1; c < header.Count; c++)
        {
            string name = header[c].Trim();
            columns[c] = name.Length == 0 ? -1 : languages.IndexOf(name);
            if (name.Length > 0 && columns[c] < 0)
            {
                languages.Add(name);
                columns[c] = languages.Count - 1;
            }
        }
        mLanguages = languages.ToArray();
        for (int r = 1; r < rows.Count; r++)
        {
            List<string> row = rows[r];
            string key = row[0].Trim();
            if (key.Length == 0)
            {
                continue;
            }
            string[] values;
            if (!mDictionary.TryGetValue(key, out values))
            {
                values = new string[mLanguages.Length];
            }
            else if (values.Length < mLanguages.Length)
            {
                Array.Resize(ref values, mLanguages.Length);
            }
            for (int c = 1; c < row.Count && c < header.Count; c++)
            {
                if (columns[c] >= 0)
                {
                    values[columns[c]] = row[c].Replace("\\n", "\n");
                }
            }
            mDictionary[key] = values;
        }
        mIndex = mLanguage == null ? -1 : Array.IndexOf(mLanguages, mLanguage);
        if (mIndex < 0 && mLanguages.Length > 0)
        {
            mIndex = 0;
            mLanguage = mLanguages[0];
        }
        return true;
    }

    private static void EnsureLoaded()
    {
        if (mLoaded)
        {
            return;
        }
        mLoaded = true;
        TextAsset asset = Resources.Load("Localization", typeof(TextAsset)) as TextAsset;
        if (asset != null)
        {
            LoadCSV(asset.bytes, false);
        }
        else
        {
            Debug.LogWarning("[Localization] Resources/Localization not found");
        }
    }

    /// <summary>CSV rows: quoted fields may hold commas, doubled quotes and line breaks.</summary>
    private static List<List<string>> ParseCsv(string text)
    {
        text = text.Replace("\r\n", "\n");
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"')
                {
                    field.Append(c);
                }
                else if (i + 1 < text.Length && text[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else
                {
                    quoted = false;
                }
            }
            else if (c == '"')
            {
                quoted = true;
            }
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Clear();
            }
            else if (c == '\n')
            {
                row.Add(field.ToString());
                field.Clear();
                rows.Add(row);
                row = new List<string>();
            }
            else if (c != '\r')
            {
                field.Append(c);
            }
        }
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
