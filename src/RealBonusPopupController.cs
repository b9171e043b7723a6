/*
 * Shows a simpler bonus popup that has the background image and two special layouts. Start loads
 * the BonusInfo named in the session and hides every layout container, or closes the popup when
 * there is no image. For eightdays1 with remaining seconds, it shows the welcome layout, starts a
 * once-per-second countdown and returns. For "added" it writes the bonus sum into the dollar or
 * ruble label. Any other name shows just the image. GetBonus sets the cashier payment type,
 * reports the sum to any listener and closes the popup.
 */
using System;
using System.Collections;
using Core.Server;
using Core.Server.Entity;
using Core.Server.Response.User;
using UnityEngine;

public class RealBonusPopupController: BaseController 
{
    public UITexture BgTexture;
    public GameObject RemainingTimeContainer;
    public UILabel HoursLabel;
    public UILabel MinutesLabel;
    public UILabel SecondsLabel;
	public GameObject AdditionalSumBucks;
	public GameObject AdditionalSumRub;
	public GameObject WelcomeBonusContainer;
	public GameObject AdditionalBonusContainer;
	public GameObject ClassBonusContainer;
	public GameObject SuperBonusContainer;
	public GameObject VIPBonusContainer;
	public GameObject OrdinalBonusContainer;

    private Texture2D bgTex;
    private BonusDataHelper bonusDataHelper = BonusDataHelper.Instance;
    private BonusInfo bonusInfo;
    /// <summary>
    /// Currency flag copied from the session in Start; it picks which additional-sum label receives
    /// the amount.
    /// </summary>
    private bool isUSD;
    private int sum;
    private string bonusSysName;

    void Start()
    {
        session = SessionData.Instance;
        isUSD = session.IsUSD;
        bonusSysName = session.BonusSysNameToShow;
        bonusInfo = bonusDataHelper.GetBonusInfo(bonusSysName);
        sum = bonusInfo.GetBonusSum();

        WelcomeBonusContainer.SetActive(false);
        AdditionalBonusContainer.SetActive(false);
        ClassBonusContainer.SetActive(false);
        SuperBonusContainer.SetActive(false);
        VIPBonusContainer.SetActive(false);
        OrdinalBonusContainer.SetActive(false);

        if (bonusInfo.Image != null)
        {
            BgTexture.mainTexture = bonusInfo.Image;

            // Names compare ignoring case. An eightdays1 bonus with no record or no remaining
            // seconds falls through to the "added" check, fails it, and shows only the image.
            if (bonusSysName.Equals("eightdays1", StringComparison.OrdinalIgnoreCase))
            {
                Bonus eightdays1 = bonusDataHelper.FindBySysName("eightdays1");

                if (eightdays1 != null)
                {
                    if (eightdays1.LeftSeconds != null)
                    {
                        WelcomeBonusContainer.SetActive(true);
                        RemainingTimeContainer.SetActive(true);

                        int leftSeconds = (int)eightdays1.LeftSeconds;
                        StartCoroutine(RemainingTimeCountdown(leftSeconds));
                        return;
                    }
                }
            }
            
            if (bonusSysName.Equals("added", StringComparison.OrdinalIgnoreCase))
            {
                AdditionalBonusContainer.SetActive(true);
                var activeSum = isUSD ? AdditionalSumBucks.GetComponent<UILabel>() : AdditionalSumRub.GetComponent<UILabel>();
                // The sum is written as a plain integer, without money formatting.
                activeSum.text = sum.ToString();
            }
        }
        else
        {
            PopupManager.Close("BonusPopupTemplate");
        }
    }

    /// <summary>
    /// PayType is matched lowercased; any value other than qiwi or mk selects CreditCard.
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

        if (EventMessenger.Instance.IsEventExist("cashIn_bonusPopupClosed"))
        {
            EventMessenger.Instance.Broadcast<int>("cashIn_bonusPopupClosed", sum);
        }

        PopupManager.Close("BonusPopupTemplate");
    }

    /// <summary>
    /// Counts down once per second starting at leftSeconds−1, taking hours from TotalHours. So 3661
    /// seconds first shows 01:01:00, and 90000 first shows 24:59:59.
    /// </summary>
    IEnumerator RemainingTimeCountdown(int leftSeconds)
    {
        while (leftSeconds > 0)
        {
            leftSeconds--;
            TimeSpan remainingTime = TimeSpan.FromSeconds(leftSeconds);

            HoursLabel.text = string.Format("{0:00}", (int)remainingTime.TotalHours);
            MinutesLabel.text = string.Format("{0:00}", remainingTime.Minutes);
            SecondsLabel.text = string.Format("{0:00}", remainingTime.Seconds);

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Clears the BonusInfo's image and URL; Start closes the popup whenever Image is null.
    /// </summary>
    void OnDestroy()
    {
        bonusInfo.Image = null;
        bonusInfo.Url = null;
    }
}
