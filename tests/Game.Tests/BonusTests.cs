/*
 * Drives the bonus pop-ups through a scripted client and a local game server, then checks what
 * each pop-up shows and what it leaves in Session, GamePrefs and the server's request and payment
 * records. The constructor registers a factory for every pop-up, built so that its fields point at
 * children named after them. Online starts and seeds the server before each scenario. Choose,
 * OpenedWithoutImage and Take then replay the client's own steps for picking, opening and acting
 * on a bonus. Every read or write of server state goes through Server.Lock.
 */
using System;
using System.Globalization;
using System.Linq;
using Core.Server.Response.User;
using Newtonsoft.Json.Linq;
using UI.Cashbox;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Bonus table, pop-up choice, both pop-ups and the received bonus against the stand-in server.</summary>
public class BonusTests : TestBase
{
    /// <summary>
    /// Names of the new localized pop-up, the older pop-up and the system pop-up that Choose waits
    /// on.
    /// </summary>
    private const string Template = "BonusLocalizedPopupTemplate", Old = "BonusPopupTemplate", Sys = "SystemPopup";
    /// <summary>
    /// Localization fragment appended to every popup from Popup. header and main_text hold two
    /// variants each. sum_rub supplies the values the placeholders are filled from: for example
    /// sum1 1000 shows as "1,000", and val1 10 shows as "10%".
    /// </summary>
    private const string Loc = "'localization_info':{'header':['H','H2'],'main_text':['M {0}','N {0}'],'additional_text':['A {0} {1}','B'],"
        + "'bonus_values':{'value1':7},'sum_rub':{'sum1':1000,'sum2':2000,'sum3':3000,'sum4':4000,'sum5':5000,'sum6':6000,"
        + "'val1':10,'val2':20,'val3':30}}";

    public BonusTests ()
    {
        // Each factory builds a fresh object tree when PopupManager opens that name, so a reopened
        // pop-up never reuses state from a closed one.
        Engine.RegisterPrefab ("CashboxPopup", () =>
        {
            var c = Wired<CashInController> ();
            var go = c.gameObject;
            go.AddComponent<BonusPopupController> ();
            // Wired skips array fields, so the toggle arrays are filled by hand in the order Card,
            // Qiwi, Mobile; tests index into them by that order.
            c.PaymentTypeToggles = new[] { "Card", "Qiwi", "Mobile" }.Select (n => Add<UIToggle> (n, go)).ToArray ();
            // There are six sum toggles for five presets per list. GetBonusSelectsCashInSum
            // expects the sixth, at index 5, to take a sum that no preset matches.
            c.sumsToggles = Enumerable.Range (0, 6).Select (i => Box (i.ToString (), go).AddComponent<UIToggle> ()).ToArray ();
            // Each pay type has identical RUB and USD presets, so a change of currency cannot
            // alter which toggle index a sum selects.
            c.defaultSumsCreditCardRUB = c.defaultSumsCreditCardUSD = new[] { 100, 500, 1000, 3000, 5000 };
            c.defaultSumsQiwiRUB = c.defaultSumsQiwiUSD = new[] { 50, 300, 500, 1200, 2400 };
            c.defaultSumsMobileRUB = c.defaultSumsMobileUSD = new[] { 50, 100, 200, 400, 800 };
            return go;
        });
        Engine.RegisterPrefab (Template, () =>
        {
            var p = Wired<RealBonusLocalizedPopupController> ();
            // The containers start inactive, so any later activeSelf check reflects only what the
            // controller turned on.
            p.RemainingTimeContainer.SetActive (false);
            p.LevelUpBonusContainer.SetActive (false);
            return p.gameObject;
        });
        Engine.RegisterPrefab (Old, () =>
        {
            var p = Wired<RealBonusPopupController> ();
            p.RemainingTimeContainer.SetActive (false);
            return p.gameObject;
        });
        Engine.RegisterPrefab ("BonusListPopup", () =>
        {
            var p = Add<BonusItemsPopupController> ("BonusListPopup");
            var go = p.gameObject;
            // Four row slots make one page. BonusTablePagesAndFormatsCells counts the children of
            // these slots to see how many bonuses a page holds.
            p.Rows = Enumerable.Range (0, 4).Select (i => Child ("Row" + i, go).transform).ToList ();
            p.Navigation = Box ("Navigation", go);
            p.Navigation.SetActive (false);
            // The row template gets no parent. Cell6 holds the optional widgets, all inactive, so
            // that the table controller's choice of which to show can be asserted.
            var row = p.Row = Box ("Row", null);
            var more = Child ("Cell6", row);
            foreach (var name in new[] { "Percentage", "Link", "BurzhLinkText", "BurzhLinkButton" })
                Add<UILabel> (name, more).gameObject.SetActive (false);
            more.transform.Find ("Link").gameObject.AddComponent<OpenUrlController> ();
            more.transform.Find ("BurzhLinkButton").gameObject.AddComponent<BonusListItemController> ();
            return go;
        });
        Engine.RegisterPrefab ("GetBonusPopup", () => Wired<GetBonusPopupController> ().gameObject);
    }

    /// <summary>A pop-up whose inspector fields hold children named after them.</summary>
    private static T Wired<T> () where T : Component
    {
        var c = Add<T> (typeof (T).Name);
        // Only public fields declared on T itself and not arrays are filled. A GameObject field
        // gets a Box, which carries the labels tests read; any other field gets a child carrying a
        // component of the field's type.
        foreach (var f in typeof (T).GetFields ().Where (f => f.DeclaringType == typeof (T) && !f.FieldType.IsArray))
            f.SetValue (c, f.FieldType == typeof (GameObject) ? Box (f.Name, c.gameObject) : Child (f.Name, c.gameObject).AddComponent (f.FieldType));
        return c;
    }

    private static GameObject Box (string name, GameObject parent)
    {
        // Box is itself a UILabel, and it adds a child label for every path that Texts looks up. A
        // missing child would make Texts throw instead of returning a wrong value.
        var box = Add<UILabel> (name, parent).gameObject;
        foreach (var label in new[] { "Header", "MainText", "AdditionalText", "Value", "LevelName", "Sum1", "Value1", "Sum2", "Value2", "Label", "TotalPages", "CurrentPage", "Cell1", "Cell2", "Cell3", "Cell4", "Cell5" })
            Add<UILabel> (label, box);
        var booster = Child ("Booster", box);
        Add<UILabel> ("BoosterHeader", booster);
        Add<UILabel> ("BoosterText", booster);
        // Booster starts hidden, so the eightdays3 check proves the controller activated it.
        booster.SetActive (false);
        return box;
    }

    private static string[] Texts (object root, params string[] paths)
    {
        // Accepts either a GameObject or a component, such as a toggle or a container, and
        // resolves each path relative to its transform. An unknown path throws
        // NullReferenceException.
        var t = root is GameObject ? ((GameObject) root).transform : ((Component) root).transform;
        return paths.Select (n => t.Find (n).GetComponent<UILabel> ().text).ToArray ();
    }

    private static T Find<T> () where T : Object
    {
        return Object.FindObjectOfType<T> ();
    }

    private static bool Opened (string name)
    {
        return PopupManager.IsPopupOpened (name);
    }

    private static JObject Popup (string name, string payType = "cc", int sum = 100, int interval = 0, string image = null)
    {
        // Builds the popup JSON with single quotes, which Newtonsoft accepts. The client fills the
        // {0} in the image URL: the later requests "/images/lvlup_rus.png" and
        // "/missing/broken.jpg" come from these templates.
        return JObject.Parse ("{'interval':" + interval + ",'sum':" + sum + ",'payType':'" + payType + "','messages':['a','b'],'imageUrls':['"
            + (image ?? "/images/" + name + "{0}.png") + "']," + Loc + "}");
    }

    private static void Offer (GameServer.Server s, string name, JObject popup, string min = "100")
    {
        // MinDepSum is a string, so that a value such as "12.3" can exercise the parsing. A null
        // popup adds the bonus only to the table, with nothing to show as a pop-up.
        s.Bonuses.Add (new GameServer.Bonus { SysName = name, Name = name, MinDepSum = min, Link = "/bonus/" + name });
        if (popup != null)
            s.BonusPopups[name] = popup;
    }

    private void Online (Action<GameServer.Server> prepare = null)
    {
        // The order matters. The user must exist before FindUser, and the contact data and prepare
        // must be in place before Hall loads the user and the bonuses from the server.
        StartServer ();
        Register ();
        var user = Server.FindUser (Session.DeviceIdentifier);
        // The server answers requests on its own side, so seeding happens under its lock.
        lock (Server.Lock)
        {
            user.Email = "player@mail.example";
            user.Mobiles.Add ("79001234567");
            if (prepare != null)
                prepare (Server);
        }
        Hall ();
    }

    private bool Asked (string request)
    {
        lock (Server.Lock)
            return Server.Requests.Contains (request);
    }

    private RealBonusLocalizedPopupController Choose (string name, bool fromList = true)
    {
        // Closes any earlier result first, so the Opened check below sees only the pop-up that
        // this choice produced.
        PopupManager.Close (Template);
        Session.IsFromBonusList = fromList;
        Session.TappedLocalNotificationSysName = name;
        // The system pop-up stands open while the choice runs. Its closing is the signal that the
        // choice has finished, whether or not a bonus was shown.
        PopupManager.OpenSystemPopup ();
        // Adding a BonusPopupController starts the choice. It reads IsFromBonusList and
        // TappedLocalNotificationSysName, which are set just above; a null name asks for an
        // automatic pick.
        Add<BonusPopupController> ("BonusCheck");
        Until (() => !Opened (Sys), 30);
        Engine.Run (1);
        return Opened (Template) ? Find<RealBonusLocalizedPopupController> () : null;
    }

    private bool OpenedWithoutImage (string popup, string name)
    {
        PopupManager.Close (Template);
        Engine.Run (1);
        // Prepares the image URL again before opening; both tests expect the pop-up to close
        // itself when no image arrives.
        Session.BonusPopups[name].PrepareRandomImageUrl ();
        PopupManager.Open (popup);
        Engine.Run (2);
        return Opened (popup);
    }

    private static CashInController Take (string name)
    {
        // With a null name the cashbox opens directly. Otherwise a list item opens the named
        // bonus; after eight steps the localized pop-up's GetBonus hands the bonus on to the
        // cashbox.
        if (name == null)
            PopupManager.Open ("CashboxPopup");
        else
            Add<BonusListItemController> ("Item").OpenBonus (name);
        Engine.Run (8);
        Find<RealBonusLocalizedPopupController> ().GetBonus ();
        Engine.Run (1);
        return Find<CashInController> ();
    }

    /// <summary>The table's button reopens the cashbox showing that bonus; GetBonus selects the sum paid.</summary>
    [Fact]
    public void BonusTableButtonLeadsToCashInSum ()
    {
        Online ();
        PopupManager.Open ("BonusListPopup");
        Engine.Run (1);
        var list = Find<BonusItemsPopupController> ();
        Assert.False (list.Navigation.activeSelf);
        // The third row's button carries the bonus name as its label text, here "vip", the same
        // way the table displays it.
        var button = list.Rows[2].GetChild (0).Find ("Cell6/BurzhLinkButton");
        button.GetComponent<BonusListItemController> ().OpenBonus (button.GetComponent<UILabel> ().text);
        Until (() => Opened (Template) && !Opened (Sys), 20);
        Engine.Run (1);
        Assert.False (Opened ("BonusListPopup"));
        // The image request shows that the vip pop-up loaded its level image before opening.
        Assert.True (Session.BonusSysNameToShow == "vip" && Asked ("GET /images/bonus/vip_platinum.png"));
        var popup = Find<RealBonusLocalizedPopupController> ();
        Assert.True (popup.VIPBonusContainer.activeSelf);
        Assert.Equal (new[] { "Platinum", "5%", "3%", "Deposit 5,000", "Deposit 1,000" }, Texts (popup.VIPBonusContainer, "LevelName", "Value1", "Value2", "Sum1", "Sum2"));
        popup.GetBonus ();
        Engine.Run (1);
        var cash = Find<CashInController> ();
        // The qiwi presets are {50, 300, 500, 1200, 2400}, so toggle index 2 is 500; the payment
        // recorded below must therefore carry the sum 500 and the mobile seeded in Online.
        Assert.True (Session.CashierInPaymentType == PaymentType.QIWI && cash.PaymentTypeToggles[1].value && cash.sumsToggles[2].value);
        cash.OnConfirmPayment ();
        // Payments are added on the server side, so the count is read under the lock while
        // waiting.
        Until (() => { lock (Server.Lock) return Server.Payments.Count == 1; });
        var pay = Server.Payments[0];
        Assert.True (pay.Type == "qiwi" && pay.Sum == 500 && pay.Number == "79001234567");
    }

    /// <summary>The first unseen bonus past its interval is shown and remembered; reopening only closes; the list resets; one without images is skipped.</summary>
    [Fact]
    public void AutomaticChoiceRemembersAndResetsShownBonuses ()
    {
        Online (s =>
        {
            // Removing eightdays1 leaves vip as the first unseen bonus, so the automatic pick must
            // choose it.
            s.Bonuses.RemoveAll (b => b.SysName == "eightdays1");
            Offer (s, "lvlup", Popup ("lvlup", interval: 3600));
        });
        Assert.True (Choose (null, false).VIPBonusContainer.activeSelf);
        Assert.Equal (new[] { "vip" }, GamePrefs.GetShowedBonuses ("ShowedBonuses"));
        Assert.InRange (DateUtil.currentTimeSeconds () - GamePrefs.GetLong ("LastShow_vip", 0), 0, 5);
        // IsCashierRefresh is still set from the previous choice, so this choice closes without
        // showing anything or fetching lvlup's image.
        Assert.Null (Choose (null, false));
        Assert.False (Opened (Sys) || Asked ("GET /images/lvlup_rus.png"));
        Session.IsCashierRefresh = false;
        Assert.True (Choose (null, false).LevelUpBonusContainer.activeSelf && Asked ("GET /images/lvlup_rus.png"));
        Assert.Equal (new[] { "vip", "lvlup" }, GamePrefs.GetShowedBonuses ("ShowedBonuses"));
        Session.IsCashierRefresh = false;
        // With vip and lvlup both shown and nothing else eligible, the choice shows nothing and
        // clears ShowedBonuses.
        Assert.True (Choose (null, false) == null && !Opened (Sys));
        Assert.Empty (GamePrefs.GetShowedBonuses ("ShowedBonuses"));
        // lvlup's interval is 3600 seconds, so a last showing 3601 seconds ago makes it eligible
        // again after the reset.
        GamePrefs.Add ("LastShow_lvlup", DateUtil.currentTimeSeconds () - 3601);
        Session.IsCashierRefresh = false;
        Assert.True (Choose (null, false) != null && Session.BonusSysNameToShow == "lvlup");
        Assert.Equal (new[] { "lvlup" }, GamePrefs.GetShowedBonuses ("ShowedBonuses"));
        lock (Server.Lock)
            Offer (Server, "bare", new JObject ());
        // "bare" has an empty popup and no images. The bonuses are refetched, and the callback
        // clears IsCashierRefresh so that the wait knows the refetch ended.
        ServerHelper.GetBonuses (() => Session.IsCashierRefresh = false);
        Until (() => !Session.IsCashierRefresh);
        // The choice must skip "bare", leaving the shown list unchanged.
        Assert.Null (Choose (null, false));
        Assert.Equal (new[] { "lvlup" }, GamePrefs.GetShowedBonuses ("ShowedBonuses"));
    }

    /// <summary>No bonuses, a requested bonus the user lacks, added's sums, a failed image.</summary>
    [Fact]
    public void RequestedBonusFallbacksAndFailures ()
    {
        // This runs before any server or login exists, so nothing shows and no refresh flag is
        // left behind.
        Assert.Null (Choose ("vip"));
        Assert.False (Opened (Sys) || Session.IsCashierRefresh);
        Online (s =>
        {
            // lvlup has popup data but no bonus entry, so a request for it falls back to
            // eightdays1. A fallback is recorded neither in ShowedBonuses nor in LastShow.
            s.BonusPopups["lvlup"] = Popup ("lvlup");
            Offer (s, "added", Popup ("added"), "12.3");
            Offer (s, "Added", Popup ("Added"));
            Offer (s, "broken", Popup ("broken", image: "/missing/broken{0}.jpg"));
        });
        Assert.True (Choose ("lvlup").WelcomeBonusContainer.activeSelf && Session.BonusSysNameToShow == "eightdays1");
        Assert.True (GamePrefs.GetShowedBonuses ("ShowedBonuses").Count == 0 && GamePrefs.GetLong ("LastShow_eightdays1", 0) == 0);
        var culture = CultureInfo.CurrentCulture;
        // In de-DE '.' is the group separator. MinDepSum "12.3" must still put 13 into the main
        // text.
        CultureInfo.CurrentCulture = new CultureInfo ("de-DE");
        Assert.Equal ("M 13", Texts (Choose ("added").OrdinalBonusContainer, "MainText")[0]);
        CultureInfo.CurrentCulture = culture;
        // The image URL points at a missing file, so the pop-up closes after the failed request.
        Assert.Null (Choose ("broken"));
        Assert.True (Asked ("GET /missing/broken.jpg") && !Opened (Sys));
        lock (Server.Lock)
            Server.Bonuses.RemoveAll (b => b.SysName == "added");
        var done = false;
        ServerHelper.GetBonuses (() => done = true);
        Until (() => done);
        // "Added" differs from the removed "added" only in case, and it is still found after the
        // refetch. Its Sum is expected to be 30, not the 100 placed in its JSON.
        Assert.NotNull (Choose ("Added"));
        Assert.Equal (30, Session.BonusPopups["Added"].Sum);
    }

    /// <summary>Each kind fills its container from localization info and currency; no image closes it.</summary>
    [Fact]
    public void LocalizedPopupFillsEachKind ()
    {
        Online (s =>
        {
            foreach (var name in new[] { "eightdays_super", "eightdays_class", "lvlup", "eightdays5", "eightdays2", "eightdays3", "lvlupruby", "cc" })
                Offer (s, name, Popup (name));
            // Nine placeholders check the eightdays5 order: two sums, then a percentage, three
            // times.
            s.BonusPopups["eightdays5"]["localization_info"]["additional_text"] = new JArray ("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}");
            s.BonusPopups["lvlupruby"]["localization_info"]["main_text"] = new JArray ("M {0} {1}");
            // A gold level makes the vip pop-up use gold-level texts, as checked by
            // "vip_gold_name".
            s.Users[0].Level = "gold";
        });
        var p = Choose ("eightdays1");
        Assert.True (p.WelcomeBonusContainer.activeSelf && p.RemainingTimeContainer.activeSelf && !p.OrdinalBonusContainer.activeSelf);
        Assert.Equal (new[] { "Bonus", "Deposit 1,000", "More", "100%", "191", "59" },
            Texts (p.WelcomeBonusContainer, "Header", "MainText", "AdditionalText", "Value").Concat (new[] { p.HoursLabel.text, p.MinutesLabel.text }));
        // After 31 engine steps the seconds label must be one lower, which shows that the
        // countdown ticks.
        var seconds = int.Parse (p.SecondsLabel.text);
        Engine.Run (31);
        Assert.Equal (seconds - 1, int.Parse (p.SecondsLabel.text));
        Assert.Equal (new[] { "M {0}", "A 1,000 2,000" }, Texts (Choose ("eightdays_super").SuperBonusContainer, "MainText", "AdditionalText"));
        Assert.Equal (new[] { "M 1,000", "7%" }, Texts (Choose ("eightdays_class").ClassBonusContainer, "MainText", "Value"));
        Assert.Equal (new[] { "vip_gold_name", "75%", "85%", "Deposit 5,000", "Deposit 1,000" },
            Texts (Choose ("vip").VIPBonusContainer, "LevelName", "Value1", "Value2", "Sum1", "Sum2"));
        var texts = Texts (Choose ("lvlup").LevelUpBonusContainer, "Header", "MainText", "AdditionalText", "Value");
        // The header variant is picked at random. Each branch checks that the main text, the
        // additional text and the value come from the same index: index 0 gives "Bonus 1,000" and
        // index 1 gives "Bonus 2,000".
        Assert.Equal (texts[0] == "H" ? new[] { "H", "M {0}", "A {0} {1}", "Bonus 1,000" } : new[] { "H2", "N {0}", "B", "Bonus 2,000" }, texts);
        Assert.Equal ("1,000|2,000|10%|3,000|4,000|20%|5,000|6,000|30%", Texts (Choose ("eightdays5").Eightdays5Container, "AdditionalText")[0]);
        Assert.Equal (new[] { "M 1,000", "7%" }, Texts (Choose ("eightdays2").OrdinalBonusContainer, "MainText", "Value"));
        var ordinal = Choose ("eightdays3").OrdinalBonusContainer;
        Assert.True (ordinal.transform.Find ("Booster").gameObject.activeSelf && Asked ("GET /images/eightdays3_booster.png"));
        Assert.Equal (new[] { "M 1,000", "Booster", "Double points for a day" }, Texts (ordinal, "MainText", "Booster/BoosterHeader", "Booster/BoosterText"));
        Assert.Equal ("M 1,000 2,000", Texts (Choose ("lvlupruby").OrdinalBonusContainer, "MainText")[0]);
        Assert.Equal ("M {0}", Texts (Choose ("cc").OrdinalBonusContainer, "MainText")[0]);
        Session.UserData.Currency = "USD";
        // After switching to USD, the same welcome text must read "Deposit 20" instead of "Deposit
        // 1,000".
        Assert.Equal ("Deposit 20", Texts (Choose ("eightdays1").WelcomeBonusContainer, "MainText")[0]);
        Assert.False (OpenedWithoutImage (Template, "eightdays1"));
    }

    /// <summary>GetBonus sets the pay type; the cash-in selects a preset, the preset at the maximum, a capped sum.</summary>
    [Fact]
    public void GetBonusSelectsCashInSum ()
    {
        Online (s =>
        {
            // The mk cashier is capped at 800. cc's 9999 must select the highest mobile preset,
            // 800 at index 4, and the pay type maps to Mobile.
            s.Cashier["mk"].Max = 800;
            Offer (s, "cc", Popup ("cc", "mk", 9999));
            // The pay type "xx" falls back to CreditCard. The 20000 requested fits no preset, so
            // it lands on the sixth toggle, whose label becomes "+15 000".
            Offer (s, "qiwi_ps", Popup ("qiwi_ps", "xx", 20000));
        });
        // Opening the cashbox with no bonus selects the first credit-card preset and shows no
        // bonus pop-up.
        var cash = Take (null);
        Assert.True (Session.CashierInPaymentType == PaymentType.CreditCard && cash.sumsToggles[0].value && !Opened (Template));
        cash = Take ("cc");
        Assert.True (Session.CashierInPaymentType == PaymentType.Mobile && cash.PaymentTypeToggles[2].value && cash.sumsToggles[4].value);
        cash = Take ("qiwi_ps");
        Assert.True (Session.CashierInPaymentType == PaymentType.CreditCard && cash.sumsToggles[5].value);
        Assert.Equal ("+15 000", Texts (cash.sumsToggles[5], "Label")[0]);
    }

    /// <summary>The older pop-up shows the countdown or the added sum; GetBonus hands it on; no image closes it.</summary>
    [Fact]
    public void OlderPopupShowsWelcomeOrAddedSum ()
    {
        // The added bonus with the mk pay type lets the older pop-up show the added sum and hand
        // on a mobile payment.
        Online (s => Offer (s, "added", Popup ("added", "mk"), "12.3"));
        Choose ("eightdays1");
        PopupManager.Open (Old);
        Engine.Run (1);
        var p = Find<RealBonusPopupController> ();
        Assert.True (p.WelcomeBonusContainer.activeSelf && p.RemainingTimeContainer.activeSelf && !p.AdditionalBonusContainer.activeSelf);
        Assert.Equal ("191", p.HoursLabel.text);
        PopupManager.Close (Old);
        Choose ("added");
        Session.UserData.Currency = "USD";
        PopupManager.Open (Old);
        Engine.Run (1);
        p = Find<RealBonusPopupController> ();
        Assert.True (p.AdditionalBonusContainer.activeSelf && !p.WelcomeBonusContainer.activeSelf);
        // Under USD, only the bucks label gets the sum, 13 from MinDepSum "12.3"; the rub label
        // stays empty.
        Assert.Equal (new[] { "13", "" }, new[] { p.AdditionalSumBucks, p.AdditionalSumRub }.Select (l => l.GetComponent<UILabel> ().text));
        var sum = 0;
        // GetBonus reports the sum through this event; the listener captures it for the check
        // below.
        EventMessenger.Instance.AddListener<int> ("cashIn_bonusPopupClosed", v => sum = v);
        p.GetBonus ();
        Engine.Run (1);
        Assert.True (sum == 13 && Session.CashierInPaymentType == PaymentType.Mobile && !Opened (Old));
        Assert.False (OpenedWithoutImage (Old, "added"));
    }

    /// <summary>Obtained first, four rows a page, navigation, paging within bounds, formatted cells.</summary>
    [Fact]
    public void BonusTablePagesAndFormatsCells ()
    {
        Online (s =>
        {
            // The three new bonuses have no popups, so they appear only in the table. That makes
            // six rows, which page as 4 plus 2.
            foreach (var name in new[] { "promo", "p2", "p3" })
                Offer (s, name, null);
        });
        PopupManager.Open ("BonusListPopup");
        Engine.Run (1);
        var list = Find<BonusItemsPopupController> ();
        Func<int, Transform> row = i => list.Rows[i].GetChild (0);
        Func<int, string, bool> shown = (i, path) => row (i).Find ("Cell6/" + path).gameObject.activeSelf;
        Assert.True (list.Navigation.activeSelf);
        // TotalPages "2" and CurrentPage "1" follow from six bonuses at four per page.
        Assert.Equal (new[] { "2", "1" }, Texts (list.Navigation, "TotalPages", "CurrentPage"));
        Assert.Equal (new[] { "Deposit bonus", "200", "", "29.50", "3 000", "40%" }, Texts (row (0), "Cell1", "Cell2", "Cell3", "Cell4", "Cell5", "Cell6/Percentage"));
        Assert.True (shown (0, "Percentage") && !shown (0, "Link"));
        var ends = DateTimeOffset.FromUnixTimeSeconds (Server.Bonuses[0].EndsAt.Value).LocalDateTime.ToString ("dd.MM.yyyy");
        Assert.Equal (new[] { "500*", ends, "100", "5 000", "eightdays1" }, Texts (row (1), "Cell2", "Cell3", "Cell4", "Cell5", "Cell6/BurzhLinkButton"));
        Assert.True (shown (1, "BurzhLinkButton") && shown (1, "BurzhLinkText") && !shown (1, "Link"));
        Assert.True (shown (3, "Link") && !shown (3, "BurzhLinkText"));
        Assert.Equal (new[] { "promo", "", Constants.BonusMoreInformation }, Texts (row (3), "Cell1", "Cell2", "Cell6/Link"));
        Assert.Equal (Session.CurrentDomain + "/bonus/promo", row (3).Find ("Cell6/Link").GetComponent<OpenUrlController> ().url);
        // Next moves to page 2; a second Next and then Last stay on page 2. First returns to page
        // 1, and Previous stays there. Indexes 3 and 4 therefore expect page 1, and the others
        // expect page 2, with only two filled rows.
        var steps = new Action[] { list.NextPage, list.NextPage, list.LastPage, list.FirstPage, list.PreviousPage };
        for (var i = 0; i < steps.Length; i++)
        {
            steps[i] ();
            Assert.Equal (i > 2 ? new[] { "1", "Deposit bonus" } : new[] { "2", "p2" }, Texts (list.Navigation, "CurrentPage").Concat (Texts (row (0), "Cell1")));
            Assert.Equal (i > 2 ? new[] { 1, 1, 1, 1 } : new[] { 1, 1, 0, 0 }, list.Rows.Select (r => r.childCount));
        }
    }

    /// <summary>Shows the received bonus's title and sum, consumes it; Close closes it.</summary>
    [Fact]
    public void ReceivedBonusPopupShowsAndConsumesBonus ()
    {
        // The sum 1250 must come out as "1 250", with a space as the group separator.
        Session.ReceivedBonus = new ReceivedBonus { SysName = "weekly", Sum = 1250, Title = "Weekly" };
        PopupManager.Open ("GetBonusPopup");
        Engine.Run (1);
        var p = Find<GetBonusPopupController> ();
        Assert.Equal (new[] { "You got the bonus Weekly", "1 250" }, new[] { p.textLabel.text, p.sumLabel.text });
        // Showing the bonus consumes it, so reopening would not show it again.
        Assert.Null (Session.ReceivedBonus);
        p.Close ();
        Engine.Run (1);
        Assert.False (Opened ("GetBonusPopup"));
    }
}
