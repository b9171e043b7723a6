using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Safe readers for JSON objects (absent or null values give the default) and JSON resources.
/// </summary>
public static class JsonUtil
{
    /// <summary>
    /// 0 when the value is absent, null or not a number.
    /// </summary>
    public static long GetInt(JObject o, string key)
    {
        var value = Get(o, key) as JValue;
        if (value == null)
        {
            return 0;
        }
        try
        {
            return value.Value<long>();
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Null when the value is absent or null; other values as their text.
    /// </summary>
    public static string GetString(JObject o, string key)
    {
        var token = Get(o, key);
        if (token == null)
        {
            return null;
        }
        return token is JValue ? token.Value<string>() : token.ToString(Formatting.None);
    }

    /// <summary>
    /// Empty list when the value is not an array.
    /// </summary>
    public static List<T> JarrayToList<T>(JObject o, string key)
    {
        var array = Get(o, key) as JArray;
        return array == null ? new List<T>() : array.ToObject<List<T>>();
    }

    /// <summary>
    /// Null when the value is not an object.
    /// </summary>
    public static JObject GetJObject(JObject o, string key)
    {
        return Get(o, key) as JObject;
    }

    /// <summary>
    /// Reads a JSON text asset from Resources; default (null) when it is missing.
    /// </summary>
    public static T DeserializeFromFile<T>(string resourcePath)
    {
        var asset = Resources.Load(resourcePath, typeof(TextAsset)) as TextAsset;
        if (asset == null)
        {
            LogUtil.E(typeof(JsonUtil), "Resource not found: " + resourcePath);
            return default(T);
        }
        return JsonConvert.DeserializeObject<T>(asset.text, ServerHelper.jsonSettings);
    }

    private static JToken Get(JObject o, string key)
    {
        JToken token;
        if (o == null || !o.TryGetValue(key, out token) || token.Type == JTokenType.Null)
        {
            return null;
        }
        return token;
    }
}
