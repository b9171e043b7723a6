/*
 * Shows a bonus offer popup whose texts come from the bonus's localization info and whose amounts
 * are picked in USD or RUB by the session. Start loads the BonusInfo named by the session and
 * hides the layout containers. If the bonus has an image, it resolves the texts at index 0 and
 * dispatches on the lowercased name to one Show method, which activates one container and fills
 * its labels by child name. Without an image it closes the popup at once. GetBonus sets the
 * cashier payment type, reports the bonus sum and closes the popup. OnDestroy drops the image and
 * URL.
 */
using System;
using System.Collections;
using Core.Server;
using Core.Server.Entity;
using Core.Server.Response.User;
using UnityEngine;

public class RealBonusLocalizedPopupController : BaseController
{
    public UITexture BgTexture;
    public GameObject RemainingTimeContainer;
    public UILabel HoursLabel;
    public UILabel MinutesLabel;
    public UILabel SecondsLabel;
    public GameObject WelcomeBonusContainer;
    public GameObject ClassBonusContainer;
    public GameObject SuperBonusContainer;
    public GameObject VIPBonusContainer;
    public GameObject OrdinalBonusContainer;
    public GameObject LevelUpBonusContainer;
    public GameObject Eightdays5Container;

    private Texture2D bgTex;
    /// <summary>
    /// Shared helper that supplies BonusInfo by system name and the Bonus records carrying
    /// remaining time.
    /// </summary>
    private BonusDataHelper bonusDataHelper = BonusDataHelper.Instance;
    private BonusInfo bonusInfo;
    /// <summary>
    /// Bonus sum from GetBonusSum, shown by the "added" layout and sent with
    /// cashIn_bonusPopupClosed in GetBonus.
    /// </summary>
    private int sum;
    private string bonusSysName;

    /// <summary>
    /// Labels of whichever container the chosen Show method activated, looked up by child name each
    /// time.
    /// </summary>
    private UILabel mainTextLabel;
    private UILabel headerLabel;
    private UILabel additionalTextLabel;
    private UILabel valueTextLabel;

    /// <summary>
    /// Texts resolved in Start from index 0 of the localization arrays; ShowLvlUpBonus overwrites
    /// them with a random index.
    /// </summary>
    private string headerLocalized;
    private string mainTextLocalized;
    private string additionalTextLocalized;
    private string bonusValue;

    private BonusLocalizationInfo localizationInfo;

    void Start()
    {
        session = SessionData.Instance;
        bonusSysName = session.BonusSysNameToShow;
        bonusInfo = bonusDataHelper.GetBonusInfo(bonusSysName);
        // Every Show method reads its texts, the SumUSD/SumRUB tables and the Values percentages
        // from this object.
        localizationInfo = bonusInfo.LocalizationInfo;

        sum = bonusInfo.GetBonusSum();

        WelcomeBonusContainer.SetActive(false);
        ClassBonusContainer.SetActive(false);
        SuperBonusContainer.SetActive(false);
        VIPBonusContainer.SetActive(false);
        OrdinalBonusContainer.SetActive(false);
        Eightdays5Container.SetActive(false);

        // A missing image means nothing is shown: the popup is closed instead of filling any
        // container.
        if (bonusInfo.Image != null)
        {
            BgTexture.mainTexture = bonusInfo.Image;

            headerLocalized = Localization.Get(localizationInfo.Header[0]);
            mainTextLocalized = Localization.Get(localizationInfo.MainText[0]);
            additionalTextLocalized = Localization.Get(localizationInfo.AdditionalText[0]);

            // Lowercasing makes this dispatch case-insensitive; any name not listed, such as
            // eightdays2 or added, goes to the ordinal layout.
            switch (bonusSysName.ToLower())
            {
                case "eightdays1":
                    ShowBonusWelcome();
                    break;
                case "eightdays_super":
                    ShowSuperBonus();
                    break;
                case "eightdays_class":
                    ShowClassBonus();
                    break;
                case "vip":
                    ShowVipBonus();
                    break;
                case "lvlup":
                    ShowLvlUpBonus();
                    break;
                case "eightdays5":
                    ShowEightdays5Bonus();
                    break;
                default:
                    ShowBonusOrdinal();
                    break;
            }
        }
        else
        {
            PopupManager.Close("BonusLocalizedPopupTemplate");
        }
    }

    /// <summary>
    /// Activates the welcome layout only when the eightdays1 record exists and has remaining
    /// seconds; otherwise no container is active and only the background shows.
    /// </summary>
    private void ShowBonusWelcome()
    {
        Bonus eightdays1 = bonusDataHelper.FindBySysName("eightdays1");

        if (eightdays1 != null)
        {
            if (eightdays1.LeftSeconds != null)
            {
                WelcomeBonusContainer.SetActive(true);
                RemainingTimeContainer.SetActive(true);

                headerLabel = WelcomeBonusContainer.transform.Find("Header").GetComponent<UILabel>();
                mainTextLabel = WelcomeBonusContainer.transform.Find("MainText").GetComponent<UILabel>();
                additionalTextLabel = WelcomeBonusContainer.transform.Find("AdditionalText").GetComponent<UILabel>();
                valueTextLabel = WelcomeBonusContainer.transform.Find("Value").GetComponent<UILabel>();

                // The session currency picks SumUSD or SumRUB; the main text's {0} receives sum1
                // formatted by FormatMoneyBurzh.
                int mainSum = session.IsUSD ? localizationInfo.SumUSD["sum1"] : localizationInfo.SumRUB["sum1"];

                headerLabel.text = headerLocalized;
                mainTextLabel.text = string.Format(mainTextLocalized, StringUtil.FormatMoneyBurzh(mainSum));
                additionalTextLabel.text = additionalTextLocalized;
                // Values hold whole percentages, so a value1 of 50 displays as "50%".
                valueTextLabel.text = localizationInfo.Values["value1"] + "%";

                // LeftSeconds was checked non-null above and is cast to int for the countdown.
                int leftSeconds = (int)eightdays1.LeftSeconds;
                StartCoroutine(RemainingTimeCountdown(leftSeconds));
            }
        }
    }

    /// <summary>
    /// Super layout: the main text is shown as is, and the additional text takes sum1 as {0} and
    /// sum2 as {1}.
    /// </summary>
    private void ShowSuperBonus()
    {
        SuperBonusContainer.SetActive(true);

        headerLabel = SuperBonusContainer.transform.Find("Header").GetComponent<UILabel>();
        mainTextLabel = SuperBonusContainer.transform.Find("MainText").GetComponent<UILabel>();
        additionalTextLabel = SuperBonusContainer.transform.Find("AdditionalText").GetComponent<UILabel>();

        int mainSum = session.IsUSD ? localizationInfo.SumUSD["sum1"] : localizationInfo.SumRUB["sum1"];
        int additionalSum = session.IsUSD ? localizationInfo.SumUSD["sum2"] : localizationInfo.SumRUB["sum2"];

        headerLabel.text = headerLocalized;
        mainTextLabel.text = mainTextLocalized;
        additionalTextLabel.text = string.Format(additionalTextLocalized, StringUtil.FormatMoneyBurzh(mainSum), StringUtil.FormatMoneyBurzh(additionalSum));
    }

    /// <summary>
    /// Class layout: sum1 fills the main text's {0} and value1 is shown as a percentage; this
    /// layout has no additional text label.
    /// </summary>
    private void ShowClassBonus()
    {
        ClassBonusContainer.SetActive(true);

        headerLabel = ClassBonusContainer.transform.Find("Header").GetComponent<UILabel>();
        mainTextLabel = ClassBonusContainer.transform.Find("MainText").GetComponent<UILabel>();
        valueTextLabel = ClassBonusContainer.transform.Find("Value").GetComponent<UILabel>();

        int mainSum = session.IsUSD ? localizationInfo.SumUSD["sum1"] : localizationInfo.SumRUB["sum1"];

        headerLabel.text = headerLocalized;
        mainTextLabel.text = string.Format(mainTextLocalized, StringUtil.FormatMoneyBurzh(mainSum));
        valueTextLabel.text = localizationInfo.Values["value1"] + "%";
    }

    /// <summary>
    /// Fetches the BonusInfo again to pick one random variant. That single index selects the texts,
    /// the sum key and the value key together.
    /// </summary>
    private void ShowLvlUpBonus()
    {
        BonusInfo bonusInfo = BonusDataHelper.Instance.GetBonusInfo(bonusSysName);
        int randomIndex = bonusInfo.GetRandomIndex();

        LevelUpBonusContainer.SetActive(true);

        headerLabel = LevelUpBonusContainer.transform.Find("Header").GetComponent<UILabel>();
        mainTextLabel = LevelUpBonusContainer.transform.Find("MainText").GetComponent<UILabel>();
        additionalTextLabel = LevelUpBonusContainer.transform.Find("AdditionalText").GetComponent<UILabel>();
        valueTextLabel = LevelUpBonusContainer.transform.Find("Value").GetComponent<UILabel>();

        headerLocalized = Localization.Get(localizationInfo.Header[randomIndex]);
        mainTextLocalized = Localization.Get(localizationInfo.MainText[randomIndex]);
        additionalTextLocalized = Localization.Get(localizationInfo.AdditionalText[randomIndex]);

        // Keys are 1-based while the index is 0-based. With randomIndex 2 the texts come from
        // Header[2], MainText[2] and AdditionalText[2], the sum from "sum3", and for the name
        // lvlup the value text from the key "lvlup3_bonus".
        int mainSum = session.IsUSD ? localizationInfo.SumUSD["sum" + (randomIndex + 1)] : localizationInfo.SumRUB["sum" + (randomIndex + 1)];

        string localizedValue = Localization.Get(bonusSysName + (randomIndex + 1) + "_bonus");

        headerLabel.text = headerLocalized;
        mainTextLabel.text = mainTextLocalized;
        additionalTextLabel.text = additionalTextLocalized;
        valueTextLabel.text = string.Format(localizedValue, StringUtil.FormatMoneyBurzh(mainSum));
    }

    private void ShowVipBonus()
    {
        // These defaults, 75 and 85 percent with the platinum sum keys, stay in effect when the
        // user's level matches none of the five cases below.
        int toLevelValue = 75;
        int thisLevelValue = 85;
        string toLevelSumString = "sum1_platinum";
        string thisLevelSumString = "sum2_platinum";

        VIPBonusContainer.SetActive(true);

        headerLabel = VIPBonusContainer.transform.Find("Header").GetComponent<UILabel>();
        mainTextLabel = VIPBonusContainer.transform.Find("MainText").GetComponent<UILabel>();
        additionalTextLabel = VIPBonusContainer.transform.Find("AdditionalText").GetComponent<UILabel>();

        UILabel curLevelNameLabel = VIPBonusContainer.transform.Find("LevelName").GetComponent<UILabel>();
        UILabel toLevelSumLabel = VIPBonusContainer.transform.Find("Sum1").GetComponent<UILabel>();
        UILabel toLevelValueLabel = VIPBonusContainer.transform.Find("Value1").GetComponent<UILabel>();
        UILabel thisLevelSumLabel = VIPBonusContainer.transform.Find("Sum2").GetComponent<UILabel>();
        UILabel thisLevelValueLabel = VIPBonusContainer.transform.Find("Value2").GetComponent<UILabel>();

        // Level names are matched lowercased. A level "Ruby" reads value1_ruby and value2_ruby
        // from Values, and sum1_ruby and sum2_ruby from the currency table.
        switch (session.UserData.Level.SysName.ToLower())
        {
            case "platinum":
                toLevelValue = localizationInfo.Values["value1_platinum"];
                thisLevelValue = localizationInfo.Values["value2_platinum"];
                toLevelSumString = "sum1_platinum";
                thisLevelSumString = "sum2_platinum";
                break;
            case "ruby":
                toLevelValue = localizationInfo.Values["value1_ruby"];
                thisLevelValue = localizationInfo.Values["value2_ruby"];
                toLevelSumString = "sum1_ruby";
                thisLevelSumString = "sum2_ruby";
                break;
            case "diamond":
                toLevelValue = localizationInfo.Values["value1_diamond"];
                thisLevelValue = localizationInfo.Values["value2_diamond"];
                toLevelSumString = "sum1_diamond";
                thisLevelSumString = "sum2_diamond";
                break;
            case "sapphire":
                toLevelValue = localizationInfo.Values["value1_sapphire"];
                thisLevelValue = localizationInfo.Values["value2_sapphire"];
                toLevelSumString = "sum1_sapphire";
                thisLevelSumString = "sum2_sapphire";
                break;
            case "obsidian":
                toLevelValue = localizationInfo.Values["value1_obsidian"];
                thisLevelValue = localizationInfo.Values["value2_obsidian"];
                toLevelSumString = "sum1_obsidian";
                thisLevelSumString = "sum2_obsidian";
                break;
            default:
                break;
        }

        string toLevelSum;
        string thisLevelSum;

        // The vip_sum text wraps each formatted amount through its {0}.
        string localizedSumString = Localization.Get("vip_sum");

        if (session.IsUSD)
        {
            toLevelSum = string.Format(localizedSumString, StringUtil.FormatMoneyBurzh(localizationInfo.SumUSD[toLevelSumString]));
            thisLevelSum = string.Format(localizedSumString, StringUtil.FormatMoneyBurzh(localizationInfo.SumUSD[thisLevelSumString]));
        }
        else
        {
            toLevelSum = string.Format(localizedSumString, StringUtil.FormatMoneyBurzh(localizationInfo.SumRUB[toLevelSumString]));
            thisLevelSum = string.Format(localizedSumString, StringUtil.FormatMoneyBurzh(localizationInfo.SumRUB[thisLevelSumString]));
        }

        // This key uses the level name without lowercasing, so a level "Ruby" gives vip_Ruby_name.
        curLevelNameLabel.text = Localization.Get("vip_" + session.UserData.Level.SysName + "_name");
        headerLabel.text = headerLocalized;
        mainTextLabel.text = mainTextLocalized;
        additionalTextLabel.text = additionalTextLocalized;
        toLevelValueLabel.text = toLevelValue + "%";
        thisLevelValueLabel.text = thisLevelValue + "%";
        toLevelSumLabel.text = toLevelSum;
        thisLevelSumLabel.text = thisLevelSum;
    }

    private void ShowEightdays5Bonus()
    {
        Eightdays5Container.SetActive(true);

        headerLabel = Eightdays5Container.transform.Find("Header").GetComponent<UILabel>();
        mainTextLabel = Eightdays5Container.transform.Find("MainText").GetComponent<UILabel>();
        additionalTextLabel = Eightdays5Container.transform.Find("AdditionalText").GetComponent<UILabel>();
        valueTextLabel = Eightdays5Container.transform.Find("Value").GetComponent<UILabel>();

        int mainSum = session.IsUSD ? localizationInfo.SumUSD["sum1"] : localizationInfo.SumRUB["sum1"];
        int additionalSum = session.IsUSD ? localizationInfo.SumUSD["sum2"] : localizationInfo.SumRUB["sum2"];
        int firstInstallmentSum = session.IsUSD ? localizationInfo.SumUSD["sum3"] : localizationInfo.SumRUB["sum3"];
        // The installment percentages val1 to val3 are read from the currency sum tables, not from
        // Values, so each currency carries its own.
        int firstInstallmentBonus = session.IsUSD ? localizationInfo.SumUSD["val1"] : localizationInfo.SumRUB["val1"];
        int secondInstallmentSum = session.IsUSD ? localizationInfo.SumUSD["sum4"] : localizationInfo.SumRUB["sum4"];
        int secondInstallmentBonus = session.IsUSD ? localizationInfo.SumUSD["val2"] : localizationInfo.SumRUB["val2"];
        int thirdInstallmentSum = session.IsUSD ? localizationInfo.SumUSD["sum5"] : localizationInfo.SumRUB["sum5"];
        int thirdInstallmentBonus = session.IsUSD ? localizationInfo.SumUSD["val3"] : localizationInfo.SumRUB["val3"];
        int fourthInstallmentSum = session.IsUSD ? localizationInfo.SumUSD["sum6"] : localizationInfo.SumRUB["sum6"];

        var mainValue = localizationInfo.Values["value1"];

        headerLabel.text = headerLocalized;
        mainTextLabel.text = mainTextLocalized;
        valueTextLabel.text = mainValue + "%";
        // Arguments in placeholder order: {0} sum1, {1} sum2, {2} val1 %, {3} sum3, {4} sum4, {5}
        // val2 %, {6} sum5, {7} sum6, {8} val3 %. The localized text has to use these same
        // positions.
        additionalTextLabel.text = string.Format(additionalTextLocalized,
                                                StringUtil.FormatMoneyBurzh(mainSum),
                                                StringUtil.FormatMoneyBurzh(additionalSum),
                                                firstInstallmentBonus + "%",
                                                StringUtil.FormatMoneyBurzh(firstInstallmentSum),
                                                StringUtil.FormatMoneyBurzh(secondInstallmentSum),
                                                secondInstallmentBonus + "%",
                                                StringUtil.FormatMoneyBurzh(thirdInstallmentSum),
                                                StringUtil.FormatMoneyBurzh(fourthInstallmentSum),
                                                thirdInstallmentBonus + "%");
    }

    private void ShowBonusOrdinal()
    {
        OrdinalBonusContainer.SetActive(true);

        headerLabel = OrdinalBonusContainer.transform.Find("Header").GetComponent<UILabel>();
        mainTextLabel = OrdinalBonusContainer.transform.Find("MainText").GetComponent<UILabel>();
        additionalTextLabel = OrdinalBonusContainer.transform.Find("AdditionalText").GetComponent<UILabel>();
        valueTextLabel = OrdinalBonusContainer.transform.Find("Value").GetComponent<UILabel>();

        int mainSum;
        // Header, percentage and additional text are the same for every ordinal bonus; only the
        // main text and the booster differ by name below.
        int mainValue = localizationInfo.Values["value1"];

        headerLabel.text = headerLocalized;
        valueTextLabel.text = mainValue + "%";
        additionalTextLabel.text = additionalTextLocalized;

        // Cases compare bonusSysName as stored, not lowercased; a name that matches no case leaves
        // the main text label unchanged.
        switch (bonusSysName)
        {
            case "eightdays2":
            case "eightdays4":
                mainSum = session.IsUSD ? localizationInfo.SumUSD["sum1"] : localizationInfo.SumRUB["sum1"];
                mainTextLabel.text = string.Format(mainTextLocalized, StringUtil.FormatMoneyBurzh(mainSum));

                break;
            case "eightdays3":
                // eightdays3 also reveals the Booster child and fills its header and text from
                // fixed localization keys.
                GameObject boosterContainer = OrdinalBonusContainer.transform.Find("Booster").gameObject;
                boosterContainer.SetActive(true);

                UILabel boosterHeaderLabel = boosterContainer.transform.Find("BoosterHeader").GetComponent<UILabel>();
                UILabel boosterBonusTextLabel = boosterContainer.transform.Find("BoosterText").GetComponent<UILabel>();

                boosterHeaderLabel.text = Localization.Get("eightdays3_booster_header");
                boosterBonusTextLabel.text = Localization.Get("eightdays3_booster_text");
                
                mainSum = session.IsUSD ? localizationInfo.SumUSD["sum1"] : localizationInfo.SumRUB["sum1"];
                mainTextLabel.text = string.Format(mainTextLocalized, StringUtil.FormatMoneyBurzh(mainSum));
                break;
            case "added":
                // "added" uses the sum from GetBonusSum instead of a localization sum.
                mainTextLabel.text = string.Format(mainTextLocalized, StringUtil.FormatMoneyBurzh(sum));
                break;
            case "lvlupruby":
            case "lvlupdiamond":
            case "lvlupsapphire":
            case "lvlupobsidian":
                // These level-up names fill {0} and {1} of the main text with sum1 and sum2.
                int sum1 = session.IsUSD ? localizationInfo.SumUSD["sum1"] : localizationInfo.SumRUB["sum1"];
                int sum2 = session.IsUSD ? localizationInfo.SumUSD["sum2"] : localizationInfo.SumRUB["sum2"];

                mainTextLabel.text = string.Format(mainTextLocalized, StringUtil.FormatMoneyBurzh(sum1), StringUtil.FormatMoneyBurzh(sum2));
                break;
            // Payment-type bonuses show the main text with no arguments filled in.
            case "cc":
            case "qiwi_ps":
                mainTextLabel.text = mainTextLocalized;
                break;
        }
    }

    /// <summary>
    /// PayType is matched lowercased: cc maps to CreditCard, qiwi to QIWI and mk to Mobile. Any
    /// other value also selects CreditCard.
    /// </summary>
    public void GetBonus()
    {
        switch (bonusInfo.PayType.ToLower())
        {
            case "cc":
                session.CashierInPaymentType = UI.Cashbox.PaymentType.CreditCard;
                break;
            case "qiwi":
                session.CashierInPaymentType = UI.Cashbox.PaymentType.QIWI;
                break;
            case "mk":
                session.CashierInPaymentType = UI.Cashbox.PaymentType.Mobile;
                break;
            default:
                session.CashierInPaymentType = UI.Cashbox.PaymentType.CreditCard;
                break;
        }

        // The sum is broadcast only if a listener has registered that event name; the popup closes
        // either way.
        if (EventMessenger.Instance.IsEventExist("cashIn_bonusPopupClosed"))
        {
            EventMessenger.Instance.Broadcast<int>("cashIn_bonusPopupClosed", sum);
        }

        PopupManager.Close("BonusLocalizedPopupTemplate");
    }

    /// <summary>
    /// Ticks once per second. The first tick shows leftSeconds−1 straight away. All the hours left
    /// are shown, so a remaining time of one day or more counts past 24. For example, 90000 s
    /// shows 24:59:59 on the first tick (89999 s).
    /// </summary>
    private IEnumerator RemainingTimeCountdown(int leftSeconds)
    {
        while (leftSeconds > 0)
        {
            leftSeconds--;
            TimeSpan remainingTime = TimeSpan.FromSeconds(leftSeconds);

            HoursLabel.text = string.Format("{0:00}", (int)remainingTime.TotalHours);
            MinutesLabel.text = string.Format("{0:00}", remainingTime.Minutes);
            SecondsLabel.text = string.Format("{0:00}", remainingTime.Seconds);

            // With 1 second left, the only tick shows 00:00:00, and the loop exits after this
            // wait.
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Clears the image and URL on the BonusInfo held since Start. Start closes the popup whenever
    /// Image is null, so if GetBonusInfo later returns this same object, its image must be set
    /// again before the popup can show.
    /// </summary>
    void OnDestroy()
    {
        bonusInfo.Image = null;
        bonusInfo.Url = null;
    }
}
