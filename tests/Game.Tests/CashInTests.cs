/*
 * Drives the deposit screen end to end. Each test starts the local game server, registers a player
 * and builds the cashbox scene by hand with payment-type and sum toggles. It then calls the
 * controller's handlers and checks the dialogs, server requests, payments and session fields that
 * follow. Open must run before anything reads the shared cash and user fields. Collections on the
 * server are read under Server.Lock. Requests and Asked together let a test count only the
 * requests made after a chosen point, and Until waits for each asynchronous step.
 */
using System;
using System.Linq;
using Core.Server;
using UI.Cashbox;
using UnityEngine;
using Xunit;

/// <summary>The deposit screen (CashInController) against the stand-in server.</summary>
public class CashInTests : TestBase
{
    /// <summary>
    /// Masked card numbers used as saved cards. Card2 is the one the payment page reports back, so
    /// it later appears in the session's rebill list.
    /// </summary>
    private const string Card1 = "5500 **** **** 0004", Card2 = "4111 **** **** 1111";
    /// <summary>
    /// Preset sums per payment type, in the order the five preset toggles show them. For example,
    /// CardRub[2] is shown as "+1 000", and QiwiRub[0] is the 50 paid by the QIWI test.
    /// </summary>
    private static readonly int[] CardRub = { 100, 500, 1000, 3000, 5000 }, QiwiRub = { 50, 300, 600, 1200, 2400 };
    /// <summary>
    /// Usd is assigned to all three types for the USD currency, so switching currency turns the
    /// card preset 1000 at index 2 into 20.
    /// </summary>
    private static readonly int[] MobileRub = { 50, 100, 200, 400, 800 }, Usd = { 5, 10, 20, 50, 100 };
    /// <summary>
    /// Set by Open; no test touches it before Open runs.
    /// </summary>
    private CashInController cash;
    /// <summary>
    /// Server-side record of the registered player, found by device id; the tests change its fields
    /// only under Server.Lock.
    /// </summary>
    private GameServer.User user;

    /// <summary>
    /// Builds the screen for one payment type. prepare runs on the server-side user before Hall, so
    /// saved cards and phones exist when the controller starts. email false leaves the account
    /// without an e-mail, which the confirm guard test needs.
    /// </summary>
    private void Open (PaymentType type = PaymentType.CreditCard, Action<GameServer.User> prepare = null, bool email = true)
    {
        StartServer ();
        Register ();
        // Looks up the server record that Register just created for this device.
        user = Server.FindUser (Session.DeviceIdentifier);
        lock (Server.Lock)
        {
            if (email)
                user.Email = "player@mail.example";
            if (prepare != null)
                prepare (user);
        }
        Hall ();
        // The controller reads the session's payment type to pick the starting tab;
        // TabsShowPresets opens on QIWI this way.
        Session.CashierInPaymentType = type;
        // Popups the controller may open: registration when no e-mail is set, and QiwiPopup after
        // a QIWI payment. They are registered as empty objects so that opening them succeeds.
        Engine.RegisterPrefab ("RegistrationPopup", () => new GameObject ("RegistrationPopup"));
        Engine.RegisterPrefab ("QiwiPopup", () => new GameObject ("QiwiPopup"));
        Scene ("Cashbox", () =>
        {
            cash = Add<CashInController> ("CashIn");
            var go = cash.gameObject;
            // The order Card, Qiwi, Mobile matches the payment-type slots 0, 1 and 2 used by
            // PaymentTypeToggles and TempIndexBillingSum.
            cash.PaymentTypeToggles = new[] { "Card", "Qiwi", "Mobile" }.Select (n => Add<UIToggle> (n, go)).ToArray ();
            // Six sum toggles: indexes 0 to 4 show the presets and index 5 is the custom-sum slot.
            // Each has a child named Label that Label(i) reads.
            cash.sumsToggles = Enumerable.Range (0, 6).Select (i =>
            {
                var toggle = Add<UIToggle> (i.ToString (), go);
                Add<UILabel> ("Label", toggle.gameObject);
                return toggle;
            }).ToArray ();
            cash.defaultSumsCreditCardRUB = CardRub;
            cash.defaultSumsCreditCardUSD = cash.defaultSumsQiwiUSD = cash.defaultSumsMobileUSD = Usd;
            cash.defaultSumsQiwiRUB = QiwiRub;
            cash.defaultSumsMobileRUB = MobileRub;
            cash.cardNumberLabel = Child ("CardNumber", go);
            cash.phoneNumberLabel = Child ("PhoneNumber", go);
            cash.numberInput = Add<UILabel> ("NumberInput", go);
            cash.paymentUrl = Add<OpenUrlController> ("PaymentUrl", go);
            cash.applyCollider = Add<BoxCollider> ("ApplyButton", go);
        });
        // Two frames let the controller's start-up and first update run before any assert.
        Engine.Run (2);
    }

    /// <summary>
    /// Text of the child label under sum toggle i, e.g. "+500" for the card preset at index 1.
    /// </summary>
    private string Label (int i) => cash.sumsToggles[i].transform.Find ("Label").GetComponent<UILabel> ().text;

    /// <summary>
    /// Message of the native dialog on screen, or null when none is open.
    /// </summary>
    private static string Dialog => NativeDialogs.Instance.Current?.Message;

    /// <summary>
    /// True while no popup named SystemPopup is open; tests wait on it, together with other
    /// conditions, after actions that call the server.
    /// </summary>
    private static bool Idle => !PopupManager.IsPopupOpened ("SystemPopup");

    /// <summary>
    /// Most recent payment the server recorded, or null when none was made.
    /// </summary>
    private GameServer.Payment Last ()
    {
        lock (Server.Lock)
            return Server.Payments.LastOrDefault ();
    }

    /// <summary>
    /// True if the server received request after its first from requests. Callers take from =
    /// Requests() before acting, so earlier calls of the same request don't count.
    /// </summary>
    private bool Asked (string request, int from)
    {
        lock (Server.Lock)
            return Server.Requests.Skip (from).Contains (request);
    }

    private int Requests ()
    {
        lock (Server.Lock)
            return Server.Requests.Count;
    }

    /// <summary>
    /// Confirms, waits until the web page is open and no SystemPopup remains, then returns the
    /// server's latest payment.
    /// </summary>
    private GameServer.Payment PayOnPage ()
    {
        cash.OnConfirmPayment ();
        Until (() => WebView.IsOpen && Idle);
        return Last ();
    }

    /// <summary>A new card paid on the payment page (bill_visa_ok), then a mobile payment with its success dialog.</summary>
    [Fact]
    public void CardAndMobilePaymentsRunEndToEnd ()
    {
        // No saved cards, so the number field shows the new-card entry, the card tab is on, and
        // the phone label is hidden.
        Open ();
        Assert.Equal (Constants.CashboxNewCard, cash.numberInput.text);
        Assert.True (cash.cardNumberLabel.activeSelf && !cash.phoneNumberLabel.activeSelf && cash.PaymentTypeToggles[0].value);
        // Default preset index 1 on the card tab: CardRub[1] = 500, shown with a plus sign.
        Assert.Equal ("+500", Label (1));
        // Preset index 2 on the card tab, a sum of 1000.
        cash.OnSelectDefaultSum ("2");
        cash.OnConfirmPayment ();
        // Confirm turns the apply collider off at once; later asserts show it back on after each
        // outcome.
        Assert.False (cash.applyCollider.enabled);
        Until (() => WebView.IsOpen);
        var pay = Last ();
        // A new card goes to the payment page, whose URL is built from the server's port and the
        // payment id.
        Assert.Equal ("http://127.0.0.1:" + Server.Port + "/pay/" + pay.Id, WebView.Url);
        // pay.Card is null because no saved card was chosen; "cc" is the card type code the server
        // stores.
        Assert.True (Session.IsWebViewOpened && pay.Card == null && pay.Sum == 1000 && pay.Type == "cc");
        // Completes the payment on the server with Card2 before the page reports, so the follow-up
        // requests find it paid.
        Server.CompletePayment (pay.Id, true, Card2);
        // Ending the page with the success result shows the success dialog at once and clears the
        // web-view flag.
        WebView.Finish ("bill_visa_ok");
        Assert.Equal (Constants.VisaBillingSuccessMessage, Dialog);
        Assert.True (cash.applyCollider.enabled && !Session.IsWebViewOpened);
        // The chosen preset index 2 is remembered in slot 0, the card tab.
        Assert.Equal (2, Session.TempIndexBillingSum[0]);
        var from = Requests ();
        Press (Constants.DialogOkayButton);
        // OK on the success dialog triggers the history, bonuses and user-info requests checked
        // below.
        Until (() => Idle && Asked ("POST /cashier/history", from));
        Assert.Equal (1000, Session.Balance);
        Assert.Equal (new[] { Card2 }, Session.RebillCards);
        Assert.True (Session.IsCashInDep && Asked ("POST /user/bonuses", from) && Asked ("POST /user/info", from));
        // A new card is not stored as the confirmed card number, even though Card2 is now in the
        // rebill list.
        Assert.Null (Session.GetConfirmedPaymentTypeNumber (PaymentType.CreditCard));

        // Cleared so that the mobile payment must set it again.
        Session.IsCashInDep = false;
        cash.TogglePaymentType (PaymentType.Mobile);
        Assert.True (cash.phoneNumberLabel.activeSelf && !cash.cardNumberLabel.activeSelf && cash.PaymentTypeToggles[2].value);
        cash.OnSelectNumber ();
        Assert.Equal (Constants.NativeInputPhoneHeader, NativeDialogs.Instance.Current.Title);
        // Ten typed digits are shown in the +7 (xxx) xxx-xx-xx form.
        Press (Constants.DialogOkayButton, "9161234567");
        Assert.Equal ("+7 (916) 123-45-67", cash.numberInput.text);
        from = Requests ();
        cash.OnConfirmPayment ();
        // Mobile payments finish without a web page; the success dialog arrives after the server
        // call.
        Until (() => Dialog == Constants.MobileBillingSuccessMessage);
        pay = Last ();
        // The number goes to the server as 7 plus the ten digits. The default mobile preset
        // MobileRub[1] = 100 is used, with SaveNumber set.
        Assert.True (pay.Type == "mk" && pay.Number == "79161234567" && pay.Sum == 100 && pay.SaveNumber);
        // SaveNumber made the server add the phone to the player's list.
        Assert.Contains ("79161234567", user.Mobiles);
        // This dialog button opens the SMS directory, which the device counts once.
        Press (Constants.DialogSmsDirectoryButton);
        Until (() => Idle && Asked ("POST /cashier/history", from) && Asked ("POST /user/info", from));
        Assert.Equal (1, AndroidDevice.SmsDirectoryOpened);
        Assert.True (Session.IsCashInDep && cash.applyCollider.enabled && Asked ("POST /user/bonuses", from));
        // The mobile number becomes the confirmed number for that type, unlike the new card above.
        Assert.Equal ("+7 (916) 123-45-67", Session.GetConfirmedPaymentTypeNumber (PaymentType.Mobile));
        // Default preset index 1 is remembered in slot 2, the mobile tab.
        Assert.Equal (1, Session.TempIndexBillingSum[2]);
    }

    /// <summary>Each tab shows its presets in the session currency, the saved custom sum or preset index, and the saved number.</summary>
    [Fact]
    public void TabsShowPresetsSavedSumAndNumber ()
    {
        // A custom sum of 777 is saved for QIWI (slot 1), and preset index 3 for mobile (slot 2),
        // before the screen opens.
        Session.TempOtherBillingSum[1] = 777;
        Session.TempIndexBillingSum[2] = 3;
        // The confirmed card number Card1 is shown on the card tab even though the user also has
        // Card2.
        Session.SetConfirmedPaymentTypeNumber (PaymentType.CreditCard, Card1);
        Open (PaymentType.QIWI, u =>
        {
            u.Cards.AddRange (new[] { Card1, Card2 });
            u.Mobiles.AddRange (new[] { "79031112233", "79034445566" });
        });
        // QIWI has a saved custom sum, so toggle 5 is on and the default index 1 is off.
        Assert.True (cash.PaymentTypeToggles[1].value && cash.sumsToggles[5].value && !cash.sumsToggles[1].value);
        // Presets use a space as the thousands separator, so 1200 reads "+1 200"; the custom slot
        // shows the saved 777.
        Assert.Equal (new[] { "+50", "+300", "+600", "+1 200", "+2 400", "+777" }, Enumerable.Range (0, 6).Select (Label));
        // With no confirmed QIWI number, the last phone in the user's list is shown.
        Assert.Equal ("+7 (903) 444-55-66", cash.numberInput.text);

        cash.TogglePaymentType (PaymentType.Mobile);
        // Saved index 3 selects MobileRub[3] = 400. Mobile has no custom sum saved, so slot 5
        // shows the generic another-sum text.
        Assert.True (cash.sumsToggles[3].value);
        Assert.Equal ("+400", Label (3));
        Assert.Equal (Constants.CashboxAnotherSum, Label (5));

        cash.TogglePaymentType (PaymentType.CreditCard);
        // No saved sum for cards, so the default index 1 is selected.
        Assert.True (cash.sumsToggles[1].value);
        Assert.Equal (Card1, cash.numberInput.text);
        Assert.Equal ("+1 000", Label (2));
        // The new currency shows once the tab is drawn again: index 2 becomes Usd[2] = 20.
        Session.UserData.Currency = "USD";
        cash.TogglePaymentType (PaymentType.CreditCard);
        Assert.Equal ("+20", Label (2));
    }

    /// <summary>Custom sum: cancel restores the previous toggle, out-of-range re-asks, an accepted sum is paid and saved.</summary>
    [Fact]
    public void CustomSumPromptChecksTheDepositRange ()
    {
        Open ();
        // Preset 3 is selected first, so the cancel below has a previous toggle to return to.
        cash.OnSelectDefaultSum ("3");
        cash.OnSelectDefaultSum ("5");
        // The prompt states the card deposit range, 100 to 15000.
        Assert.Equal (string.Format (Constants.CashboxEnterOtherSumMessage, 100, 15000), Dialog);
        // Toggle states are set by hand to what a tap on toggle 5 would leave, before the prompt
        // is cancelled.
        cash.sumsToggles[3].value = false;
        cash.sumsToggles[5].value = true;
        Press (Constants.DialogCancelButton);
        // Cancel turned toggle 3 back on, and slot 5 keeps its generic text.
        Assert.True (cash.sumsToggles[3].value);
        Assert.Equal (Constants.CashboxAnotherSum, Label (5));

        cash.OnSelectDefaultSum ("5");
        // 99 is below 100, 15001 is above 15000, and abc is not a number. Each is toasted, and the
        // prompt stays open for another try.
        foreach (var wrong in new[] { "99", "15001", "abc" })
        {
            Press (Constants.DialogOkayButton, wrong);
            Assert.True (NativeDialogs.Instance.Current.IsPrompt);
        }
        Assert.Equal (Enumerable.Repeat (Constants.CashboxInputSumErrorMessage, 3), AndroidDevice.Toasts);
        // 2500 lies in range, so the prompt closes and slot 5 shows "+2 500".
        Press (Constants.DialogOkayButton, "2500");
        Assert.Null (NativeDialogs.Instance.Current);
        Assert.Equal ("+2 500", Label (5));
        Assert.Equal (2500, PayOnPage ().Sum);
        WebView.Finish ("bill_visa_ok");
        // A paid custom sum is saved for the card tab, and its preset index is set to -1.
        Assert.Equal (2500, Session.TempOtherBillingSum[0]);
        Assert.Equal (-1, Session.TempIndexBillingSum[0]);
    }

    /// <summary>The card picker always offers the new card; the phone picker lists formatted numbers with the current one selected and adds a number, re-asking for an invalid one.</summary>
    [Fact]
    public void NumberPickersChooseOrAddANumber ()
    {
        Open (PaymentType.CreditCard, u =>
        {
            u.Cards.Add (Card1);
            u.Mobiles.AddRange (new[] { "79031112233", "79265550102" });
        });
        // With one saved card and no confirmed number, that card is shown.
        Assert.Equal (Card1, cash.numberInput.text);
        cash.OnSelectNumber ();
        var picker = NativePicker.Instance.Current;
        // The card picker lists the saved cards followed by the new-card entry.
        Assert.Equal (new[] { Card1, Constants.CashboxNewCard }, picker.Items);
        Assert.Equal (Constants.DialogTitleLbl, picker.Title);
        NativePicker.Instance.Pick (1);
        Assert.Equal (Constants.CashboxNewCard, cash.numberInput.text);
        cash.OnSelectNumber ();
        Assert.Equal (new[] { Card1, Constants.CashboxNewCard }, NativePicker.Instance.Current.Items);
        // After the new card is chosen, reopening the picker preselects it at index 1.
        Assert.Equal (1, NativePicker.Instance.Current.SelectedIndex);
        NativePicker.Instance.Cancel ();

        cash.TogglePaymentType (PaymentType.Mobile);
        // The mobile tab shows the last phone in the list.
        Assert.Equal ("+7 (926) 555-01-02", cash.numberInput.text);
        cash.OnSelectNumber ();
        // Phones are listed formatted and followed by an add entry; the shown number is
        // preselected.
        Assert.Equal (new[] { "+7 (903) 111-22-33", "+7 (926) 555-01-02", Constants.DialogAddButton }, NativePicker.Instance.Current.Items);
        Assert.Equal (Constants.DialogMobileTitleLbl, NativePicker.Instance.Current.Title);
        Assert.Equal (1, NativePicker.Instance.Current.SelectedIndex);
        // Index 2 is the add entry, which opens a phone prompt.
        NativePicker.Instance.Pick (2);
        // Three digits are rejected with a toast, and the prompt stays open.
        Press (Constants.DialogOkayButton, "123");
        Assert.Equal (Constants.PhoneFieldError, AndroidDevice.Toasts.Single ());
        // A number with a leading 8 and spaces is accepted and shown with +7.
        Press (Constants.DialogOkayButton, "8 903 444 55 66");
        Assert.Equal ("+7 (903) 444-55-66", cash.numberInput.text);
        // The added phone is appended to the session list in display form.
        Assert.Equal (new[] { "+7 (903) 111-22-33", "+7 (926) 555-01-02", "+7 (903) 444-55-66" }, Session.Mobiles);
        cash.OnSelectNumber ();
        NativePicker.Instance.Pick (0);
        Assert.Equal ("+7 (903) 111-22-33", cash.numberInput.text);
    }

    /// <summary>Confirm: registration first, a toast without a number, server errors (validation/generic), settings reloaded.</summary>
    [Fact]
    public void ConfirmGuardsAndServerErrors ()
    {
        // Opened on mobile with no e-mail on the account.
        Open (PaymentType.Mobile, email: false);
        // Without an e-mail, confirm opens the registration popup in billing mode instead of
        // paying.
        cash.OnConfirmPayment ();
        Assert.True (PopupManager.IsPopupOpened ("RegistrationPopup"));
        Assert.Equal (RegistrationType.Billing, Session.RegistrationPopupType);
        var changed = false;
        // Setting the e-mail through the server helper lifts the registration guard.
        ServerHelper.ChangeEmail ("player@mail.example", () => changed = true, null);
        Until (() => changed);
        cash.OnConfirmPayment ();
        // No phone is chosen yet, so confirm only toasts and makes no payment.
        Assert.Equal (Constants.CashboxSelectMobileErrorMessage, AndroidDevice.Toasts.Single ());
        Assert.True (cash.applyCollider.enabled && Idle && Last () == null);

        cash.TogglePaymentType (PaymentType.CreditCard);
        // Lowering the server's card maximum to 200 makes the default 500 fail server validation.
        lock (Server.Lock)
            Server.Cashier["cc"].Max = 200;
        var from = Requests ();
        cash.OnConfirmPayment ();
        Until (() => cash.applyCollider.enabled && Idle);
        // The server's message is shown, and the cashier settings are fetched again, so the
        // session holds the new maximum.
        Assert.Equal ("Sum must be from 100 to 200", Dialog);
        Assert.True (Asked ("POST /cashier/settings", from) && Last () == null);
        Assert.Equal (200, Session.CashierSettingsDictionary["cc"].DepositRange.Max);
        Press (Constants.DialogOkayButton);

        cash.TogglePaymentType (PaymentType.Mobile);
        cash.OnSelectNumber ();
        Press (Constants.DialogOkayButton, "9161234567");
        // With the server stopped, confirm ends with the generic server error, and the deposit
        // flag stays unset.
        Server.Stop ();
        cash.OnConfirmPayment ();
        Until (() => cash.applyCollider.enabled && Idle);
        Assert.Equal (Constants.ServerError, Dialog);
        Assert.False (Session.IsCashInDep);
    }

    /// <summary>A saved card is a rebill; page results bill_visa_fail (server reason/generic/offline), pressedNavClose, other; no page.</summary>
    [Fact]
    public void CardPaymentResultsAreHandled ()
    {
        // One saved card, so confirm rebills it directly without a page.
        Open (PaymentType.CreditCard, u => u.Cards.Add (Card1));
        cash.OnConfirmPayment ();
        Until (() => Dialog == Constants.VisaReBillingSuccessMessage);
        Assert.True (Last ().Card == Card1 && Last ().Status == "ok" && !WebView.IsOpen && cash.applyCollider.enabled);
        Press (Constants.DialogOkayButton);
        // The rebill of CardRub[1] = 500 lands in the balance after OK.
        Until (() => Idle && Session.Balance == 500 && Session.IsCashInDep);
        Assert.Equal (1, Session.TempIndexBillingSum[0]);

        // Choosing the new-card entry sends later confirms to the payment page.
        cash.OnNumberSelectedAction (Constants.CashboxNewCard);
        // The server marks the payment failed with a reason, and the fail result makes the screen
        // show that reason.
        Server.CompletePayment (PayOnPage ().Id, false, reason: "Card declined by the bank");
        WebView.Finish ("bill_visa_fail");
        Until (() => Idle && Dialog == "Card declined by the bank");
        Assert.True (cash.applyCollider.enabled);
        Press (Constants.DialogOkayButton);
        // With the stored error cleared, the same failure falls back to the generic failure
        // message.
        lock (Server.Lock)
            user.LastBillingError.Clear ();
        PayOnPage ();
        WebView.Finish ("bill_visa_fail");
        Until (() => Idle && Dialog == Constants.VisaBillingFailureMessage);
        Press (Constants.DialogOkayButton);
        PayOnPage ();
        // Offline, the failure message appears at once and no last-error request is sent.
        AndroidDevice.NetworkAvailable = false;
        var from = Requests ();
        WebView.Finish ("bill_visa_fail");
        Assert.Equal (Constants.VisaBillingFailureMessage, Dialog);
        Assert.True (Idle && !Asked ("POST /cashier/lasterror", from));
        Press (Constants.DialogOkayButton);
        AndroidDevice.NetworkAvailable = true;

        PayOnPage ();
        // Closing the page by its navigation control shows no dialog and only logs the back press.
        WebView.Finish ("pressedNavClose");
        Assert.True (Dialog == null && cash.applyCollider.enabled && Idle);
        Assert.Contains (Engine.Log, l => l.Contains ("Back button clicked"));
        PayOnPage ();
        // Any other result string is treated as an unexpected response.
        WebView.Finish ("timeout");
        Assert.Equal (Constants.UnexpectedServerResponse, Dialog);
        Assert.True (cash.applyCollider.enabled && Idle);
        Press (Constants.DialogOkayButton);

        // Offline before confirm: no page opens, no dialog shows, and the balance stays at 500.
        AndroidDevice.NetworkAvailable = false;
        cash.OnConfirmPayment ();
        Until (() => cash.applyCollider.enabled && Idle);
        Assert.False (WebView.IsOpen || Session.IsWebViewOpened);
        Assert.Null (Dialog);
        Assert.Equal (500, Session.Balance);
    }

    /// <summary>A QIWI payment opens QiwiPopup with the sum and number in session.PaymentDetails and remembers the preset.</summary>
    [Fact]
    public void QiwiPaymentOpensQiwiPopup ()
    {
        // One phone on file, which becomes the QIWI number.
        Open (PaymentType.QIWI, u => u.Mobiles.Add ("79031112233"));
        // Preset 0 on the QIWI tab is QiwiRub[0] = 50.
        cash.OnSelectDefaultSum ("0");
        cash.OnConfirmPayment ();
        // A QIWI payment hands over to QiwiPopup, which gets the sum and the formatted phone
        // through the session's payment details.
        Until (() => PopupManager.IsPopupOpened ("QiwiPopup") && Idle);
        Assert.True (Last ().Type == "qiwi" && Last ().Number == "79031112233" && Last ().Sum == 50);
        Assert.Equal (50, Session.PaymentDetails.Sum);
        Assert.Equal ("+7 (903) 111-22-33", Session.PaymentDetails.PhoneNumber);
        Assert.Equal (0, Session.TempIndexBillingSum[1]);
        Assert.True (Session.IsCashInDep && cash.applyCollider.enabled);
    }
}
