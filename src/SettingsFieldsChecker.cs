using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Checks the two steps of the profile form in the open SettingsController. The warning is the
/// text for the first failing field. Step 2 repeats the step 1 checks, so a passed step 2
/// guarantees a dd.MM.yyyy birth date.
/// </summary>
public class SettingsFieldsChecker : MonoBehaviour
{
    const string Letters = "^[а-яёa-z]+$";
    const string CityChars = "^[а-яёa-z\\s\\-0-9]+$";

    public bool CheckStep1(out string warning)
    {
        warning = string.Empty;
        var form = FindObjectOfType<SettingsController>();
        if (form == null)
        {
            return false;
        }
        DateTime birthDate;
        return CheckText(form.NameInput, form.NameLabel, true, Letters, out warning)
            && CheckText(form.SurnameInput, form.SurnameLabel, true, Letters, out warning)
            && CheckText(form.PatronymicInput, form.PatronymicLabel, false, Letters, out warning)
            && CheckText(form.BirthDateInput, form.BirthDateLabel, true, null, out warning)
            && Pass(DateTime.TryParseExact(Value(form.BirthDateInput), "dd.MM.yyyy", CultureInfo.InvariantCulture,
                                           DateTimeStyles.None, out birthDate),
                    string.Format(Constants.FieldFillError, FieldName(form.BirthDateLabel)), out warning);
    }

    public bool CheckStep2(out string warning)
    {
        if (!CheckStep1(out warning))
        {
            return false;
        }
        var form = FindObjectOfType<SettingsController>();
        var zip = Value(form.PostindexInput);
        return CheckText(form.TownInput, form.TownLabel, true, CityChars, out warning)
            && CheckText(form.PhoneInput, form.PhoneLabel, true, null, out warning)
            && Pass(StringUtil.FormatMobile(Value(form.PhoneInput)) != null, Constants.PhoneFieldError, out warning)
            && Pass(zip.Length == 0 || form.IsValidZipCode(zip), Constants.PostindexFieldError, out warning);
    }

    private static string Value(UIInput input)
    {
        return input != null && input.value != null ? input.value.Trim() : string.Empty;
    }

    /// <summary>
    /// An empty value fails when required and passes otherwise; a given pattern must match the
    /// whole value (letters compared case-insensitively).
    /// </summary>
    private static bool CheckText(UIInput input, GameObject label, bool required, string pattern, out string warning)
    {
        var value = Value(input);
        if (value.Length == 0)
        {
            return Pass(!required, string.Format(Constants.FieldError, FieldName(label)), out warning);
        }
        return Pass(pattern == null || Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase),
                    string.Format(Constants.FieldFillError, FieldName(label)), out warning);
    }

    private static bool Pass(bool passed, string text, out string warning)
    {
        warning = passed ? string.Empty : text;
        return passed;
    }

    /// <summary>
    /// The field's localized name, from the key of its "HiddenInputLabel" as the form uses it.
    /// </summary>
    private static string FieldName(GameObject label)
    {
        if (label == null)
        {
            return string.Empty;
        }
        var hidden = label.transform.Find("HiddenInputLabel");
        var localize = hidden != null ? hidden.GetComponent<UILocalize>() : null;
        return localize != null ? Localization.Get(localize.key) : label.name;
    }
}
