/*
 * Chooses one bonus promotion popup and shows it. Init checks session flags; after a short
 * coroutine delay, PrepareBonusInfo shows either the bonus from a tapped notification or a picked
 * one. eightdays1 comes first; otherwise it takes the first available bonus that has popup
 * settings, is unshown in the current rotation and whose interval has elapsed. Showing downloads a
 * random image onto the BonusInfo and opens the localized popup template, and the shown names and
 * last-show times are kept in GamePrefs.
 */
using Core.Server;
using Core.Server.Entity;
using Core.Server.Response.User;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnitySlot;
using UnityEngine;
using UnityEngine.UI;

public class BonusPopupController : BaseController
{
    private string sysName;
    private BonusDataHelper bonusDataHelper = BonusDataHelper.Instance;

    void Start()
    {
        Init();
    }

    public override void Init()
    {
        // The tapped name is consumed and cleared so a later Init does not reuse it.
        sysName = session.TappedLocalNotificationSysName;
        session.TappedLocalNotificationSysName = string.Empty;
        if (session.IsFromBonusList)
        {
            StartCoroutine(WaitForBonuses());
        }
        else if (!session.IsCashierRefresh)
        {
            StartCoroutine(WaitForBonuses());
            // This runs before PrepareBonusInfo even though it follows StartCoroutine, because the
            // coroutine yields at once and resumes only after the delay.
            session.ShowedBonusesList = GamePrefs.GetShowedBonuses("ShowedBonuses");
        }
        else
        {
            // Once a popup pass has set IsCashierRefresh, later Inits that do not come from the
            // bonus list show nothing.
            PopupManager.CloseSystemPopup();
        }
    }

    private IEnumerator WaitForBonuses()
    {
        yield return new WaitForSeconds(.05f);
        PrepareBonusInfo();
    }

    private void PrepareBonusInfo()
    {
        if (session.UserBonuses == null)
        {
            PopupManager.CloseSystemPopup();
            return;
        }
        // Marks the pass as done for later non-list Inits and clears the list origin.
        session.IsCashierRefresh = true;
        session.IsFromBonusList = false;

        // A tapped bonus is shown directly only if it has popup settings and is in the helper's
        // available list.
        if (!String.IsNullOrEmpty(sysName) && bonusDataHelper.IsBonusNameExist(sysName) && bonusDataHelper.IsUserHasBonus(sysName))
        {
            ShowBonusPopup(sysName, bonusDataHelper);
        }
        else
        {
            CheckShowedList(bonusDataHelper);
            CheckAvailableBonuses(bonusDataHelper);
        }
    }

    private void CheckShowedList(BonusDataHelper bonusDataHelper)
    {
        if (session.ShowedBonusesList == null || session.ShowedBonusesList.Count == 0)
        {
            return;
        }
        List<Bonus> availableBonusesList = bonusDataHelper.GetAvailableBonuses();
        foreach (Bonus bonus in availableBonusesList)
        {
            // One unshown bonus whose interval has elapsed keeps the rotation going. If none
            // remains, even with an empty list, the session and stored shown lists are reset so
            // every bonus can show again.
            if (!session.ShowedBonusesList.Contains(bonus.SysName) && CheckInterval(bonus.SysName))
            {
                return;
            }
        }
        session.ShowedBonusesList.Clear();
        GamePrefs.Add("ShowedBonuses", new List<string>());
    }

    private void CheckAvailableBonuses(BonusDataHelper bonusDataHelper)
    {
        Bonus eightDaysBonus = bonusDataHelper.FindBySysName("eightdays1");
        List<Bonus> availableBonusesList = bonusDataHelper.GetAvailableBonuses();
        // eightdays1 wins whenever the user has it, with no rotation or interval check.
        if (eightDaysBonus != null)
        {
            BonusInfo bonusInfo = bonusDataHelper.GetBonusInfo("eightdays1");
            ShowBonusPopup(bonusInfo, "eightdays1");
        }
        else
        {
            foreach (Bonus bonus in availableBonusesList)
            {
                string name = bonus.SysName;
                //skip eight days bonus
                if ("eightdays1".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!String.IsNullOrEmpty(name) && bonusDataHelper.IsBonusNameExist(name)
                    && session.ShowedBonusesList != null && !session.ShowedBonusesList.Contains(name)
                     && CheckInterval(name))
                {
                    // The first bonus whose popup starts is recorded as shown, persisted and
                    // timestamped, so at most one popup appears per pass.
                    if (ShowBonusPopup(name, bonusDataHelper))
                    {
                        session.ShowedBonusesList.Add(name);
                        GamePrefs.Add("ShowedBonuses", session.ShowedBonusesList);
                        SetTimeForCheck(name);
                        return;
                    }
                }
            }
            // No candidate started a popup, so the system popup is closed.
            PopupManager.CloseSystemPopup();
        }
    }

    private bool ShowBonusPopup(string sysName, BonusDataHelper bonusDataHelper)
    {
        BonusInfo bonusInfo = bonusDataHelper.GetBonusInfo(sysName);
        if ("eightdays1".Equals(sysName, StringComparison.OrdinalIgnoreCase))
        {
            Bonus eightDaysBonus = bonusDataHelper.FindBySysName("eightdays1");
            if (eightDaysBonus != null)
            {
                ShowBonusPopup(bonusInfo, sysName);
                return true;
            }
            return false;
        }
        LogUtil.D(string.Format("BONUS POPUP: Show bonus popup for {0} bonus info {1}", sysName, bonusInfo));
        if (bonusInfo != null)
        {
            // For added, the sum is the minimum deposit rounded up ("24.5" gives 25), or 30 when
            // the user lacks that bonus. This overwrites Sum on the instance stored in the session
            // dictionary.
            if (sysName.Equals("added", StringComparison.OrdinalIgnoreCase))
            {
                Bonus added = bonusDataHelper.FindBySysName("added");
                if (added != null)
                {
                    double doubleSum = double.Parse(added.MinDepSum, CultureInfo.InvariantCulture);
                    bonusInfo.Sum = (int)Math.Ceiling(doubleSum);
                }
                else
                {
                    bonusInfo.Sum = 30;
                }
            }
            return ShowBonusPopup(bonusInfo, sysName);
        }
        return false;
    }

    private bool ShowBonusPopup(BonusInfo bonusInfo, string sysName)
    {
        session.BonusSysNameToShow = sysName;
        SetInValue(bonusInfo.PayType, bonusInfo.Sum);
        PopupManager.Instance.BroadcastMessage("SetPopupSource", "from_popup");
        String url = string.Empty;

        // Picks the {0} fill for the image path: the user's level name for vip, fixed suffixes for
        // lvlup and eightdays3, and empty otherwise.
        if (sysName.Equals("vip", StringComparison.OrdinalIgnoreCase))
        {
            url = bonusInfo.PrepareRandomImageUrl(session.UserData.Level.SysName);
        }
        else if (sysName.Equals("lvlup", StringComparison.OrdinalIgnoreCase))
        {
            url = bonusInfo.PrepareRandomImageUrl("_rus");
        }
        else if (sysName.Equals("eightdays3", StringComparison.OrdinalIgnoreCase))
        {
            url = bonusInfo.PrepareRandomImageUrl("_booster");
        }
        else
        {
            url = bonusInfo.PrepareRandomImageUrl(string.Empty);
        }

        // An empty URL means there are no image paths; returning false lets CheckAvailableBonuses
        // try the next bonus.
        if (!String.IsNullOrEmpty(url))
        {
            PopupManager.OpenSystemPopup();
            ServerHelper.Download(url, delegate (byte[] data)
            {
                Texture2D tex = new Texture2D(1, 1);
                tex.LoadImage(data);
                bonusInfo.Image = tex;
                PopupManager.Open("BonusLocalizedPopupTemplate");
                PopupManager.CloseSystemPopup();
            }, delegate ()
            {
                PopupManager.CloseSystemPopup();
                LogUtil.D("Error load image for bonus popup");
            });
            // Returns true as soon as the download starts, so a failed download still counts as
            // shown.
            return true;
        }
        return false;
    }

    private bool CheckInterval(string sysName)
    {
        BonusInfo bonusInfo = bonusDataHelper.GetBonusInfo(sysName);
        if (bonusInfo != null)
        {
            long interval = bonusInfo.Interval;
            if (interval > 0)
            {
                // A bonus never shown reads 0, so the difference is the whole current timestamp
                // and it passes. Example: interval 86400, last show 1000 and now 50000 give 49000,
                // which is too soon.
                long prevCheck = GamePrefs.GetLong("LastShow_" + sysName, 0);
                long result = Math.Abs(DateUtil.currentTimeSeconds() - prevCheck);
                return result >= interval;
            }
            return true;
        }
        return false;
    }

    private void SetTimeForCheck(string sysName)
    {
        GamePrefs.Add("LastShow_" + sysName, DateUtil.currentTimeSeconds());
    }

    private void SetInValue(string payType, int sum)
    {

    }

}
