/// <summary>
/// Records the tapped bonus and the list origin in the session for BonusPopupController.Init,
/// closes the bonus list, then reopens the cashbox popup afresh.
/// </summary>
public class BonusListItemController : BaseController
{
    public void OpenBonus(string sysName)
    {
        session.IsFromBonusList = true;
        session.TappedLocalNotificationSysName = sysName;

        PopupManager.Close("BonusListPopup");

        if (PopupManager.IsPopupOpened("CashboxPopup"))
        {
            PopupManager.Close("CashboxPopup");
        }
        PopupManager.Open("CashboxPopup");
    }
}
