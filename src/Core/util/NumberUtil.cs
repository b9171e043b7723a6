using System;
using System.Globalization;

/// <summary>
/// Timestamp helpers (unix seconds).
/// </summary>
public static class NumberUtil
{
    /// <summary>
    /// Unix seconds of a date; a local or unspecified date is taken as local time.
    /// </summary>
    public static long GetTimestamp(DateTime date)
    {
        return new DateTimeOffset(date).ToUnixTimeSeconds();
    }

    /// <summary>
    /// Unix seconds of a date/time text or of a number of seconds. Empty or unreadable text gives
    /// long.MaxValue, a time that is never reached.
    /// </summary>
    public static long GetTimestamp(string text)
    {
        long seconds;
        DateTime date;
        if (string.IsNullOrEmpty(text))
        {
            return long.MaxValue;
        }
        if (long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
        {
            return seconds;
        }
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date))
        {
            return GetTimestamp(date);
        }
        return long.MaxValue;
    }
}
