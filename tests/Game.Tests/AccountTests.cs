/*
 * These tests run account flows through the simulated engine against the test game server and
 * check what ends up stored. They build scene objects with Add and Child, register pop-up builders
 * through Popups, open the pop-ups with PopupManager, then advance frames with Engine.Run or Until
 * before asserting. Results are read back from the server's record for this device (Me), from
 * request counts (Count), from PlayerPrefs and GamePrefs, from Session flags, and from toasts and
 * Engine.Log. Server users are changed only under Server.Lock, and so is the request list that
 * Count reads.
 */
using System;
using System.Linq;
using System.Reflection;
using Analytics;
using BestHTTP.Cookies;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnitySlot;
using Xunit;

/// <summary>Attribution, reconnect, registration pop-up, password restore and the debug domain chooser.</summary>
public class AccountTests : TestBase
{
    /// <summary>
    /// ReturnFreeSpinValueBeforeDisconnect is private and takes no arguments, so it can be reached
    /// only by name, as SendMessage does. Returned counts those calls, and
    /// ReconnectInSlotEndsRoundAndReturnsFreeSpins puts this component beside SlotController to see
    /// whether reconnect reaches it.
    /// </summary>
    public class FreeSpins : MonoBehaviour
    {
        public int Returned;

        void ReturnFreeSpinValueBeforeDisconnect ()
        {
            Returned++;
        }
    }

    /// <summary>
    /// The user is looked up by Session.DeviceIdentifier, so the record follows the device, not the
    /// login. After Server.Users is cleared, the lookup finds this device again only once a new
    /// login has registered it.
    /// </summary>
    private GameServer.User Me ()
    {
        return Server.FindUser (Session.DeviceIdentifier);
    }

    /// <summary>
    /// The argument is compared with whole request lines such as "POST /user/referrer", so a
    /// partial path never matches.
    /// </summary>
    private int Count (string request)
    {
        lock (Server.Lock)
            return Server.Requests.Count (r => r == request);
    }

    private static T Find<T> (string name) where T : Component
    {
        return GameObject.Find (name).GetComponent<T> ();
    }

    private static string Conversion (string status, string campaign, string clickId)
    {
        return "{'af_status':'" + status + "','campaign':'" + Convert.ToBase64String (System.Text.Encoding.UTF8.GetBytes (campaign)) + "','clickid':'" + clickId + "'}";
    }

    /// <summary>
    /// This calls BaseController's non-public instance method Login on a new GameHallControllerDemo
    /// by reflection, passing a callback that sets done, and then hands that flag to Until. If
    /// Login is renamed or its parameters change, GetMethod returns null or Invoke throws, and
    /// every test using this helper fails.
    /// </summary>
    private static void LoginChain ()
    {
        var done = false;
        var controller = Add<GameHallControllerDemo> ("Controller");
        typeof (BaseController).GetMethod ("Login", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (controller, new object[] { (Action) (() => done = true) });
        Until (() => done);
    }

    /// <summary>
    /// A UILabel is put on the same object so tests can read the localized text through
    /// GetComponent&lt;UILabel&gt;, as RegistrationFromSettingsChangesEmail does.
    /// </summary>
    private static UILocalize Localized (string name, GameObject parent)
    {
        var localize = Add<UILocalize> (name, parent);
        localize.gameObject.AddComponent<UILabel> ();
        return localize;
    }

    /// <summary>
    /// This registers the builders that PopupManager.Open uses for the three pop-ups, wiring each
    /// controller's fields to child objects. The object names given to Add must match those that
    /// Find later looks for.
    /// </summary>
    private static void Popups ()
    {
        Engine.RegisterPrefab ("RegistrationPopup", () =>
        {
            var p = Add<RegistrationPopupController> ("RegistrationPopup");
            var g = p.gameObject;
            p.EmailInput = Add<UIInput> ("Email", g);
            p.TitleLocalize = Localized ("Title", g);
            p.MainTextLocalize = Localized ("Text", g);
            p.ContinueBtn = Add<UIButton> ("Continue", g);
            p.AcceptAgreementCheckbox = Add<UIToggle> ("Agreement", g);
            return g;
        });
        Engine.RegisterPrefab ("PasswordRestorePopup", () =>
        {
            var p = Add<PasswordRestorePopupController> ("PasswordRestorePopup");
            p.PasswordInput = Add<UIInput> ("Password", p.gameObject);
            p.EmailLabel = Add<UILabel> ("Email", p.gameObject);
            p.CloseBtn = Child ("Close", p.gameObject);
            return p.gameObject;
        });
        Engine.RegisterPrefab ("LostConnection", () =>
        {
            var r = Add<Reconnect> ("LostConnection");
            r.PopupContainer = Child ("Container", r.gameObject);
            return r.gameObject;
        });
    }

    /// <summary>
    /// Popups runs again on each call, so a test that reconnects twice registers the same builders
    /// twice. Unlike OpenRegistration and OpenRestore, no frame runs between Open and Find.
    /// </summary>
    private static Reconnect LostConnection ()
    {
        Popups ();
        PopupManager.Open ("LostConnection");
        return Find<Reconnect> ("LostConnection");
    }

    /// <summary>
    /// The caller must run Popups first. The type is set before Open so the pop-up is built for it.
    /// One frame then runs before the controller is returned, so the tests read its texts after
    /// that frame.
    /// </summary>
    private RegistrationPopupController OpenRegistration (RegistrationType type)
    {
        Session.RegistrationPopupType = type;
        PopupManager.Open ("RegistrationPopup");
        Engine.Run (1);
        return Find<RegistrationPopupController> ("RegistrationPopup");
    }

    private static PasswordRestorePopupController OpenRestore ()
    {
        Popups ();
        PopupManager.Open ("PasswordRestorePopup");
        Engine.Run (1);
        return Find<PasswordRestorePopupController> ("PasswordRestorePopup");
    }

    /// <summary>
    /// The chooser gets two popup lists and three inputs, then one frame runs. The tests read the
    /// lists' items and values only after that frame.
    /// </summary>
    private static DomainChooser Chooser ()
    {
        var c = Add<DomainChooser> ("DomainChooser");
        var g = c.gameObject;
        c.DomainsList = Add<UIPopupList> ("Domains", g);
        c.NewDomainInput = Add<UIInput> ("NewDomain", g);
        c.StaticDomainsList = Add<UIPopupList> ("StaticDomains", g);
        c.StaticNewDomainInput = Add<UIInput> ("NewStaticDomain", g);
        c.TrackIdInput = Add<UIInput> ("TrackId", g);
        Engine.Run (1);
        return c;
    }

    /// <summary>A paid install's click id reaches the server and prefs, then Register.</summary>
    [Fact]
    public void ConversionDataSendsClickIdAndRegisterCarriesIt ()
    {
        StartServer ();
        Register ();
        var af = Add<AppsFlyerController> ("AppsFlyerTrackerCallbacks");
        Engine.Run (1);
        // The conversion data is sent by name through SendMessage, while ConversionDataBranches
        // calls didReceiveConversionData directly.
        af.gameObject.SendMessage ("didReceiveConversionData", Conversion ("Non-organic", "partner1", "c-77"));
        // Both flags turning false marks the end of the sending, and the asserts after it check
        // the server and prefs.
        Until (() => !Session.CanChangeReferrer && !Session.CanChangeTransactionId);
        Assert.True (Me ().ReferralIsTransactionId);
        Assert.Equal ("c-77", Me ().TransactionId);
        Assert.Equal ("c-77", PlayerPrefs.GetString ("googleReferrer"));
        Assert.Equal ("c-77", PlayerPrefs.GetString ("realTransactionId"));

        // Clearing the server users makes LoginChain register this device again. The checks after
        // it therefore show that the stored click id is sent with the new registration.
        lock (Server.Lock)
            Server.Users.Clear ();
        LoginChain ();
        Assert.Equal ("c-77", Me ().Referral);
        Assert.Equal ("c-77", Me ().TransactionId);
        Assert.False (Session.CanChangeReferrer || Session.CanChangeTransactionId);
    }

    /// <summary>Organic data changes nothing, "{clickid}" is missing, the partner sends no click id, failures retry four times.</summary>
    [Fact]
    public void ConversionDataBranches ()
    {
        StartServer ();
        var af = Add<AppsFlyerController> ("AppsFlyerTrackerCallbacks");
        Engine.Run (1);
        af.didReceiveConversionData (Conversion ("Organic", "partner1", "c-1"));
        // Two hundred frames give any send or retry time to happen before the zero request count
        // is checked.
        Engine.Run (200);
        Assert.False (Session.CanChangeReferrer || Session.CanChangeTransactionId);
        Assert.Equal (0, Count ("POST /user/referrer") + Count ("POST /user/transaction"));
        LoginChain ();
        Assert.Equal ("organic", Me ().Referral);
        Assert.True (Session.CanChangeReferrer && Session.CanChangeTransactionId);

        // The "{CLICKID}" placeholder counts as no click id. The transaction flag is already false
        // before any frame runs, and only the campaign name becomes the referrer.
        af.didReceiveConversionData (Conversion ("Non-organic", "partner1", "{CLICKID}"));
        Assert.False (Session.CanChangeTransactionId);
        Until (() => !Session.CanChangeReferrer);
        Assert.Equal ("partner1", Me ().Referral);
        Assert.False (Me ().ReferralIsTransactionId);
        Assert.Equal ("partner1", PlayerPrefs.GetString ("googleReferrer"));
        Assert.False (PlayerPrefs.HasKey ("realTransactionId"));
        Assert.Equal (0, Count ("POST /user/transaction"));
        // These frames let the previous send finish before the next conversion arrives.
        Engine.Run (200);
        // For samplepartner, the click id itself becomes the referral, and still no transaction
        // request is sent.
        af.didReceiveConversionData (Conversion ("Non-organic", "samplepartner", "c-5"));
        Until (() => !Session.CanChangeReferrer && !Session.CanChangeTransactionId);
        Assert.Equal ("c-5", Me ().Referral);
        Assert.Equal (0, Count ("POST /user/transaction"));
        Engine.Run (200);

        // After the cookies are cleared the next requests fail. Referrer requests reach six, the
        // two earlier successes plus four attempts, transaction requests reach four, and both
        // flags return to true.
        CookieJar.Clear ();
        af.didReceiveConversionData (Conversion ("Non-organic", "partner2", "c-9"));
        Engine.Run (900);
        Assert.Equal (6, Count ("POST /user/referrer"));
        Assert.Equal (4, Count ("POST /user/transaction"));
        Assert.True (Session.CanChangeReferrer && Session.CanChangeTransactionId);
    }

    /// <summary>In the game hall the reconnect pop-up logs out, waits 3.5 s, pings and re-runs Init, which logs in again.</summary>
    [Fact]
    public void ReconnectInGamehallPingsAndRerunsInit ()
    {
        StartServer ();
        Hall ();
        Assert.Equal (1, Count ("POST /user/register"));
        // IsError is set here so the later assert shows that the reconnect clears it.
        GameState.CurrentGame.IsError = true;
        // The log is cleared so that Assert.Single sees only the CheckDomains line from this
        // reconnect.
        Engine.Log.Clear ();
        var reconnect = LostConnection ();
        reconnect.TryReconnect ();
        Assert.False (Session.IsLoggedIn);
        Assert.True (PopupManager.IsPopupOpened ("SystemPopup"));
        Assert.False (reconnect.PopupContainer.activeSelf);
        // With targetFrameRate unset, the stub runs 30 frames per second, so 90 frames are 3 s.
        // That is still short of the 3.5 s wait, so no ping has been sent yet.
        Engine.Run (90);
        Assert.Equal (0, Server.Pings);
        Until (() => !PopupManager.IsPopupOpened ("LostConnection"));
        Assert.Equal (1, Server.Pings);
        Assert.False (GameState.CurrentGame.IsError);
        Assert.Single (Engine.Log, "CheckDomains => True");
        // fastlogin and info are each counted twice, once for the login during Hall and once for
        // the login from the re-run Init.
        Until (() => Count ("POST /cashier/settings") == 6);
        Assert.True (Session.IsLoggedIn && Count ("POST /user/fastlogin") == 2 && Count ("POST /user/info") == 2);
    }

    /// <summary>On the splash screen a reconnect restarts the loader.</summary>
    [Fact]
    public void ReconnectOnSplashRestartsLoader ()
    {
        StartServer ();
        Splash (false);
        Engine.Run (1);
        LostConnection ().TryReconnect ();
        Until (() => SceneManager.GetActiveScene ().name == "SlotmenuDemo");
        Assert.Equal (1, Server.Pings);
        Assert.True (Session.IsFun);
    }

    /// <summary>Network off or server down shows the pop-up again; then the demo hall reconnects.</summary>
    [Fact]
    public void ReconnectShowsPopupAgainWhileOffline ()
    {
        // StartServer is not called yet, so the first two attempts run with no server.
        Scene ("GamehallDemo", () => Add<GameHallControllerDemo> ("UI Root (2D)"));
        Engine.Run (1);
        var reconnect = LostConnection ();
        // With the network off, the container comes back and no /ping line appears in the log at
        // all.
        AndroidDevice.NetworkAvailable = false;
        reconnect.TryReconnect ();
        Until (() => reconnect.PopupContainer.activeSelf);
        Assert.DoesNotContain (Engine.Log, l => l.Contains ("/ping"));

        // With the network on but still no server, a ping is attempted and logged, but it fails.
        // The container returns and no SystemPopup is left open.
        AndroidDevice.NetworkAvailable = true;
        reconnect.TryReconnect ();
        Until (() => reconnect.PopupContainer.activeSelf);
        Assert.Contains (Engine.Log, l => l.Contains ("/ping"));
        Assert.False (PopupManager.IsPopupOpened ("SystemPopup"));

        StartServer ();
        reconnect.TryReconnect ();
        Until (() => !PopupManager.IsPopupOpened ("LostConnection"));
        // Pings is 1 because the earlier ping was sent before the server was started.
        Assert.Equal (1, Server.Pings);
    }

    /// <summary>A slot round ends in error, risk ends, free spins return only with no request sent.</summary>
    [Fact]
    public void ReconnectInSlotEndsRoundAndReturnsFreeSpins ()
    {
        StartServer ();
        SlotController slot = null;
        FreeSpins spins = null;
        Scene ("Slotmenu", () =>
        {
            // The slot and the FreeSpins receiver share one object tagged SlotMenuGameContainer,
            // and the asserts below show that reconnect reaches both.
            var container = Child ("Game");
            container.tag = "SlotMenuGameContainer";
            slot = container.AddComponent<SlotController> ();
            spins = container.AddComponent<FreeSpins> ();
        });
        Engine.Run (1);
        // Putting the slot in Risk means reconnect has to end the risk game and set the slot back
        // to Idle.
        slot.slotState = SlotGameState.Risk;
        LostConnection ().TryReconnect ();
        Assert.True (GameState.CurrentGame.IsDone && GameState.CurrentGame.IsError);
        Assert.Equal (SlotGameState.Idle, slot.slotState);
        Assert.Contains (Engine.Log, l => l.EndsWith ("Risk game ended"));
        Assert.Equal (1, spins.Returned);
        Until (() => !PopupManager.IsPopupOpened ("LostConnection"));
        Assert.False (GameState.CurrentGame.IsError);

        // With a request already marked as sent, the second reconnect leaves Returned at 1, and
        // the pop-up still closes after a second ping.
        Session.IsRequestSended = true;
        LostConnection ().TryReconnect ();
        Assert.Equal (1, spins.Returned);
        Until (() => !PopupManager.IsPopupOpened ("LostConnection"));
        Assert.Equal (2, Server.Pings);
    }

    /// <summary>From settings, the chosen e-mail is saved on the server and the settings label follows.</summary>
    [Fact]
    public void RegistrationFromSettingsChangesEmail ()
    {
        StartServer ();
        Register ();
        Popups ();
        NGUIText.rectWidth = 0;
        var holder = Child ("Setting");
        // The settings holder is inactive, yet ShowEmailPopup still opens the pop-up, and at the
        // end EmailLabel still gets the address.
        holder.SetActive (false);
        var settings = holder.AddComponent<SettingsController> ();
        settings.EmailLabel = Add<UILabel> ("Email", holder);
        settings.ShowEmailPopup ();
        Engine.Run (1);
        var popup = Find<RegistrationPopupController> ("RegistrationPopup");
        Assert.Equal ("Enter your e-mail to save your profile.", popup.MainTextLocalize.GetComponent<UILabel> ().text);
        // ChooserEmail is the address the native chooser returns, and two frames let it reach
        // EmailInput.
        AndroidDevice.ChooserEmail = "me@mail.example";
        popup.ShowNativeInput ();
        Engine.Run (2);
        Assert.Equal ("me@mail.example", popup.EmailInput.value);
        popup.ContinueRegistration ();
        Until (() => settings.EmailLabel.text == "me@mail.example");
        Assert.Equal ("me@mail.example", Me ().Email);
        Assert.True (Session.IsAcceptAgreement);
        Assert.Equal ("me@mail.example", TopBar.Instance.ShownEmail);
    }

    /// <summary>Keys by type, dismissed chooser, invalid / taken e-mail and a failed request.</summary>
    [Fact]
    public void RegistrationBranches ()
    {
        StartServer ();
        Register ();
        lock (Server.Lock)
            Server.Users.Add (new GameServer.User { Login = "other", Udid = "other-device", Email = "taken@mail.example", Password = "x" });
        Popups ();
        // The Support type gets its own text key, while Billing gets the plain key and the
        // "Registration" title.
        Assert.Equal ("popup_registration_support_text", OpenRegistration (RegistrationType.Support).MainTextLocalize.key);
        PopupManager.CloseAllPopups ();
        Engine.Run (1);
        var popup = OpenRegistration (RegistrationType.Billing);
        Assert.Equal ("Registration", popup.TitleLocalize.GetComponent<UILabel> ().text);
        Assert.Equal ("popup_registration_text", popup.MainTextLocalize.key);

        popup.EmailInput.value = "bad-address";
        // With an empty chooser answer and an invalid address, ContinueRegistration only shows the
        // e-mail error toast, and no POST /user/email is sent.
        AndroidDevice.ChooserEmail = "";
        popup.ShowNativeInput ();
        Engine.Run (2);
        popup.ContinueRegistration ();
        Engine.Run (2);
        Assert.Equal (Constants.EmailFieldError, AndroidDevice.Toasts.Last ());
        Assert.Equal (0, Count ("POST /user/email"));

        popup.EmailInput.value = "taken@mail.example";
        popup.ContinueRegistration ();
        Until (() => PopupManager.IsPopupOpened ("PasswordRestorePopup"));
        Engine.Run (1);
        Assert.Equal ("[taken@mail.example]", Find<PasswordRestorePopupController> ("PasswordRestorePopup").EmailLabel.text);

        // After the cookies are cleared, registration with a free address fails and ends in the
        // default error toast.
        CookieJar.Clear ();
        popup.EmailInput.value = "free@mail.example";
        popup.ContinueRegistration ();
        Until (() => AndroidDevice.Toasts.Contains (Constants.DefaultErrorMessage));
    }

    /// <summary>Restore sends a new password by e-mail; entering it logs in and loads the user.</summary>
    [Fact]
    public void PasswordRestoreSendsPasswordAndLogsIn ()
    {
        StartServer ();
        Register ();
        lock (Server.Lock)
            Me ().Email = "me@mail.example";
        Session.TempUserEmail = "me@mail.example";
        var popup = OpenRestore ();
        Assert.Equal ("[me@mail.example]", popup.EmailLabel.text);
        Assert.True (popup.CloseBtn.activeSelf);
        popup.RestorePassword ();
        Until (() => AndroidDevice.Toasts.Contains (Constants.RestorePasswordMessage));
        // Single requires that exactly one password was sent. Its contact is the e-mail, and its
        // password is typed into the prompt below.
        var sent = Server.SentPasswords.Single ();
        Assert.Equal ("me@mail.example", sent.Contact);

        popup.ShowNativeInput ();
        Assert.True (NativeDialogs.Instance.Current.IsSecure);
        // The password is typed with spaces around it, and the later assert on credentialPassword
        // shows that the stored value has no spaces, so the answer is trimmed.
        Press (Constants.DialogOkayButton, " " + sent.Password + " ");
        popup.SetPassword ();
        Until (() => TopBar.Instance.ShownLogin == Me ().FakeName);
        Assert.True (Session.IsLoggedIn && Session.IsAcceptAgreement && Session.ReopenRestorePopup);
        Assert.NotNull (Session.UserBonuses);
        Assert.Equal (sent.Password, GamePrefs.GetString ("credentialPassword"));
        Assert.False (PopupManager.IsPopupOpened ("PasswordRestorePopup") || PopupManager.IsPopupOpened ("SystemPopup"));
    }

    /// <summary>No contact, an empty prompt answer, a wrong password reopening the pop-up.</summary>
    [Fact]
    public void PasswordRestoreErrorsAndWrongPassword ()
    {
        StartServer ();
        Register ();
        var popup = OpenRestore ();
        // With no e-mail on record, the label shows the device identifier, and restore fails with
        // a toast.
        Assert.Equal ("[" + Session.DeviceIdentifier + "]", popup.EmailLabel.text);
        popup.RestorePassword ();
        Until (() => AndroidDevice.Toasts.Contains ("No e-mail or phone to send the password to"));

        popup.ShowNativeInput ();
        // An empty answer gives PasswordEmptyError and the prompt stays open. Cancel then leaves
        // PasswordInput empty.
        Press (Constants.DialogOkayButton, "");
        Assert.Equal (Constants.PasswordEmptyError, AndroidDevice.Toasts.Last ());
        Assert.True (NativeDialogs.Instance.Current.IsPrompt);
        Press (Constants.DialogCancelButton);
        Assert.Equal ("", popup.PasswordInput.value);

        // A wrong password gives its own toast and keeps the restore pop-up open.
        popup.PasswordInput.value = "wrong";
        popup.SetPassword ();
        Until (() => AndroidDevice.Toasts.Contains (Constants.RestoreWrongPasswordMessage));
        Assert.True (PopupManager.IsPopupOpened ("PasswordRestorePopup"));
    }

    /// <summary>With the loader present the credentials are stored and the loader restarts.</summary>
    [Fact]
    public void PasswordRestoreWithLoaderRestartsIt ()
    {
        // No server is started here. SetPassword stores the credentials and sets
        // IsLoggedFromRestore without logging in, and the loader restart shows as the switch to
        // the SlotmenuDemo scene.
        Splash (false);
        Engine.Run (1);
        var popup = OpenRestore ();
        // With the loader present the close button is hidden, while after Register it is shown.
        Assert.False (popup.CloseBtn.activeSelf);
        popup.PasswordInput.value = "newpass";
        popup.SetPassword ();
        Assert.Equal ("newpass", GamePrefs.GetString ("credentialPassword"));
        Assert.Equal (Session.DeviceIdentifier, GamePrefs.GetString ("credentialUdid"));
        Assert.True (Session.IsLoggedFromRestore);
        Assert.False (Session.IsLoggedIn);
        Until (() => SceneManager.GetActiveScene ().name == "SlotmenuDemo");
    }

    /// <summary>Defaults, a typed domain saved, the loader restarted, the track id in Register.</summary>
    [Fact]
    public void DomainChooserSavesTypedDomainAndRestartsLoader ()
    {
        StartServer ();
        Splash (false);
        Engine.Run (1);
        var chooser = Chooser ();
        Assert.Equal (new[] { "https://api.staging.example", "https://api.example" }, chooser.DomainsList.items);
        Assert.Equal (new[] { "https://static.example" }, chooser.StaticDomainsList.items);
        // The typed domain has spaces around it, and the saved list shows it trimmed and added
        // after the two defaults.
        chooser.NewDomainInput.value = " https://api.new.example ";
        // Track id 42 comes back in the later registration as the JSON {"track_id":42}.
        chooser.TrackIdInput.value = "42";
        chooser.ChooseDomain ();
        Assert.Equal ("https://api.staging.example,https://api.example,https://api.new.example", GamePrefs.GetString ("SavedDomains"));
        Assert.Equal ("https://api.new.example", Session.CurrentDomain);
        Assert.Equal ("https://static.example", GamePrefs.GetString ("LastStaticDomain"));
        Until (() => SceneManager.GetActiveScene ().name == "SlotmenuDemo");
        LoginChain ();
        Assert.Equal ("{\"track_id\":42}", Me ().Tr);
    }

    /// <summary>Saved lists, selection, no duplicate, a typed static domain, the API default.</summary>
    [Fact]
    public void DomainChooserSavedListsAndDefaults ()
    {
        // These prefs seed the chooser, with the lists taken from the Saved keys and the
        // selections from the Last keys.
        GamePrefs.Add ("SavedDomains", "https://a.example,https://b.example");
        GamePrefs.Add ("LastDomain", "https://b.example");
        GamePrefs.Add ("SavedStaticDomains", "https://s1.example");
        GamePrefs.Add ("LastStaticDomain", "https://s1.example");
        Child ("UI Root (2D)");
        var chooser = Chooser ();
        Assert.Equal (new[] { "https://a.example", "https://b.example" }, chooser.DomainsList.items);
        Assert.Equal ("https://b.example", chooser.DomainsList.value);
        Assert.Equal ("https://s1.example", chooser.StaticDomainsList.value);
        // Choosing a list value saves it as LastDomain right away, with no ChooseDomain call.
        chooser.DomainsList.value = "https://a.example";
        Assert.Equal ("https://a.example", GamePrefs.GetString ("LastDomain"));

        // A typed domain already in the list is selected without being added again, while a new
        // static domain is added and selected.
        chooser.NewDomainInput.value = "https://b.example";
        chooser.StaticNewDomainInput.value = "https://s2.example";
        chooser.ChooseDomain ();
        Assert.Equal ("https://a.example,https://b.example", GamePrefs.GetString ("SavedDomains"));
        Assert.Equal ("https://b.example", GamePrefs.GetString ("LastDomain"));
        Assert.Equal ("https://s1.example,https://s2.example", GamePrefs.GetString ("SavedStaticDomains"));
        Assert.Equal ("https://s2.example", GamePrefs.GetString ("LastStaticDomain"));
        // No track id is typed, so googleReferrerTr is never written.
        Assert.False (PlayerPrefs.HasKey ("googleReferrerTr"));

        // LastDomain is removed through PlayerPrefs, which GamePrefs reads back here. With nothing
        // typed, ChooseDomain then falls back to the API default.
        PlayerPrefs.DeleteKey ("LastDomain");
        chooser.NewDomainInput.value = "";
        chooser.ChooseDomain ();
        Assert.Equal ("https://api.example", GamePrefs.GetString ("LastDomain"));
    }
}
