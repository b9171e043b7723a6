using System;
using System.Globalization;

/// <summary>
/// Unix time helpers.
/// </summary>
public static class DateUtil
{
    /// <summary>
    /// Formats unix seconds, as UTC or as local time.
    /// </summary>
    public static string UnixTimestampToDate(long seconds, string format, bool utc)
    {
        var date = DateTimeOffset.FromUnixTimeSeconds(seconds);
        return (utc ? date.UtcDateTime : date.LocalDateTime).ToString(format, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Local time of unix milliseconds.
    /// </summary>
    public static DateTime UnixTimeStampToDateTime(long milliseconds)
    {
        return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
    }

    public static long currentTimeSeconds()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
