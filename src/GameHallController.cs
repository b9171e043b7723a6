/// <summary>
/// Controller of the real-mode game hall, on "UI Root (2D)" of the Gamehall scene. When the hall
/// starts, and when Reconnect re-runs Init, a logged-out session logs in again as the loader does;
/// then the player's data, bonuses and cashier settings are loaded and the top bar redrawn.
/// </summary>
public class GameHallController : BaseController
{
    void Start()
    {
        Init();
    }

    public override void Init()
    {
        base.Init();
        if (session.IsLoggedIn)
        {
            LoadUserData();
        }
        else
        {
            FastLogin(LoadUserData, () => Login(LoadUserData));
        }
    }

    private void LoadUserData()
    {
        ServerHelper.LoadUserData(() => ServerHelper.GetBonuses(() =>
            ServerHelper.GetCashierSettings("cc", () => ServerHelper.GetCashierSettings("qiwi", () =>
                ServerHelper.GetCashierSettings("mk", () => TopBar.Instance.Refresh())))));
    }
}
