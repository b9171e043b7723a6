// Stand-in for the native picker plugin: keeps the open list or date picker, prints it, and lets the host pick.
using System;
using UnityEngine;

public class NativePicker
{
    public class Picker
    {
        public string[] Items { get; internal set; }
        public int SelectedIndex { get; internal set; }
        public string Title { get; internal set; }
        public bool IsDate { get; internal set; }
        public DateTime Date { get; internal set; }
        internal Action<long> OnSelect;
        internal Action OnCancel;
    }

    private static readonly DateTime Epoch = new DateTime(1970, 1, 1);
    public static NativePicker Instance { get; } = new NativePicker();

    /// <summary>The open picker, or null.</summary>
    public Picker Current { get; private set; }

    /// <summary>onSelect gets the picked index.</summary>
    public void ShowSimplePicker(Rect rect, string[] items, int selectedIndex, string title, string cancelText, string okText,
        object context, Action<long> onSelect, Action onCancel)
    {
        Current = new Picker { Items = items, SelectedIndex = selectedIndex, Title = title, OnSelect = onSelect, OnCancel = onCancel };
        Debug.Log("[NativePicker] list '" + title + "': [" + string.Join(", ", items ?? new string[0]) + "], selected " + selectedIndex
            + ", buttons [" + cancelText + ", " + okText + "]");
    }

    /// <summary>onSelect gets the picked date in unix seconds (see ConvertToDateTime).</summary>
    public void ShowDatePicker(Rect rect, DateTime date, string cancelText, string okText, Action<long> onSelect, Action onCancel)
    {
        Current = new Picker { IsDate = true, Date = date, SelectedIndex = -1, OnSelect = onSelect, OnCancel = onCancel };
        Debug.Log("[NativePicker] date " + date.ToString("yyyy-MM-dd") + ", buttons [" + cancelText + ", " + okText + "]");
    }

    public void HidePicker()
    {
        Current = null;
    }

    public static DateTime DateTimeForDate(int year, int month, int day)
    {
        return new DateTime(year, month, day);
    }

    /// <summary>Unix seconds to a date; the inverse of ToUnixSeconds.</summary>
    public static DateTime ConvertToDateTime(long value)
    {
        return Epoch.AddSeconds(value);
    }

    /// <summary>Host side: the value a date picker passes for a date.</summary>
    public static long ToUnixSeconds(DateTime date)
    {
        return (long)(date - Epoch).TotalSeconds;
    }

    /// <summary>Host side: OK on the item at this index (list) or on this date in unix seconds (date picker).</summary>
    public void Pick(long value)
    {
        Picker picker = Current;
        if (picker != null && !picker.IsDate && (value < 0 || picker.Items == null || value >= picker.Items.Length))
        {
            throw new ArgumentOutOfRangeException("value", "NativePicker: no item " + value);
        }
        Close();
        Debug.Log("[NativePicker] picked " + (picker.IsDate ? ConvertToDateTime(value).ToString("yyyy-MM-dd") : picker.Items[value]));
        if (picker.OnSelect != null)
        {
            picker.OnSelect(value);
        }
    }

    /// <summary>Host side: the cancel button.</summary>
    public void Cancel()
    {
        Picker picker = Close();
        Debug.Log("[NativePicker] cancelled");
        if (picker.OnCancel != null)
        {
            picker.OnCancel();
        }
    }

    private Picker Close()
    {
        Picker picker = Current;
        if (picker == null)
        {
            throw new InvalidOperationException("NativePicker: no picker is open");
        }
        Current = null;
        return picker;
    }
}
