// Stand-in for the IP scroll pickers (IPTextPicker, IPNumberPicker): the picker state and its visible rows of labels.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rows: uiLabels (five child labels made on first use when none are set), the middle one is the
/// selection. A host scroll (Select / SelectValue) fires onPickerValueUpdated; the Reset* calls do not.
/// </summary>
public abstract class IPPickerBase : MonoBehaviour
{
    public List<EventDelegate> onPickerValueUpdated = new List<EventDelegate>();

    [SerializeField] private UILabel[] mLabels;

    public UILabel[] uiLabels
    {
        get
        {
            if (mLabels == null || mLabels.Length == 0)
            {
                mLabels = new UILabel[5];
                for (int i = 0; i < mLabels.Length; i++)
                {
                    GameObject row = new GameObject("Label" + i);
                    row.transform.parent = transform;
                    mLabels[i] = row.AddComponent<UILabel>();
                }
            }
            return mLabels;
        }
        set { mLabels = value; }
    }

    public UIWidget GetCenterWidget()
    {
        return uiLabels[uiLabels.Length / 2];
    }

    /// <summary>Text of the row this many steps from the selection ("" past the ends).</summary>
    protected abstract string RowText(int offset);

    protected void Refresh()
    {
        UILabel[] labels = uiLabels;
        for (int i = 0; i < labels.Length; i++)
        {
            if (labels[i] != null)
            {
                labels[i].text = RowText(i - labels.Length / 2);
            }
        }
    }

    protected void Scrolled()
    {
        Refresh();
        EventDelegate.Execute(onPickerValueUpdated);
    }
}

public class IPTextPicker : IPPickerBase
{
    public List<string> labelsText = new List<string>();

    public int SelectedIndex { get; private set; }

    public string CurrentLabelText
    {
        get { return SelectedIndex >= 0 && SelectedIndex < labelsText.Count ? labelsText[SelectedIndex] : null; }
    }

    /// <summary>Selects the text (the first item when it is not in labelsText).</summary>
    public void ResetPickerAtText(string text)
    {
        SelectedIndex = Math.Max(0, labelsText.IndexOf(text));
        Refresh();
    }

    /// <summary>Host side: the user scrolls to this index.</summary>
    public void Select(int index)
    {
        if (index < 0 || index >= labelsText.Count)
        {
            throw new ArgumentOutOfRangeException("index", "IPTextPicker: no item " + index);
        }
        SelectedIndex = index;
        Scrolled();
    }

    protected override string RowText(int offset)
    {
        int index = SelectedIndex + offset;
        return index >= 0 && index < labelsText.Count ? labelsText[index] : "";
    }
}

/// <summary>Values from min to max - 1 (max is exclusive); CurrentValue is min until one is set.</summary>
public class IPNumberPicker : IPPickerBase
{
    public int min;
    public int max;

    [SerializeField] private int mValue;
    [SerializeField] private bool mHasValue;

    public int CurrentValue
    {
        get { return mHasValue ? mValue : min; }
    }

    /// <summary>Selects the value, kept within min..max - 1.</summary>
    public void ResetPickerAtValue(int value)
    {
        mValue = max > min ? Math.Max(min, Math.Min(max - 1, value)) : value;
        mHasValue = true;
        Refresh();
    }

    /// <summary>Redraws the rows for the current min/max; the current value stays as it is, even past a lowered max.</summary>
    public void ResetPicker()
    {
        Refresh();
    }

    /// <summary>Host side: the user scrolls to this value.</summary>
    public void SelectValue(int value)
    {
        if (value < min || value >= max)
        {
            throw new ArgumentOutOfRangeException("value", "IPNumberPicker: " + value + " is outside " + min + ".." + (max - 1));
        }
        mValue = value;
        mHasValue = true;
        Scrolled();
    }

    protected override string RowText(int offset)
    {
        int value = CurrentValue + offset;
        return offset == 0 || (value >= min && value < max) ? value.ToString() : "";
    }
}
