/*
 * Shows the bonus the session reports as just received, with its title in the localized text and
 * its formatted sum. It then clears the bonus from the session so it is shown only once.
 */
using Core.Server;
using UnityEngine;

public class GetBonusPopupController : MonoBehaviour
{
    public UILabel textLabel;
    public UILabel sumLabel;

    private double ReceivedBonus = 0;
    private double FakeBalance = 0;

    private string SysName;

    void Start()
    {
        SessionData session = SessionData.Instance;
        SysName = session.ReceivedBonus.SysName;
        LogUtil.D("[GetBonusPopupController] sys name => " + SysName);

        if (IsChargeAfterClosing())
        {
            ReceivedBonus = session.ReceivedBonus.Sum.Value;
            // Shows the balance without this game's winnings and the bonus, for example 1000 - 200
            // - 50 = 750; Close adds the bonus back, giving 800.
            FakeBalance = session.TempUserBalance - UnitySlot.GameState.CurrentGame.TotalWinScore - ReceivedBonus;
            TopBar.Instance.UpdateBalance(FakeBalance, false);
        }

        textLabel.text = string.Format(Localization.Get("popup_get_bonus_text"), session.ReceivedBonus.Title);
        sumLabel.text = StringUtil.FormatMoney(session.ReceivedBonus.Sum.Value, true);
        session.ReceivedBonus = null;
    }

    public void Close()
    {
        if (IsChargeAfterClosing())
        {
            TopBar.Instance.UpdateBalance(FakeBalance + ReceivedBonus, true);
        }
        PopupManager.Close("GetBonusPopup");
    }

    private bool IsChargeAfterClosing()
    {
        return false;
    }
}
