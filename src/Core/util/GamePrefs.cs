using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Persistent key/value settings over PlayerPrefs. Numbers are kept as invariant text and lists
/// as JSON.
/// </summary>
public static class GamePrefs
{
    /// <summary>
    /// Empty when the key is absent.
    /// </summary>
    public static string GetString(string key)
    {
        return PlayerPrefs.GetString(key, string.Empty);
    }

    public static string GetString(string key, string def)
    {
        return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key, def) : def;
    }

    public static long GetLong(string key, long def)
    {
        long value;
        return long.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
    }

    /// <summary>
    /// 0 when the key is absent.
    /// </summary>
    public static int GetInt(string key)
    {
        int value;
        return int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
    }

    /// <summary>
    /// Empty list when the key is absent or unreadable.
    /// </summary>
    public static List<string> GetShowedBonuses(string key)
    {
        var json = GetString(key);
        List<string> list = null;
        try
        {
            list = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<string>>(json);
        }
        catch (JsonException)
        {
            LogUtil.D("[GamePrefs] unreadable list under " + key);
        }
        return list ?? new List<string>();
    }

    public static void Add(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static void Add(string key, int value)
    {
        Add(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static void Add(string key, long value)
    {
        Add(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static void Add(string key, float value)
    {
        Add(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static void Add(string key, List<string> value)
    {
        Add(key, JsonConvert.SerializeObject(value ?? new List<string>()));
    }
}
