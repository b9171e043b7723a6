using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Text helpers: money, phone numbers, e-mail check, Base64 and the generated password.
/// </summary>
public static class StringUtil
{
    /// <summary>
    /// Groups thousands with a space: 1234.5 gives "1 234.50".
    /// </summary>
    private static readonly NumberFormatInfo MoneyFormat = new NumberFormatInfo
    {
        NumberGroupSeparator = " ",
        NumberDecimalSeparator = "."
    };

    /// <summary>
    /// Money text with space-grouped thousands. With hideZeroFraction a whole sum has no fraction
    /// ("1 000"); otherwise, and for sums with cents, two decimals are shown ("1 000.50").
    /// </summary>
    public static string FormatMoney(double sum, bool hideZeroFraction)
    {
        bool whole = Math.Abs(sum - Math.Round(sum)) < 0.005;
        return sum.ToString(hideZeroFraction && whole ? "N0" : "N2", MoneyFormat);
    }

    /// <summary>
    /// Same for a numeric text ("12.3"); text that is not a number is returned as it is.
    /// </summary>
    public static string FormatMoney(string sum, bool hideZeroFraction)
    {
        double value;
        if (double.TryParse(sum, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return FormatMoney(value, hideZeroFraction);
        }
        return sum ?? string.Empty;
    }

    /// <summary>
    /// Money text for the bonus pop-ups, grouped with commas: 10000 gives "10,000".
    /// </summary>
    public static string FormatMoneyBurzh(int sum)
    {
        return sum.ToString("N0", CultureInfo.InvariantCulture);
    }

    public static string List2Str<T>(IEnumerable<T> list, string separator)
    {
        return list == null ? string.Empty : string.Join(separator, list);
    }

    /// <summary>
    /// Decodes Base64 UTF-8 text; empty for null, empty or invalid input.
    /// </summary>
    public static string FromBase64(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        try
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
        catch (FormatException)
        {
            LogUtil.D("[StringUtil] not a Base64 text");
            return string.Empty;
        }
    }

    /// <summary>
    /// Deterministic password: the first 16 hex digits of SHA-256 over udid and e-mail, so with no
    /// e-mail it depends only on the udid.
    /// </summary>
    public static string GeneratePassword(string email, string udid)
    {
        using (var sha = SHA256.Create())
        {
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes((udid ?? string.Empty) + (email ?? string.Empty)));
            return string.Concat(hash.Select(b => b.ToString("x2"))).Substring(0, 16);
        }
    }

    public static bool ValidateEmail(string email)
    {
        return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    /// <summary>
    /// "+7 (xxx) xxx-xx-xx" for 10 digits or 11 digits starting with 7 or 8; null for anything
    /// else.
    /// </summary>
    public static string FormatMobile(string mobile)
    {
        var digits = TenDigits(mobile);
        if (digits == null)
        {
            return null;
        }
        return string.Format("+7 ({0}) {1}-{2}-{3}", digits.Substring(0, 3), digits.Substring(3, 3),
            digits.Substring(6, 2), digits.Substring(8, 2));
    }

    /// <summary>
    /// The form sent to the server, "7xxxxxxxxxx"; other numbers keep their digits only.
    /// </summary>
    public static string ShortMobile(string mobile)
    {
        var digits = TenDigits(mobile);
        return digits == null ? OnlyDigit(mobile) : "7" + digits;
    }

    public static string OnlyDigit(string text)
    {
        return text == null ? string.Empty : new string(text.Where(c => c >= '0' && c <= '9').ToArray());
    }

    private static string TenDigits(string mobile)
    {
        var digits = OnlyDigit(mobile);
        if (digits.Length == 11 && (digits[0] == '7' || digits[0] == '8'))
        {
            return digits.Substring(1);
        }
        return digits.Length == 10 ? digits : null;
    }
}
