/*
 * Drives the splash-screen loader through its offline start, its online register-and-login path,
 * server-side game mode and skin checks, login fallbacks and ban or access-denied dialogs. Private
 * loader steps are run one at a time by name through reflection, each with a callback that
 * increments a counter, so a test waits on the counter to know the step finished. The test server
 * records each request as "METHOD /path", and Take returns and clears that record so each check
 * sees only the requests since the last one. A separate test covers the registration popup's
 * agreement checkbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnitySlot;
using Xunit;

/// <summary>The startup loader's offline branch and online steps, and the agreement checkbox.</summary>
public class StartTests : TestBase
{
    /// <summary>
    /// Set by Loader; every Call runs against this instance.
    /// </summary>
    private PrepareApplication prepare;
    /// <summary>
    /// The progress bar under the loader's iOS root, read for SceneLoadProgress.
    /// </summary>
    private LoadingProgressBar bar;

    private void Loader (bool start)
    {
        prepare = Splash (start);
        bar = prepare.iOS.GetComponentInChildren<LoadingProgressBar> ();
    }

    /// <summary>
    /// The flags are set after Loader, so they replace whatever the splash set up and the online
    /// steps run in real mode.
    /// </summary>
    private void Online ()
    {
        Loader (false);
        Session.IsOfflineMode = false;
        Session.IsRealMode = true;
    }

    /// <summary>
    /// Only non-public instance methods are found; an exception thrown inside one reaches the test
    /// wrapped in TargetInvocationException.
    /// </summary>
    private void Call (string method, params object[] args)
    {
        typeof (PrepareApplication).GetMethod (method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke (prepare, args);
    }

    private static string SceneName ()
    {
        return SceneManager.GetActiveScene ().name;
    }

    /// <summary>
    /// Copies before clearing, so the returned list keeps the requests made up to this point.
    /// </summary>
    private List<string> Take ()
    {
        var list = Server.Requests.ToList ();
        Server.Requests.Clear ();
        return list;
    }

    /// <summary>The agreement box enables/disables Continue; accepted terms force it on.</summary>
    [Fact]
    public void AgreementCheckboxDrivesContinueButton ()
    {
        var popup = Add<RegistrationPopupController> ("RegistrationPopup");
        var p = popup.gameObject;
        popup.EmailInput = Add<UIInput> ("Email", p);
        popup.TitleLocalize = Add<UILocalize> ("Title", p);
        popup.MainTextLocalize = Add<UILocalize> ("Text", p);
        popup.ContinueBtn = Add<UIButton> ("Continue", p);
        popup.AcceptAgreementCheckbox = Add<UIToggle> ("Agreement", p);
        Engine.Run (1);
        // Continue starts disabled until the box is ticked.
        Assert.False (popup.ContinueBtn.isEnabled);
        popup.AcceptAgreementCheckbox.value = true;
        Assert.True (popup.ContinueBtn.isEnabled);
        popup.AcceptAgreementCheckbox.value = false;
        Assert.False (popup.ContinueBtn.isEnabled);
        // Once the agreement counts as accepted, unticking is undone and Continue stays enabled.
        Session.IsAcceptAgreement = true;
        popup.AcceptAgreementCheckbox.value = true;
        popup.AcceptAgreementCheckbox.value = false;
        Assert.True (popup.AcceptAgreementCheckbox.value);
        Assert.True (popup.ContinueBtn.isEnabled);
    }

    /// <summary>Server time saved, kept offline, bar filled, demo slot opened; no network skips /time.</summary>
    [Fact]
    public void OfflineStartOpensDemoSlot ()
    {
        StartServer ();
        // Two slots are seeded; the loader replaces the list with three, each with its version
        // data and size.
        Session.SlotList = new List<SlotInfo> { new SlotInfo { Id = "sweetlife" }, new SlotInfo { Id = "fruit" } };
        Loader (true);
        Until (() => SceneName () != "SplashScreen");
        Assert.Equal ("SlotmenuDemo", SceneName ());
        Assert.Equal (new[] { "GET /time" }, Take ());
        // The saved server timestamp must fall within the last minute.
        Assert.InRange (GamePrefs.GetLong ("ServerTimestamp", 0L), DateTimeOffset.UtcNow.ToUnixTimeSeconds () - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds ());
        Assert.True (Session.IsOfflineMode && !Session.IsRealMode && Session.IsFun);
        Assert.Equal ("English", Localization.language);
        Assert.True (NotificationCenter.Instance.IsRegistered);
        Assert.Contains ("Product list received => coins_100,coins_500,coins_1000", Engine.Log);
        var slots = Session.SlotList;
        Assert.Equal ("sweetlife:0>1:True:24117248 fruit:1>1:False:18874368 pirates:1>1:False:20971520",
            string.Join (" ", slots.Select (s => s.Id + ":" + s.Version + ">" + s.NewVersion + ":" + s.UpdateSlot + ":" + s.SlotSize)));
        Assert.Equal (1f, bar.SceneLoadProgress);
        Assert.Equal ("sweetlife", GamePrefs.GetString ("selectedSlot"));
        // Offline storage has been set up for the selected slot, so spin data is available.
        Assert.NotNull (OfflineModeStorage.GetSpinData (false, 19));

        // Without network the loader makes no request at all and switches to offline even though
        // offline mode was cleared.
        AndroidDevice.NetworkAvailable = false;
        Session.IsOfflineMode = false;
        Loader (true);
        Until (() => SceneName () == "SlotmenuDemo");
        Assert.Empty (Take ());
        Assert.True (Session.IsOfflineMode);
    }

    /// <summary>Online StartLoad loads properties and terms, goes Russian, registers and opens the gamehall, which loads the player.</summary>
    [Fact]
    public void OnlineStartRegistersAndOpensGamehall ()
    {
        StartServer ();
        Engine.RegisterScene ("Gamehall", () => Add<GameHallController> ("UI Root (2D)"));
        Online ();
        Call ("StartLoad");
        Until (() => SceneName () == "Gamehall");
        Until (() => TopBar.Instance.ShownLogin == Server.Users[0].FakeName);
        // Fast login and login fail for a new device, so it registers, then loads user info,
        // bonuses and cashier settings three times.
        Assert.Equal (new[] { "GET /properties/com_example_slots-and.properties", "GET /terms/1.csv", "POST /user/fastlogin", "POST /user/login", "POST /user/register",
            "POST /user/info", "POST /user/bonuses", "POST /cashier/settings", "POST /cashier/settings", "POST /cashier/settings" }, Take ());
        Assert.True (Session.AutoTermsEnabled);
        Assert.Equal ("1", Session.TermsVersion);
        Assert.Equal ("Russian", Localization.language);
        // The title comes from the downloaded terms file, loaded in the Russian language.
        Assert.Equal ("Правила v1", Localization.Get ("terms_title"));
        Assert.True (prepare.appsFlyerController.enabled);
        // Registration saves the user's FKey as the stored credential.
        Assert.Equal (Server.Users[0].FKey, GamePrefs.GetString ("credential"));
        Assert.Equal (3, Session.SlotList.Count);
        Assert.True (Session.CashierSettingsDictionary.ContainsKey ("mk") && Session.UserBonuses != null && Session.UserData.Level != null);
    }

    /// <summary>The full bar holds the gamehall back until the user is logged in.</summary>
    [Fact]
    public void GamehallWaitsForLogin ()
    {
        Engine.RegisterScene ("Gamehall", () => Child ("UI Root (2D)"));
        Online ();
        // LoadSlots fills the bar but waits; even after 300 steps the splash remains until
        // Session.IsLoggedIn is set.
        Call ("LoadSlots");
        Engine.Run (300);
        Assert.Equal ("SplashScreen", SceneName ());
        Assert.Equal (1f, bar.SceneLoadProgress);
        Session.IsLoggedIn = true;
        // Once logged in, the gamehall must load within the bound of 5.
        Until (() => SceneName () == "Gamehall", 5);
    }

    /// <summary>Game mode from the settings file (real, demo, download error); skin switches to demo; a skin error goes on.</summary>
    [Fact]
    public void GameModeAndSkinFollowServer ()
    {
        StartServer ();
        Online ();
        var done = 0;
        // Each loader step calls next once when done, so done counts finished steps.
        Action next = () => done++;
        Call ("CheckLocalizationGameMode", next);
        Until (() => done == 1);
        Assert.True (Session.IsRealMode && !Session.IsOfflineMode);
        // With the server reporting demo mode the loader switches to offline.
        Server.RealMode = false;
        Call ("CheckLocalizationGameMode", next);
        Until (() => done == 2);
        Assert.True (!Session.IsRealMode && Session.IsOfflineMode);
        Server.RealMode = true;
        var url = Environment.GetEnvironmentVariable ("GAME_SERVER_URL");
        // Without a server URL the settings download fails, which also falls back to demo.
        Environment.SetEnvironmentVariable ("GAME_SERVER_URL", null);
        Call ("CheckLocalizationGameMode", next);
        Until (() => done == 3);
        Assert.True (!Session.IsRealMode && Session.IsOfflineMode);
        Environment.SetEnvironmentVariable ("GAME_SERVER_URL", url);
        Take ();

        // In demo mode GetSkin calls next at once, without a request.
        Call ("GetSkin", next);
        Assert.Equal (4, done);
        Assert.Empty (Take ());
        Session.IsRealMode = true;
        // A server reporting a different origin switches the session back to demo.
        Server.Origin = false;
        Call ("GetSkin", next);
        Until (() => done == 5);
        Assert.True (!Session.IsRealMode && Session.IsOfflineMode);
        Session.IsRealMode = true;
        // A failed skin request still calls next, so startup goes on.
        Environment.SetEnvironmentVariable ("GAME_SERVER_URL", null);
        Call ("GetSkin", next);
        Until (() => done == 6);
    }

    /// <summary>Saved fast key logs in fast; bad key falls back to login; wrong password opens restore.</summary>
    [Fact]
    public void LoginFallsBackFromFastLogin ()
    {
        StartServer ();
        Engine.RegisterPrefab ("PasswordRestorePopup", () => new GameObject ("PasswordRestorePopup"));
        Online ();
        var ok = 0;
        Call ("Register", (Action) (() => ok++));
        Until (() => ok == 1);
        Take ();
        // The second callback adds 10, so any fallback would show in ok; only fast login is sent.
        Call ("FastLogin", (Action) (() => ok++), (Action) (() => ok += 10));
        Until (() => ok == 2);
        Assert.Equal (new[] { "POST /user/fastlogin" }, Take ());

        GamePrefs.Add ("credential", "bad");
        // A bad fast key runs the failure callback, which here chains Login; login stores the FKey
        // again in place of the bad one.
        Call ("FastLogin", (Action) (() => ok++), (Action) (() => Call ("Login", (Action) (() => ok++))));
        Until (() => ok == 3);
        Assert.Equal (new[] { "POST /user/fastlogin", "POST /user/login" }, Take ());
        Assert.Equal (Server.Users[0].FKey, GamePrefs.GetString ("credential"));

        // A wrong saved password opens the restore popup without calling the success callback, so
        // ok stays 3.
        GamePrefs.Add ("credentialPassword", "wrong");
        Call ("Login", (Action) (() => ok++));
        Until (() => PopupManager.IsPopupOpened ("PasswordRestorePopup"));
        Assert.Equal (3, ok);
    }

    /// <summary>banned: ban dialog, Close quits; access_denied: error dialog, OK re-runs Init.</summary>
    [Fact]
    public void BannedAndAccessDeniedReachTheirDialogs ()
    {
        StartServer ();
        Online ();
        var ok = 0;
        Call ("Register", (Action) (() => ok++));
        Until (() => ok == 1);
        Server.Users[0].Banned = true;
        Server.Users[0].BanReason = "cheating";
        // A ban yields a dialog whose message is BanMessage formatted with the reason.
        Call ("FastLogin", (Action) (() => ok++), (Action) (() => ok++));
        Until (() => NativeDialogs.Instance.Current != null);
        Assert.Equal (Constants.BanTitle, NativeDialogs.Instance.Current.Title);
        Assert.Equal (string.Format (Constants.BanMessage, "cheating"), NativeDialogs.Instance.Current.Message);
        // Close on the ban dialog asks the engine to quit.
        Press (Constants.DialogCloseButton);
        Assert.True (Engine.QuitRequested);

        Server.Users[0].Banned = false;
        Server.Users[0].AccessDenied = true;
        Call ("FastLogin", (Action) (() => ok++), (Action) (() => ok++));
        Until (() => NativeDialogs.Instance.Current != null);
        Assert.Equal (Constants.TitleError, NativeDialogs.Instance.Current.Title);
        Assert.Equal ("Access is denied for your account", NativeDialogs.Instance.Current.Message);
        // OK re-runs startup, which ends in the demo slot; neither login callback ran, so ok stays
        // 1.
        Press (Constants.DialogOkayButton);
        Until (() => SceneName () == "SlotmenuDemo");
        Assert.Equal (1, ok);
        Assert.Contains ("CheckDomains => True", Engine.Log);
    }
}
