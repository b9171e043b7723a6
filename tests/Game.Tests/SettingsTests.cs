/*
 * Tests the settings, registration link, support and date-picker popups. Each popup is built as a
 * prefab from code, opened through PopupManager and driven through its handlers with native
 * prompts and pickers. Field builds an input whose label holds the child objects the controller
 * reads. Fill adds a child component for every public component field still null. Settings,
 * Registration, Support and DatePicker each register a prefab, open it and run a frame before
 * returning the controller. Online starts the server and registers a player for tests that save to
 * it; the other tests run without a server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Server;
using UnityEngine;
using UnitySlot;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Settings, support and birth-date picker pop-ups.</summary>
public class SettingsTests : TestBase
{
    /// <summary>
    /// Latest toast, or null when none was shown.
    /// </summary>
    static string Toast => AndroidDevice.Toasts.LastOrDefault ();

    /// <summary>
    /// Builds an input named name plus Input. Its label child holds a warning icon, the background
    /// sprite whose name marks the field good or bad, and a hidden label carrying the localization
    /// key.
    /// </summary>
    static UIInput Field (GameObject parent, string name, string key, out GameObject label)
    {
        var input = Add<UIInput> (name + "Input", parent);
        (label = Child (name + "Label", input.gameObject)).AddComponent<UILabel> ();
        Add<UISprite> ("WarningIcon", label);
        Add<UISprite> ("Background", label);
        Add<UILabel> ("HiddenInputLabel", label).gameObject.AddComponent<UILocalize> ().key = key;
        return input;
    }

    /// <summary>
    /// Sprite name of the label's background, compared with the good and bad field sprites.
    /// </summary>
    static string Background (GameObject label)
    {
        return label.transform.Find ("Background").GetComponent<UISprite> ().spriteName;
    }

    /// <summary>
    /// For each public field of T whose type is a component and whose value is still null, adds a
    /// child named after the field with that component. Fields set by hand beforehand are kept, and
    /// c is returned for chaining.
    /// </summary>
    static T Fill<T> (T c) where T : Component
    {
        foreach (var f in typeof (T).GetFields ().Where (f => f.GetValue (c) == null && typeof (Component).IsAssignableFrom (f.FieldType)))
            f.SetValue (c, Child (f.Name, c.gameObject).AddComponent (f.FieldType));
        return c;
    }

    /// <summary>
    /// Prefab factory for the Setting popup. It has three tabs (options, form, EULA), form steps 1
    /// and 2 with their inputs, and three EULA pages.
    /// </summary>
    static GameObject BuildSettings ()
    {
        var c = Add<SettingsController> ("Setting");
        c.gameObject.AddComponent<SettingsFieldsChecker> ();
        c.ActiveTabList = new[] { "Options", "Form", "Eula" }.Select (n => Child (n, c.gameObject)).ToList ();
        c.ActiveTabList[1].tag = "FormActiveTab";
        c.MusicCheckbox = Add<UIToggle> ("Music", c.gameObject).gameObject;
        c.SoundCheckbox = Add<UIToggle> ("Sound", c.gameObject).gameObject;
        c.NotificationCheckbox = Add<UIToggle> ("Notification", c.gameObject).gameObject;
        c.Language = Child ("Language", c.gameObject);
        var f1 = c.FormStep1 = Child ("Step1", c.ActiveTabList[1]);
        var f2 = c.FormStep2 = Child ("Step2", c.ActiveTabList[1]);
        c.NameInput = Field (f1, "FirstName", "input_name", out c.NameLabel);
        c.SurnameInput = Field (f1, "LastName", "Surname", out c.SurnameLabel);
        // Patronymic, birth-date and phone inputs sit in their own containers, which are stored in
        // the controller's container fields.
        c.PatronymicInput = Field (c.PatronymicContainer = Child ("Box1", f1), "MiddleName", "Patronymic", out c.PatronymicLabel);
        c.BirthDateInput = Field (c.BirthDateContainer = Child ("Box2", f1), "BirthDate", "Birth date", out c.BirthDateLabel);
        c.BirthDateInputBurzh = Field (c.BirthDateContainerBurzh = Child ("Box3", f1), "BirthDateB", "Birth date", out c.BirthDateLabelBurzh);
        // The country field carries a UIPopupList on its input.
        c.CountryPopup = Field (f2, "Country", "input_country", out c.CountryLabel).gameObject.AddComponent<UIPopupList> ();
        c.TownInput = Field (f2, "City", "Town", out c.TownLabel);
        c.PhoneInput = Field (c.PhoneContainer = Child ("Box4", f2), "Phone", "input_phone", out c.PhoneLabel);
        c.PhoneInputBurzh = Field (c.PhoneContainerBurzh = Child ("Box5", f2), "PhoneB", "input_phone", out c.PhoneLabelBurzh);
        c.PostindexInput = Field (f2, "Zip", "input_zipcode", out c.PostindexLabel);
        c.AddressInput = Field (f2, "Address", "Address", out c.AddressLabel);
        c.EULAPages = Enumerable.Range (0, 3).Select (i => Child ("Page" + i, c.ActiveTabList[2])).ToList ();
        // Only the first EULA page starts active, so paging begins at page 1.
        c.EULAPages.Skip (1).ToList ().ForEach (p => p.SetActive (false));
        // The true argument includes inputs on inactive objects, such as the hidden step 2.
        c.UnityControls = c.GetComponentsInChildren<UIInput> (true).ToList ();
        // Fill supplies the remaining component fields, such as the toggles, buttons and labels
        // that the tests read but don't set here.
        return Fill (c).gameObject;
    }

    /// <summary>
    /// Registers the settings prefab and opens it by the given action, or by name. It wires the
    /// country list to copy its value into the country label, then runs a frame so the controller
    /// has started.
    /// </summary>
    static SettingsController Settings (Action open = null)
    {
        Engine.RegisterPrefab ("Setting", BuildSettings);
        (open ?? (() => PopupManager.Open ("Setting"))) ();
        var s = Object.FindObjectOfType<SettingsController> ();
        EventDelegate.Add (s.CountryPopup.onChange, () => s.CountryLabel.GetComponent<UILabel> ().text = s.CountryPopup.value);
        Engine.Run (1);
        return s;
    }

    /// <summary>
    /// Same pattern for the registration popup, which is built entirely by Fill.
    /// </summary>
    static RegistrationPopupController Registration (Action open)
    {
        Engine.RegisterPrefab ("RegistrationPopup", () => Fill (Add<RegistrationPopupController> ("RegistrationPopup")).gameObject);
        open ();
        Engine.Run (1);
        return Object.FindObjectOfType<RegistrationPopupController> ();
    }

    /// <summary>
    /// Starts the server and registers a player; profile edits the first server user before Hall
    /// runs.
    /// </summary>
    void Online (Action<GameServer.User> profile = null)
    {
        StartServer ();
        Register ();
        if (profile != null)
            profile (Server.Users[0]);
        Hall ();
    }

    /// <summary>
    /// Opens the checked prompt for the field behind label and answers OK with text.
    /// </summary>
    static void Check (SettingsController s, GameObject label, string text)
    {
        s.OnInputPopupWithCheck (label);
        Press ("OK", text);
    }

    static void Enter (Action open, string text)
    {
        open ();
        Press ("OK", text);
    }

    /// <summary>
    /// Picks the picker entry whose text equals item.
    /// </summary>
    static void Pick (string item)
    {
        NativePicker.Instance.Pick (Array.IndexOf (NativePicker.Instance.Current.Items, item));
    }

    /// <summary>Form tab restored, fields entered by prompts and pickers, SaveForm saves.</summary>
    [Fact]
    public void SettingsFormSavesProfileOnServer ()
    {
        Online ();
        // Real mode with a saved tab index of 1 opens on the form tab at step 1.
        Session.IsRealMode = true;
        GamePrefs.Add ("SettingsActiveTab", 1);
        var s = Settings ();
        Assert.True (s.ActiveTabList[1].activeSelf && !s.ActiveTabList[0].activeSelf && s.FormStep1.activeSelf && !s.FormStep2.activeSelf);
        Check (s, s.NameLabel, "Ivan");
        Check (s, s.SurnameLabel, "Petrov");
        Enter (() => s.OnInputPopup (s.PatronymicLabel), "Ivanovich");
        s.OpenDatePicker ();
        // The date picker takes its value as Unix seconds.
        NativePicker.Instance.Pick (NativePicker.ToUnixSeconds (new DateTime (1990, 5, 17)));
        // With the male toggle off, the server ends up with Sex 1.
        s.MaleToggle.value = false;
        s.GoToStep2 ();
        Assert.True (s.FormStep2.activeSelf && !s.FormStep1.activeSelf);
        Check (s, s.TownLabel, "Moscow");
        s.ShowCountryPicker ();
        // The country picker opens on Russia in the sorted country list.
        Assert.Equal (Array.IndexOf (Session.GetSortedCountryList (), "Russia"), NativePicker.Instance.Current.SelectedIndex);
        // Choosing Ukraine sets the phone code to +380.
        Pick ("Ukraine");
        Assert.Equal ("+380", s.PhoneCodeInput.text);
        // The phone is still shown as +7 and saved as 7 plus ten digits, whatever phone code is
        // shown.
        Enter (s.ShowPhonePopup, "9123456789");
        Assert.Equal ("+7 (912) 345-67-89", s.PhoneInput.value);
        Enter (s.ShowZipcodePopup, "101000");
        s.SaveForm ();
        // SaveForm sends the profile, and a Saved dialog appears once the server answers.
        Until (() => NativeDialogs.Instance.Current?.Title == "Saved");
        Press ("OK");
        Assert.False (PopupManager.IsPopupOpened ("SystemPopup"));
        var u = Server.Users[0];
        // The server stores the birth date as year-month-day, while the input uses day.month.year.
        Assert.Equal (new object[] { "Ivan", "Petrov", "Ivanovich", "1990-05-17", 1, "Ukraine", "Moscow", "79123456789", "101000" },
            new object[] { u.FirstName, u.LastName, u.MiddleName, u.BirthDate, u.Sex, u.Country, u.City, u.Mobile, u.ZipCode });
    }

    /// <summary>Toggles change the session and volume button; poll, focus, tab saved.</summary>
    [Fact]
    public void TogglesFollowSessionAndTabIsSavedOnClose ()
    {
        // A saved tab index of 2 still opens the options tab, index 0, in this test.
        GamePrefs.Add ("SettingsActiveTab", 2);
        Sprite on = new Sprite (), off = new Sprite ();
        var button = Add<UIButton> ("Volume");
        // The volume button is found by its tag; DisableButton sets its normal sprite from the
        // sound state.
        button.gameObject.tag = "VolumeButton";
        button.normalSprite2D = on;
        button.disabledSprite2D = off;
        button.gameObject.AddComponent<DisableButton> ();
        // Registers notification settings so that the notification toggle starts on.
        NotificationCenter.Instance.RegisterNotificationSettings ();
        var s = Settings ();
        Assert.True (s.ActiveTabList[0].activeSelf);
        var music = s.MusicCheckbox.GetComponent<UIToggle> ();
        var notification = s.NotificationCheckbox.GetComponent<UIToggle> ();
        Assert.True (music.value && notification.value);
        // Turning music off alone keeps the on sprite; once sound is off too, the button shows
        // off.
        s.RevertMusicState ();
        Assert.False (Session.IsPlayMusic);
        Assert.Same (on, button.normalSprite2D);
        s.RevertSoundState ();
        Assert.False (Session.IsPlaySound);
        Assert.Same (off, button.normalSprite2D);
        // Turning notifications off clears the scheduled notifications and flags the setting as
        // changed.
        s.RevertNotificationState ();
        Assert.False (Session.IsShowNotification);
        Assert.Empty (NotificationCenter.Instance.Scheduled);
        Assert.True (Session.IsNotificationSettingChanged);
        // Within 110 frames, the controller refreshes the notification toggle from the session.
        Engine.Run (110);
        Assert.False (notification.value);
        // Regaining focus refreshes the music toggle.
        Engine.ApplicationFocus (true);
        Assert.False (music.value);
        // Closing saves the shown tab, 0, to GamePrefs.
        s.OnClosePopup ();
        Engine.Run (1);
        Assert.Equal (0, GamePrefs.GetInt ("SettingsActiveTab"));
    }

    /// <summary>Agreement box and Accept; Accept closes settings only for the cash-out flow.</summary>
    [Fact]
    public void AcceptAgreementClosesSettingsOnlyForCashOut ()
    {
        Session.IsRealMode = true;
        // Registration is opened first; settings opened through it show the EULA tab.
        var r = Registration (() => PopupManager.Open ("RegistrationPopup"));
        var s = Settings (r.OnOpenUserAgreementSettings);
        Assert.True (s.ActiveTabList[2].activeSelf);
        s.AcceptAgreementCheckbox.value = false;
        // An unchecked box disables Accept and shows the prompt text.
        s.CheckAcceptAgreement ();
        Assert.False (s.AcceptButton.isEnabled);
        Assert.Equal ("Accept the agreement", s.AcceptLabel.text);
        s.AcceptAgreementCheckbox.value = true;
        s.CheckAcceptAgreement ();
        // Checking the box enables Accept and records acceptance in the session.
        Assert.True (s.AcceptButton.isEnabled && Session.SessionAcceptAgreement);
        // Accepting from the registration flow closes settings and ticks the registration
        // checkbox.
        s.AcceptAgreement ();
        Assert.Equal ("Agreement accepted", s.AcceptLabel.text);
        Engine.Run (1);
        Assert.False (PopupManager.IsPopupOpened ("Setting"));
        Assert.True (r.AcceptAgreementCheckbox.value);
        PopupManager.Close ("RegistrationPopup");
        Engine.Run (1);
        // Opened on its own, settings shows the agreement already accepted with Accept disabled,
        // and AcceptAgreement leaves the popup open.
        s = Settings ();
        Assert.True (s.AcceptAgreementCheckbox.value);
        Assert.False (s.AcceptButton.isEnabled);
        s.AcceptAgreement ();
        Engine.Run (1);
        Assert.True (PopupManager.IsPopupOpened ("Setting"));
    }

    /// <summary>Prompt checks for names, town, zip and phone; no country; the step checks.</summary>
    [Fact]
    public void FormFieldsAndStepsRejectBadInput ()
    {
        Session.IsRealMode = true;
        GamePrefs.Add ("SettingsActiveTab", 1);
        var s = Settings ();
        // With the country label empty, cancelling the picker toasts that the country must be
        // filled.
        s.CountryLabel.GetComponent<UILabel> ().text = "";
        s.ShowCountryPicker ();
        NativePicker.Instance.Cancel ();
        Assert.Equal ("Fill in the field: Country", Toast);
        // A hyphenated name is rejected, and the field background turns bad.
        Check (s, s.NameLabel, "Anna-Maria");
        Assert.Equal ("Wrong value in the field: Name", Toast);
        Assert.Equal ("textfields_anketa_bad", Background (s.NameLabel));
        // Whitespace counts as empty: the prompt reopens, and Cancel resets the background to
        // good.
        Check (s, s.NameLabel, "  ");
        Assert.Equal ("Fill in the field: Name", Toast);
        Assert.Equal ("Name", NativeDialogs.Instance.Current.Message);
        Press ("Cancel");
        Assert.Equal ("textfields_anketa_good", Background (s.NameLabel));
        // Town rejects the exclamation mark but accepts a hyphen and digits further down.
        Check (s, s.TownLabel, "Town!");
        Assert.Equal ("Wrong value in the field: Town", Toast);
        // Step 2 is refused while the name is empty, and the toast names that field.
        s.GoToStep2 ();
        Assert.Equal ("Fill in the field: Name", Toast);
        Assert.True (s.FormStep1.activeSelf && !s.FormStep2.activeSelf);
        Check (s, s.NameLabel, "Anna");
        Check (s, s.SurnameLabel, "Li");
        s.GoToStep2 ();
        Assert.Equal ("Fill in the field: Birth date", Toast);
        // The date picker reports through the dateRefreshed event, and the input shows
        // day.month.year.
        EventMessenger.Instance.Broadcast ("dateRefreshed", new DateTime (1990, 2, 3));
        Assert.Equal ("03.02.1990", s.BirthDateInput.value);
        s.GoToStep2 ();
        Assert.True (s.FormStep2.activeSelf);
        // A zip with # is rejected and the field stays empty; letters and a space are accepted.
        Enter (s.ShowZipcodePopup, "12#4");
        Assert.Equal (Constants.PostindexFieldError, Toast);
        Assert.Equal ("", s.PostindexInput.value);
        Enter (s.ShowZipcodePopup, "SW1A 1AA");
        // Saving is refused while the town is empty.
        s.SaveForm ();
        Assert.Equal ("Fill in the field: Town", Toast);
        Check (s, s.TownLabel, "Saint-Petersburg 2");
        // An empty phone is toasted and the prompt stays open, so the next Press answers it again.
        Enter (s.ShowPhonePopup, "");
        Assert.Equal ("Fill in the field: Phone", Toast);
        Press ("OK", "123");
        Assert.Equal ("Wrong phone number", Toast);
        Press ("OK", "8 912 345 67 89");
        Assert.Equal ("+7 (912) 345-67-89", s.PhoneInput.value);
        // Without a server, the zip still reaches the session.
        s.SaveForm ();
        Assert.Equal ("SW1A 1AA", Session.ZipCode);
    }

    /// <summary>Save errors are toasted; a mobile error reloads the user.</summary>
    [Fact]
    public void SaveErrorsToastAndMobileErrorReloadsUser ()
    {
        // The server profile has a 2015 birth date, which the server rejects on save.
        Online (u => { u.FirstName = "Ivan"; u.LastName = "Petrov"; u.BirthDate = "2015-01-01"; u.City = "Moscow"; u.Mobile = "79001112233"; });
        var s = Settings ();
        // Counts user-info requests, to tell whether the user was reloaded.
        Func<int> infos = () => Server.Requests.Count (r => r == "POST /user/info");
        var before = infos ();
        s.SaveForm ();
        Until (() => Toast == "Birth date is not valid");
        Engine.Run (5);
        // A birth-date error is only toasted: a few frames later, no user-info request has been
        // made.
        Assert.Equal (before, infos ());
        // An invalid session mobile with blank inputs leads SaveUserData into a mobile error.
        Session.Mobile = "12";
        s.PhoneInput.value = "";
        s.BirthDateInput.value = "";
        // SaveUserData is private, so it is called by reflection.
        typeof (SettingsController).GetMethod ("SaveUserData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (s, null);
        Until (() => s.PhoneInput.value != "");
        // The mobile error reloads the user, refilling phone and birth date from the server
        // record, with exactly one more user-info request.
        Assert.Equal ("+7 (900) 111-22-33", s.PhoneInput.value);
        Assert.Equal ("01.01.2015", s.BirthDateInput.value);
        Assert.Contains ("Mobile is not valid", Toast);
        Assert.Equal (before + 1, infos ());
    }

    /// <summary>E-mail label opens registration and follows the e-mail; EULA paging; CopyLogin.</summary>
    [Fact]
    public void EmailLabelEulaPagingAndCopyLogin ()
    {
        Online ();
        var s = Settings ();
        // No e-mail on the account yet, so the label is empty.
        Assert.Equal ("", s.EmailLabel.text);
        var r = Registration (s.ShowEmailPopup);
        // Opened from settings, the registration popup is in settings mode.
        Assert.Equal (RegistrationType.Settings, Session.RegistrationPopupType);
        // The e-mail that the device chooser will return.
        AndroidDevice.ChooserEmail = "new@mail.test";
        r.ShowNativeInput ();
        Engine.Run (1);
        r.ContinueRegistration ();
        // The label follows the new e-mail once the server has it.
        Until (() => s.EmailLabel.text == "new@mail.test");
        Assert.Equal ("new@mail.test", Server.Users[0].Email);
        PopupManager.Close ("RegistrationPopup");
        Engine.Run (1);
        s.ShowEmailPopup ();
        // With an e-mail set, the label no longer opens registration.
        Assert.False (PopupManager.IsPopupOpened ("RegistrationPopup"));
        Assert.Equal (new[] { "3", "1" }, new[] { s.TotalPagesLabel.text, s.CurrentPageLabel.text });
        var shown = new List<string> ();
        // From page 1 of 3: next gives 2, next gives 3, next stays at 3, previous gives 2, first
        // gives 1, previous stays at 1, and last gives 3. Only the current page is active.
        foreach (var turn in new Action[] { s.NextPage, s.NextPage, s.NextPage, s.PreviousPage, s.FirstPage, s.PreviousPage, s.LastPage })
        {
            turn ();
            shown.Add (s.CurrentPageLabel.text + string.Concat (s.EULAPages.Select (p => p.activeSelf ? "+" : "-")));
        }
        Assert.Equal (new[] { "2-+-", "3--+", "3--+", "2-+-", "1+--", "1+--", "3--+" }, shown);
        // The login copied is the server's FakeName, followed by a toast.
        s.CopyLogin (s.LoginLabel);
        Assert.Equal (Server.Users[0].FakeName, UniPasteBoard.GetClipBoardString ());
        Assert.Equal ("Login copied", Toast);
    }

    /// <summary>
    /// Builds the support popup. The two input transforms are the inputs that carry a Background
    /// sprite, and the subject list copies its value into the current-subject label.
    /// </summary>
    static SupportController Support ()
    {
        Engine.RegisterPrefab ("Support", () =>
        {
            var c = Add<SupportController> ("Support");
            c.NameInputTransform = Add<UISprite> ("Background", Add<UIInput> ("Name", c.gameObject).gameObject).transform.parent;
            c.MessageInputTransform = Add<UISprite> ("Background", Add<UIInput> ("Message", c.gameObject).gameObject).transform.parent;
            return Fill (c).gameObject;
        });
        PopupManager.Open ("Support");
        var s = Object.FindObjectOfType<SupportController> ();
        EventDelegate.Add (s.SubjectsPopup.onChange, () => s.CurrentSubject.text = s.SubjectsPopup.value);
        Engine.Run (1);
        return s;
    }

    /// <summary>Subject, name and message sent to the server; OK closes the pop-ups.</summary>
    [Fact]
    public void SupportSendsMessageToServer ()
    {
        Online (u => u.Email = "ivan@mail.test");
        var s = Support ();
        s.OnSubjectPicker ();
        Pick ("Technical support");
        Enter (s.OnInputName, "Ivan");
        Enter (s.OnInputMessage, "The game freezes after a spin");
        // Sending waits for a Sent dialog; OK then closes both the dialog and the support popup.
        s.Send ();
        Until (() => NativeDialogs.Instance.Current?.Title == "Sent");
        Press ("OK");
        Engine.Run (1);
        Assert.False (PopupManager.IsPopupOpened ("Support") || PopupManager.IsPopupOpened ("SystemPopup"));
        var m = Assert.Single (Server.SupportMessages);
        // The server receives a subject text that differs from the picked entry, along with the
        // login, the typed name and the account e-mail.
        Assert.Equal (new[] { Server.Users[0].Login, "Ivan", "ivan@mail.test", "Вопрос технической службе поддержки", "The game freezes after a spin" },
            new[] { m.Login, m.Name, m.Email, m.Subject, m.Message });
    }

    /// <summary>Registration first, both field errors, prompts re-ask, server error toasted.</summary>
    [Fact]
    public void SupportChecksFieldsRegistrationAndServerError ()
    {
        var s = Support ();
        // With no e-mail, Send opens registration in support mode.
        Registration (s.Send);
        Assert.Equal (RegistrationType.Support, Session.RegistrationPopupType);
        // The e-mail is set in the session directly, so Send passes the registration check.
        Session.UserData.Profile.UserContact.Email = "ivan@mail.test";
        AndroidDevice.Toasts.Clear ();
        s.Send ();
        // With both fields empty, the message error is toasted first, then the name error.
        Assert.Equal (new[] { "The message must have at least 11 characters", "Enter your name" }, AndroidDevice.Toasts);
        // A whitespace-only name is rejected, and the prompt stays open for the next answer.
        Enter (s.OnInputName, "  ");
        Assert.Equal ("Enter your name", Toast);
        Press ("OK", "Ivan");
        // " Too short " is rejected with 9 characters once trimmed, under 11; "Hello there" has 11
        // and closes the prompt.
        Enter (s.OnInputMessage, " Too short ");
        Assert.Equal ("The message must have at least 11 characters", Toast);
        Press ("OK", "Hello there");
        Assert.Null (NativeDialogs.Instance.Current);
        s.Send ();
        // No server is running, so Send ends with the server-error toast and no SystemPopup, and
        // support stays open.
        Until (() => Toast == Constants.ServerError);
        Assert.False (PopupManager.IsPopupOpened ("SystemPopup"));
        Assert.True (PopupManager.IsPopupOpened ("Support"));
    }

    /// <summary>
    /// Builds the date picker with five month labels and red as the selected colour; each roll is
    /// recoloured when its value changes.
    /// </summary>
    static CustomDatePickerController DatePicker ()
    {
        Engine.RegisterPrefab ("CustomDatePickerPopup", () =>
        {
            var c = Fill (Add<CustomDatePickerController> ("CustomDatePickerPopup"));
            c.MonthsLabelList = Enumerable.Range (0, 5).Select (i => Add<UILabel> ("Month" + i, c.gameObject)).ToList ();
            c.selectedItemsColor = new Color (1f, 0f, 0f);
            EventDelegate.Add (c.DaysPicker.onPickerValueUpdated, c.RecolorDaysRoll);
            EventDelegate.Add (c.MonthsPicker.onPickerValueUpdated, c.RecolorMonthsRoll);
            EventDelegate.Add (c.YearsPicker.onPickerValueUpdated, c.RecolorYearsRoll);
            return c.gameObject;
        });
        PopupManager.Open ("CustomDatePickerPopup");
        Engine.Run (1);
        return Object.FindObjectOfType<CustomDatePickerController> ();
    }

    /// <summary>Starts on the birth date; ClosePopup sends the picked date, kept within the month, to settings.</summary>
    [Fact]
    public void DatePickerSendsPickedDateToSettings ()
    {
        Session.BirthDate = new DateTime (1985, 3, 10);
        var s = Settings ();
        var d = DatePicker ();
        // Opens on the session's birth date.
        Assert.Equal (("March", 10, 1985), (d.MonthsPicker.CurrentLabelText, d.DaysPicker.CurrentValue, d.YearsPicker.CurrentValue));
        d.YearsPicker.SelectValue (1992);
        d.MonthsPicker.Select (0);
        // Day 31 is picked in January, then February is chosen, and the day is clamped to 29
        // because 1992 is a leap year.
        d.DaysPicker.SelectValue (31);
        d.MonthsPicker.Select (1);
        // ClosePopup writes the date into the settings birth-date input as day.month.year.
        d.ClosePopup ();
        Assert.Equal ("29.02.1992", s.BirthDateInput.value);
        Engine.Run (1);
        Assert.False (PopupManager.IsPopupOpened ("CustomDatePickerPopup"));
    }

    /// <summary>Year bounds, start 18 years back, days per month and leap year, colours.</summary>
    [Fact]
    public void DatePickerBoundsStartDayCountAndColours ()
    {
        var now = DateTime.Now;
        var d = DatePicker ();
        // Years span now-70 to now-17 and start at now-18, on today's month and day.
        Assert.Equal ((now.Year - 70, now.Year - 17, now.Year - 18), (d.YearsPicker.min, d.YearsPicker.max, d.YearsPicker.CurrentValue));
        Assert.Equal ((Constants.MonthsArray[now.Month - 1], now.Day), (d.MonthsPicker.CurrentLabelText, d.DaysPicker.CurrentValue));
        // The month labels show the first five month names.
        Assert.Equal (Constants.MonthsArray.Take (5), d.MonthsLabelList.Select (l => l.text));
        var maxes = new List<int> ();
        // Month indexes start at 0. February 2001 gives a max of 29, February 2000 gives 30, April
        // 2000 gives 31, and January 2000 gives 32, so max is one past the last day.
        foreach (var (year, month) in new[] { (2001, 1), (2000, 1), (2000, 3), (2000, 0) })
        {
            d.YearsPicker.SelectValue (year);
            d.MonthsPicker.Select (month);
            maxes.Add (d.DaysPicker.max);
        }
        Assert.Equal (new[] { 29, 30, 31, 32 }, maxes);
        // Of the five visible labels, only the middle one has the red selected colour.
        foreach (var picker in new IPPickerBase[] { d.DaysPicker, d.MonthsPicker, d.YearsPicker })
            Assert.Equal (new[] { 0f, 0f, 1f, 0f, 0f }, picker.uiLabels.Select (l => l.color.r));
    }
}
