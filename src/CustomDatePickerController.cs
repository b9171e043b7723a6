/*
 * Lets the user pick a birth date on three scrolling pickers (month names, day numbers, years) and
 * broadcasts the chosen date when the popup closes. Awake fills the pickers and sets their limits.
 * Start positions them at the saved birth date, or at today's month and day with the year 18 back.
 * RecolorMonthsRoll and RecolorYearsRoll recolor their roll and then rebuild the day range through
 * RebuildDayPicker. ClosePopup reads all three pickers, builds a DateTime and closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.Server.event_system;

public class CustomDatePickerController : MonoBehaviour
{
    public IPTextPicker MonthsPicker;
    public IPNumberPicker DaysPicker;
    public IPNumberPicker YearsPicker;
    public List<UILabel> MonthsLabelList;
    public Color selectedItemsColor;

    private DateTime newDate;
    private DateTime currentDate;
    private int year;
    private int month;
    private int day;

    void Awake()
    {
        currentDate = DateTime.Now;
        year = currentDate.Year;
        month = currentDate.Month;
        day = currentDate.Day;

        MonthsPicker.labelsText.Clear();
        DaysPicker.min = 1;
        DaysPicker.max = 32;
        // With the current year Y, selectable years run from Y-70 to Y-17.
        YearsPicker.min = year - 70;
        YearsPicker.max = year - 17;

        // The loop variable hides the month field, which still holds the current month for Start.
        foreach (string month in Constants.MonthsArray)
        {
            MonthsPicker.labelsText.Add(month);
        }

        for (int i = 0; i < 5; i++)
        {
            MonthsLabelList[i].text = GetMonthName(i);
        }
    }

    void Start()
    {
        if (Core.Server.SessionData.Instance.BirthDate.HasValue)
        {
            DateTime userDate = Core.Server.SessionData.Instance.BirthDate.Value;
            // MonthsArray is zero-based, so month 3 selects index 2.
            MonthsPicker.ResetPickerAtText(GetMonthName(userDate.Month - 1));
            DaysPicker.ResetPickerAtValue(userDate.Day);
            YearsPicker.ResetPickerAtValue(userDate.Year);
        }
        else
        {
            MonthsPicker.ResetPickerAtText(GetMonthName(month - 1));
            DaysPicker.ResetPickerAtValue(day);
            YearsPicker.ResetPickerAtValue(year - 18);
        }
    }

    public void RebuildDayPicker()
    {
        int yearsValue = YearsPicker.CurrentValue;
        bool isLeapYear = DateTime.IsLeapYear(yearsValue);

        DaysPicker.min = 1;

        // Turns the zero-based selection into a month number. Max is set one above that month's
        // last day, for example 32 for March and 29 for February in a common year.
        switch (MonthsPicker.SelectedIndex + 1)
        {
            case 2:
                if (isLeapYear)
                {
                    DaysPicker.max = 30;
                }
                else {
                    DaysPicker.max = 29;
                }
                break;
            case 4:
            case 6:
            case 9:
            case 11:
                DaysPicker.max = 31;
                break;
            default:
                DaysPicker.max = 32;
                break;
        }
        // The reset runs after the limits change, so the new range is in place before the center
        // label is recolored.
        DaysPicker.ResetPicker();
        RecolorDaysRoll();

    }

    public void RecolorDaysRoll()
    {
        foreach (UILabel l in DaysPicker.uiLabels)
        {
            l.color = Color.black;
        }
        UILabel currentNumberRollWidget = DaysPicker.GetCenterWidget() as UILabel;
        currentNumberRollWidget.color = selectedItemsColor;
    }

    public void RecolorMonthsRoll()
    {
        foreach (UILabel l in MonthsPicker.uiLabels)
        {
            l.color = Color.black;
        }
        UILabel currentNumberRollWidget = MonthsPicker.GetCenterWidget() as UILabel;
        currentNumberRollWidget.color = selectedItemsColor;
        // A new month changes the day count, so the day roll is rebuilt and recolored.
        RebuildDayPicker();
    }

    public void RecolorYearsRoll()
    {
        foreach (UILabel l in YearsPicker.uiLabels)
        {
            l.color = Color.black;
        }
        UILabel currentNumberRollWidget = YearsPicker.GetCenterWidget() as UILabel;
        currentNumberRollWidget.color = selectedItemsColor;
        RebuildDayPicker();
    }

    private string GetMonthName(int monthNumber)
    {
        return Constants.MonthsArray[monthNumber];
    }

    public void ClosePopup()
    {
        var day = DaysPicker.CurrentValue;
        var year = YearsPicker.CurrentValue;
        var month = Array.IndexOf(Constants.MonthsArray, MonthsPicker.CurrentLabelText) + 1;
        // A day picked before the rebuild past the end of the month becomes its last day.
        newDate = new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));
        // Listeners of dateRefreshed receive the date before the popup closes. For example, day 31
        // picked with April yields 30 April.
        EventMessenger.Instance.Broadcast("dateRefreshed", newDate);
        PopupManager.Close("CustomDatePickerPopup");
    }
}
