using Core.Server;

/// <summary>
/// The bar over every screen with the balance and the player's login and e-mail; it keeps what
/// it shows.
/// </summary>
public class TopBar
{
    public static TopBar Instance { get; private set; } = new TopBar();

    public double ShownBalance { get; private set; }
    public string ShownLogin { get; private set; }
    public string ShownEmail { get; private set; }

    /// <summary>
    /// Shows the given balance, which may differ from the session's (a bonus not yet added).
    /// </summary>
    public void UpdateBalance(double balance, bool animate)
    {
        ShownBalance = balance;
        LogUtil.D(this, string.Format("Balance {0}", StringUtil.FormatMoney(balance, true)));
    }

    /// <summary>
    /// Redraws balance, login and e-mail from the session.
    /// </summary>
    public void Refresh(bool animate = false)
    {
        var session = SessionData.Instance;
        var profile = session.UserData.Profile;
        ShownLogin = profile != null ? profile.FakeName : null;
        ShownEmail = profile != null && profile.UserContact != null ? profile.UserContact.Email : null;
        UpdateBalance(session.Balance, animate);
        LogUtil.D(this, string.Format("Login {0}, e-mail {1}", ShownLogin, ShownEmail));
    }
}
