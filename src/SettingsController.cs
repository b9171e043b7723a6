/*
 * Drives a settings popup with sound, music and notification toggles, a two-step personal data
 * form and a paged agreement view. Start fills every control from the shared session and restores
 * the last tab, while the toggle handlers flip session flags directly. Form fields are edited
 * through native prompts and pickers; their callbacks check the text, set the field's Background
 * and WarningIcon children and copy the value into the matching UIInput. SaveForm validates step 2
 * through a SettingsFieldsChecker found in the scene, writes the inputs back to the session and
 * sends them to the server. The activeControl field links each text prompt to its callback,
 * because the callbacks receive only the typed value and the pressed button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;
using Core.Server.Response;
using UnitySlot;

public class SettingsController : BaseController
{
    public List<GameObject> ActiveTabList;
    public GameObject MusicCheckbox;
    public GameObject SoundCheckbox;
    public GameObject NotificationCheckbox;
    public UILabel VersionLabel;
    public UILabel LoginLabel;
    public GameObject Language;

    public GameObject FormStep1;
    public GameObject FormStep2;

    public UIInput NameInput;
    public UIInput SurnameInput;
    public UIInput PatronymicInput;
    public UIInput BirthDateInput;
    public UIInput BirthDateInputBurzh;
    public UIToggle MaleToggle;
    public UIToggle FemaleToggle;
    public UIPopupList CountryPopup;
    public UIInput TownInput;
    public UILabel PhoneCodeInput;
    public UIInput PhoneInputBurzh;
    public UIInput PhoneInput;
    public UIInput PostindexInput;
    public UIInput AddressInput;
    public UILabel EmailLabel;

    public GameObject NameLabel;
    public GameObject SurnameLabel;
    public GameObject PatronymicLabel;
    public GameObject BirthDateLabel;
    public GameObject BirthDateLabelBurzh;
    public GameObject CountryLabel;
    public GameObject TownLabel;
    public GameObject PhoneLabel;
    public GameObject PhoneLabelBurzh;
    public GameObject PostindexLabel;
    public GameObject AddressLabel;
    public GameObject PatronymicContainer;
    public GameObject BirthDateContainer;
    public GameObject BirthDateContainerBurzh;
    public GameObject PhoneContainerBurzh;
    public GameObject PhoneContainer;

    /// <summary>
    /// Found in the scene in Start; GoToStep2 and SaveForm call it, so they need Start to have run
    /// first.
    /// </summary>
    private SettingsFieldsChecker fieldsChecker;
    /// <summary>
    /// Index into ActiveTabList of the shown tab. It is saved to GamePrefs in OnDisable and
    /// restored in Start when the session is in real mode.
    /// </summary>
    private int lastActiveTabIndex;
    /// <summary>
    /// Holds DateTime.MinValue until OnAddBirthdate stores a picked date. OpenDatePicker tests
    /// against MinValue to choose its starting date.
    /// </summary>
    private DateTime newDate;
    /// <summary>
    /// The label GameObject whose prompt is open. OnInputOK and OnInputOKCheck read it, because the
    /// dialog callback receives only the typed value and the pressed button.
    /// </summary>
    private GameObject activeControl;

    public UIButton AcceptButton;
    public UILabel AcceptLabel;
    public UIToggle AcceptAgreementCheckbox;
    public List<GameObject> EULAPages;
    public UILabel CurrentPageLabel;
    public UILabel TotalPagesLabel;
    public UIScrollView ScrollView;

    public List<UIInput> UnityControls;

    /// <summary>
    /// Zero-based index of the shown agreement page. CurrentPageLabel shows it plus one.
    /// </summary>
    private int currentPageIndex;
    /// <summary>
    /// Set in Start to EULAPages.Count - 1, so with three pages it is 2.
    /// </summary>
    private int lastPageIndex;
    /// <summary>
    /// Chooses between the two sets of phone, patronymic and birth date containers that Start
    /// toggles.
    /// </summary>
    private bool isBurzh = false;

    void Awake()
    {
        // Every listed UIInput component is disabled, so users cannot type into these inputs
        // directly; their values are set from code and from the native dialog callbacks.
        foreach (var control in UnityControls)
        {
            control.enabled = false;
        }
        CountryPopup.enabled = false;
        // SetStartState reads only the session and the inspector references, so it can run here
        // before Start.
        SetStartState();
        isBurzh = false;
    }

    void Start()
    {
        PopupManager.SetDepthForChild(gameObject, 3);
        fieldsChecker = FindObjectOfType<SettingsFieldsChecker>();
        // Outside real mode the first tab is always shown, whatever was saved before.
        lastActiveTabIndex = session.IsRealMode ? GamePrefs.GetInt("SettingsActiveTab") : 0;
        SetActiveTab(GetTabByIndex(lastActiveTabIndex));
        FillCountryList();

        // The listener is removed in OnDisable, which keeps the add and remove calls paired across
        // the object's lifetime.
        EventMessenger.Instance.AddListener<DateTime>("dateRefreshed", OnUserBirthdateRefresh);

        NameInput.value = session.FirstName;
        SurnameInput.value = session.LastName;
        PatronymicInput.value = session.MiddleName;

        // With isBurzh false, as Awake sets it, the standard phone, patronymic and birth date
        // containers are shown and the Burzh ones are hidden.
        PhoneContainer.SetActive(!isBurzh);
        PhoneContainerBurzh.SetActive(isBurzh);
        PatronymicContainer.SetActive(!isBurzh);
        BirthDateContainerBurzh.SetActive(isBurzh);
        BirthDateContainer.SetActive(!isBurzh);

        SetBirthDateAndPhone();

        // Sex 0 selects male and 1 selects female. Any other value leaves both toggles as they are
        // in the scene.
        switch (session.Sex)
        {
            case 0:
                MaleToggle.value = true;
                FemaleToggle.value = false;
                break;
            case 1:
                FemaleToggle.value = true;
                MaleToggle.value = false;
                break;
        }
        TownInput.value = session.City;
        PostindexInput.value = session.ZipCode;
        AddressInput.value = session.Address;

        VersionLabel.text = PhoneUtils.GetApplicationVersion();
        LoginLabel.text = string.Format(Constants.ServerTemplateLogin, session.Profile.FakeName);

        // Keeps the notification toggle in step with the session while this component runs.
        StartCoroutine(UpdateNotificationCheckBox());
        CutEmail(session.UserData.Profile.UserContact.Email);
        currentPageIndex = 0;
        // With an empty page list this gives -1, so NextPage and LastPage do nothing.
        lastPageIndex = EULAPages.Count - 1;
        TotalPagesLabel.text = EULAPages.Count.ToString();
        CurrentPageLabel.text = "1";
        Language.SetActive(false);
    }

    /// <summary>
    /// Country falls back to the session default when none is stored. The mobile number falls back
    /// to the profile contact number when the session has none. A missing birth date leaves the
    /// input empty, and a stored one is written as dd.MM.yyyy, the form SaveForm parses.
    /// </summary>
    void SetBirthDateAndPhone()
    {
        var country = !string.IsNullOrEmpty(session.Country) ? session.Country : session.GetDefaultCountry();

        CountryPopup.value = country;
        string mobile = string.IsNullOrEmpty(session.Mobile) ? session.UserData.Profile.UserContact.Mobile : session.Mobile;
        BirthDateInput.value = session.BirthDate.HasValue ? session.BirthDate.Value.ToString("dd.MM.yyyy") : string.Empty;
        PhoneInput.value = StringUtil.FormatMobile(mobile);
    }

    /// <summary>
    /// Also serves as the handler for the settigsPopup_changeEmail event that ShowEmailPopup
    /// registers. It removes itself after one call, so each registration is used once.
    /// </summary>
    void CutEmail(string email)
    {
        EmailLabel.overflowEllipsis = true;
        // maxLineCount is 0 while the text is wrapped and 1 afterwards. The label therefore ends
        // up showing one line, cut off with an ellipsis.
        EmailLabel.maxLineCount = 0;

        string wrapText;
        NGUIText.WrapText(email, out wrapText, false, false, true);
        EmailLabel.text = wrapText;
        EmailLabel.maxLineCount = 1;
        if (EventMessenger.Instance.IsEventExist("settigsPopup_changeEmail"))
        {
            EventMessenger.Instance.RemoveListener<string>("settigsPopup_changeEmail", CutEmail);
        }
    }

    /// <summary>
    /// Fills the language popup from Localization.knownLanguages and selects the current language.
    /// When the choice changes, the language is applied and stored under AppLanguage, the Constants
    /// texts are reloaded, and the top bar and version label are refreshed.
    /// </summary>
    private void FillLanguage()
    {
        Language.SetActive(true);
        var langPopupList = Language.GetComponent<UIPopupList>();

        foreach (string language in Localization.knownLanguages)
        {
            langPopupList.AddItem(language);
        }

        langPopupList.value = Localization.language;

        EventDelegate.Add(langPopupList.onChange, delegate()
        {
            Localization.language = langPopupList.value;
            GamePrefs.Add("AppLanguage", langPopupList.value);
            Constants.Reload();
            TopBar.Instance.Refresh();
            VersionLabel.text = PhoneUtils.GetApplicationVersion();
        }
        );
    }

    /// <summary>
    /// Handler for the dateRefreshed event. It writes the date in the same dd.MM.yyyy form that
    /// SaveForm parses.
    /// </summary>
    private void OnUserBirthdateRefresh(DateTime dateTime)
    {
        BirthDateInput.value = dateTime.ToString("dd.MM.yyyy");
    }

    /// <summary>
    /// Regaining focus puts the toggles back in line with the session, in case the flags changed
    /// while the app was in the background.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            SetStartState();
        }
    }

    /// <summary>
    /// There is no range check. The index must lie within ActiveTabList, and a stale saved index
    /// outside it would throw.
    /// </summary>
    private GameObject GetTabByIndex(int index)
    {
        return ActiveTabList[index];
    }

    /// <summary>
    /// Checks every 3.5 seconds and sets the toggle only when it differs from
    /// session.IsShowNotification. Unity stops the loop when the component's object is disabled or
    /// destroyed.
    /// </summary>
    IEnumerator UpdateNotificationCheckBox()
    {
        while (true)
        {
            if (NotificationCheckbox.GetComponent<UIToggle>() != null &&
                NotificationCheckbox.GetComponent<UIToggle>().value != session.IsShowNotification)
            {
                NotificationCheckbox.GetComponent<UIToggle>().value = session.IsShowNotification;
            }
            yield return new WaitForSeconds(3.5f);
        }
    }

    void OnDisable()
    {
        GamePrefs.Add("SettingsActiveTab", lastActiveTabIndex);
        EventMessenger.Instance.RemoveListener<DateTime>("dateRefreshed", OnUserBirthdateRefresh);
    }

    /// <summary>
    /// Appends the sorted country list to the popup items and then selects the default country.
    /// SetBirthDateAndPhone later replaces the selection with the stored country.
    /// </summary>
    private void FillCountryList()
    {
        foreach (string country in session.GetSortedCountryList())
        {
            CountryPopup.items.Add(country);
        }
        CountryPopup.value = session.GetDefaultCountry();
    }

    /// <summary>
    /// Hides every tab and shows the given one. A tab tagged FormActiveTab also resets the form to
    /// step 1. The tab's list position is kept so that OnDisable can save it.
    /// </summary>
    private void SetActiveTab(GameObject tab)
    {
        DeactivateAllTabs();
        tab.SetActive(true);
        if (tab.tag.Equals("FormActiveTab"))
        {
            GoToStep1();
        }
        lastActiveTabIndex = ActiveTabList.IndexOf(tab);
    }

    private void DeactivateAllTabs()
    {
        foreach (GameObject tab in ActiveTabList)
        {
            tab.SetActive(false);
        }
    }

    /// <summary>
    /// Copies the music, sound and notification flags into their toggles and skips any reference
    /// that is null.
    /// </summary>
    private void SetStartState()
    {
        if (MusicCheckbox != null)
        {
            MusicCheckbox.GetComponent<UIToggle>().value = session.IsPlayMusic;
        }
        if (SoundCheckbox != null)
        {
            SoundCheckbox.GetComponent<UIToggle>().value = session.IsPlaySound;
        }
        if (NotificationCheckbox != null)
        {
            NotificationCheckbox.GetComponent<UIToggle>().value = session.IsShowNotification;
        }
        if (AcceptAgreementCheckbox != null)
        {
            // The checkbox shows true once the agreement is accepted for good. Until then it shows
            // the session-only choice, and the accept button stays enabled only while the
            // agreement is not yet accepted.
            AcceptAgreementCheckbox.value = session.IsAcceptAgreement ? session.IsAcceptAgreement : session.SessionAcceptAgreement;
            AcceptButton.isEnabled = !session.IsAcceptAgreement;
        }
    }

    /// <summary>
    /// Flips the session music flag and notifies the object tagged VolumeButton if one exists.
    /// DontRequireReceiver keeps SendMessage from raising an error when nothing handles the
    /// message.
    /// </summary>
    public void RevertMusicState()
    {
        session.IsPlayMusic = !session.IsPlayMusic;
        GameObject volumeButtonGO = GameObject.FindGameObjectWithTag("VolumeButton");
        if (volumeButtonGO != null)
        {
            volumeButtonGO.SendMessage("ChangeMusicStateMessage", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void RevertSoundState()
    {
        session.IsPlaySound = !session.IsPlaySound;
        GameObject volumeButtonGO = GameObject.FindGameObjectWithTag("VolumeButton");
        if (volumeButtonGO != null)
        {
            volumeButtonGO.SendMessage("ChangeSoundStateMessage", SendMessageOptions.DontRequireReceiver);
        }
        LogUtil.D(this, "session.isPlaySound: " + session.IsPlaySound);
    }

    public void RevertNotificationState()
    {
        session.IsShowNotification = !session.IsShowNotification;
        // Turning notifications off also clears every notification queued in NotificationCenter.
        // Turning them on schedules nothing here.
        if (!session.IsShowNotification)
        {
            NotificationCenter.Instance.RemoveAllNotification();
        }
        session.IsNotificationSettingChanged = true;
        LogUtil.D(this, "session.isShowNotification: " + session.IsShowNotification);
    }

    /// <summary>
    /// When the agreement is accepted, the checkbox and button are locked to the accepted state.
    /// Otherwise the button follows the checkbox, and the checkbox value is stored as the
    /// session-only choice that SetStartState restores.
    /// </summary>
    public void CheckAcceptAgreement()
    {
        if (session.IsAcceptAgreement)
        {
            AcceptLabel.text = Constants.AgreementAccepted;
            AcceptAgreementCheckbox.value = true;
            AcceptButton.isEnabled = false;
        }
        else
        {
            AcceptLabel.text = Constants.AgreementAccept;
            AcceptButton.isEnabled = AcceptAgreementCheckbox.value;
            session.SessionAcceptAgreement = AcceptAgreementCheckbox.value;
        }
    }

    /// <summary>
    /// Marks the agreement as accepted and refreshes the controls. It closes the popup only when a
    /// cashOut_settingsPopupClosed listener is registered, after broadcasting to that listener.
    /// </summary>
    public void AcceptAgreement()
    {
        session.IsAcceptAgreement = true;
        CheckAcceptAgreement();
        if (EventMessenger.Instance.IsEventExist("cashOut_settingsPopupClosed"))
        {
            EventMessenger.Instance.Broadcast("cashOut_settingsPopupClosed");
            PopupManager.Close("Setting");
        }
    }

    public void GoToStep1()
    {
        GoToStep(FormStep1);
    }

    /// <summary>
    /// Moves to step 2 only when the checker passes step 1. Otherwise the warning text from the
    /// checker is shown as a toast.
    /// </summary>
    public void GoToStep2()
    {
        string warningText;
        if (fieldsChecker.CheckStep1(out warningText))
        {
            GoToStep(FormStep2);
        }
        else
        {
            PhoneUtils.ShowToast(warningText);
        }
    }

    public void SaveForm()
    {
        string warningText;
        if (fieldsChecker.CheckStep2(out warningText))
        {
            // Strips the formatting that FormatMobile added, so the session stores digits only.
            string phone = StringUtil.OnlyDigit(PhoneInput.value);
            session.FirstName = (!string.IsNullOrEmpty(NameInput.value.Trim())) ? NameInput.value.Trim() : string.Empty;
            session.LastName = (!string.IsNullOrEmpty(SurnameInput.value.Trim())) ? SurnameInput.value.Trim() : string.Empty;
            session.MiddleName = (!string.IsNullOrEmpty(PatronymicInput.value.Trim())) ? PatronymicInput.value.Trim() : string.Empty;
            // ParseExact needs the exact dd.MM.yyyy form, as written by OnAddBirthdate and
            // SetBirthDateAndPhone. Any other text throws FormatException.
            session.BirthDate = DateTime.ParseExact(BirthDateInput.value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
            // Stores 0 for male and 1 otherwise, the same codes Start reads back.
            session.Sex = MaleToggle.value ? 0 : 1;
            session.Country = GetCountryName();
            session.City = !string.IsNullOrEmpty(TownInput.value) ? TownInput.value.Trim() : string.Empty;
            session.Mobile = !string.IsNullOrEmpty(phone) ? phone : string.Empty;
            session.ZipCode = !string.IsNullOrEmpty(PostindexInput.value.Trim()) ? PostindexInput.value.Trim() : string.Empty;
            session.Address = !string.IsNullOrEmpty(AddressInput.value.Trim()) ? AddressInput.value.Trim() : string.Empty;
            session.AddMobile(session.Mobile);

            // A system popup stays open while the request runs. Both SaveUserData callbacks lead
            // to CloseSystemPopup: the error one directly, the success one through OnSavedSuccess.
            PopupManager.OpenSystemPopup();
            SaveUserData();
        }
        else
        {
            PhoneUtils.ShowToast(warningText);
        }
    }

    /// <summary>
    /// On success a message box is shown, and its OK button calls OnSavedSuccess. On failure the
    /// system popup is closed and every error message is shown in one toast, one message per line.
    /// </summary>
    private void SaveUserData()
    {
        ServerHelper.SaveUserData(() =>
        {
            NativeDialogs.Instance.ShowMessageBox(Constants.NativeMessageSavedHeader, Constants.NativeMessageSavedText,
                                                  new string[] 
                                                  { 
                                                      Constants.DialogOkayButton 
                                                  }, false, OnSavedSuccess);
        }, delegate(ErrorData error)
        {
            PopupManager.CloseSystemPopup();
            // When the server rejects the mobile number, the user data is loaded again and the
            // country, phone and birth date fields are refilled from the reloaded session.
            if (error.ValidationErrDesc != null && error.ValidationErrDesc.ContainsKey("mobile"))
            {
                ServerHelper.LoadUserData(() =>
                {
                    SetBirthDateAndPhone();
                });
            }

            PhoneUtils.ShowToast(StringUtil.List2Str(error.getAllMessage(), "\n"));
        });
    }

    private void OnSavedSuccess(string value)
    {
        PopupManager.CloseSystemPopup();
        if (EventMessenger.Instance.IsEventExist("cashOut_settingsPopupClosed"))
        {
            EventMessenger.Instance.Broadcast("cashOut_settingsPopupClosed");
            PopupManager.Close("Setting");
        }
    }

    void GoToStep(GameObject _toFormStep)
    {
        FormStep1.SetActive(false);
        FormStep2.SetActive(false);
        _toFormStep.SetActive(true);
    }

    /// <summary>
    /// Returns true when music, sound or both are on, and false only when both are off.
    /// </summary>
    private bool isSoundEnabled()
    {
        bool musicEnabled = session.IsPlayMusic;
        bool soundEnabled = session.IsPlaySound;
        if (!musicEnabled && !soundEnabled)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Converts both corners of a GUI-space rectangle to screen points and rebuilds the rectangle
    /// from them. For example, an offset of (10, 20) maps (0, 0, 100, 50) to (10, 20, 100, 50).
    /// </summary>
    private Rect toScreenRect(Rect rect)
    {
        Vector2 v1 = new Vector2(rect.x, rect.y);
        Vector2 v2 = v1 + new Vector2(rect.width, rect.height);
        v1 = GUIUtility.GUIToScreenPoint(v1);
        v2 = GUIUtility.GUIToScreenPoint(v2);
        return new Rect(v1.x, v1.y, v2.x - v1.x, v2.y - v1.y);
    }

    public void OnClosePopup()
    {
        if (EventMessenger.Instance.IsEventExist("cashOut_settingsPopupClosed"))
        {
            EventMessenger.Instance.Broadcast("cashOut_settingsPopupClosed");
        }
        PopupManager.Close("Setting");
    }

    /// <summary>
    /// Integer division sets the size. With a screen 1080 wide, the width is 540 and the height is
    /// 1080 / 14 = 77, giving the rectangle (270, 77, 540, 77). A country not found in the list
    /// preselects index 0.
    /// </summary>
    public void ShowCountryPicker()
    {
        float widthView = Screen.width / 2;
        float heightView = Screen.width / 14;
        Rect inputRect = new Rect((Screen.width - widthView) / 2, heightView, widthView, heightView);
        int countryMatch = Array.IndexOf(session.GetSortedCountryList(), CountryPopup.value);

        NativePicker.Instance.ShowSimplePicker(inputRect, session.GetSortedCountryList(),
                                               countryMatch > -1 ? countryMatch : 0,
                                               Constants.NativeInputCountryHeader,
                                               Constants.DialogCancelButton,
                                               Constants.DialogOkayButton, null, OnAddCountryAction, OnCanceledCountryAction);
    }

    /// <summary>
    /// Converts the picked index back to a country name and updates the popup, phone code and
    /// label. It then checks the stored postal code again through CheckZipCode.
    /// </summary>
    private void OnAddCountryAction(long countryIndex)
    {
        var warningIco = CountryLabel.transform.Find("WarningIcon").gameObject.GetComponent<UISprite>();
        var background = CountryLabel.transform.Find("Background").gameObject.GetComponent<UISprite>();

        var countryName = session.GetCountryByIndex((int)countryIndex);
        CountryPopup.value = countryName;
        SetCountryPhoneCode(countryName);
        CountryLabel.GetComponent<UILabel>().text = countryName;
        warningIco.enabled = false;
        background.spriteName = "textfields_anketa_normal";
        CheckZipCode();
    }

    /// <summary>
    /// Cancelling while no country is set shows an error toast and reopens the picker, so the
    /// picker keeps returning until a country is chosen.
    /// </summary>
    protected void OnCanceledCountryAction()
    {
        LogUtil.D("[OnPickerCanceledAction]");

        var background = CountryLabel.transform.Find("Background").gameObject.GetComponent<UISprite>();
        if (string.IsNullOrEmpty(CountryLabel.GetComponent<UILabel>().text))
        {
            var warningIco = CountryLabel.transform.Find("WarningIcon").gameObject.GetComponent<UISprite>();
            var fieldText = CountryLabel.transform.Find("HiddenInputLabel").gameObject.GetComponent<UILocalize>().key;
            var fieldLabel = Localization.Get(fieldText);

            warningIco.enabled = false;

            PhoneUtils.ShowToast(string.Format(Constants.FieldError, fieldLabel));
            ShowCountryPicker();
        }

        background.spriteName = "textfields_anketa_good";
    }

    public void OpenDatePicker()
    {
        // The starting date is the last picked date, then the stored birth date, then today minus
        // 18 years.
        DateTime birthDate = newDate != DateTime.MinValue ? newDate : session.BirthDate.HasValue ? session.BirthDate.Value : DateTime.Now.AddYears(-18);

        DateTime valDate = NativePicker.DateTimeForDate(birthDate.Year, birthDate.Month, birthDate.Day);

        float width = Screen.width / 2;
        float height = Screen.width / 3;
        // With a screen 1080 wide, width is 540 and height is 360, giving the GUI rectangle (270,
        // 260, 540, 260) before toScreenRect converts it.
        Rect inputRect = new Rect((Screen.width - width) / 2, height - 100, width, height - 100);

        NativePicker.Instance.ShowDatePicker(toScreenRect(inputRect), valDate, Constants.DialogCancelButton,
                                             Constants.DialogOkayButton, OnAddBirthdate, OnCancelBirthDate);
    }

    /// <summary>
    /// The date goes into both the visible label and BirthDateInput, and SaveForm parses
    /// BirthDateInput.
    /// </summary>
    private void OnAddBirthdate(long val)
    {
        newDate = NativePicker.ConvertToDateTime(val);
        NativePicker.Instance.HidePicker();
        BirthDateLabel.GetComponent<UILabel>().text = newDate.ToString("dd.MM.yyyy");
        BirthDateInput.value = newDate.ToString("dd.MM.yyyy");
        var warningIco = BirthDateLabel.transform.Find("WarningIcon").gameObject.GetComponent<UISprite>();
        var background = BirthDateLabel.transform.Find("Background").gameObject.GetComponent<UISprite>();
        warningIco.enabled = false;
        background.spriteName = "textfields_anketa_normal";
    }

    private void OnCancelBirthDate()
    {
        var warningIco = BirthDateLabel.transform.Find("WarningIcon").gameObject.GetComponent<UISprite>();
        var background = BirthDateLabel.transform.Find("Background").gameObject.GetComponent<UISprite>();
        warningIco.enabled = false;
        background.spriteName = "textfields_anketa_good";
    }

    /// <summary>
    /// The current PhoneInput text is the prompt's default, and the hint shows the expected layout.
    /// </summary>
    public void ShowPhonePopup()
    {
        string phoneHint = "(xxx) xxx-xxxx";

        NativeDialogs.Instance.ShowPromptMessageBox(string.Empty, Constants.NativeInputPhoneHeader,
                                                    PhoneInput.value,
                                                    new string[] 
                                                    { 
                                                        Constants.DialogOkayButton, 
                                                        Constants.DialogCancelButton 
                                                    }, false, OnAddPhoneAction, phoneHint, true);
    }

    private void OnAddPhoneAction(string value, string button)
    {
        var warningIco = PhoneLabel.transform.Find("WarningIcon").gameObject.GetComponent<UISprite>();
        var background = PhoneLabel.transform.Find("Background").gameObject.GetComponent<UISprite>();
        var additionalText = PhoneLabel.transform.Find("HiddenInputLabel").gameObject.GetComponent<UILocalize>().key;
        var fieldLabel = Localization.Get(additionalText);

        // On OK, an empty value marks the field bad and reopens the prompt. A value FormatMobile
        // can format is stored in the label and the input. A value that gives null shows a toast,
        // clears the label and reopens the prompt. Cancel only resets the field's look.
        if (button.Equals(Constants.DialogOkayButton))
        {
            if (string.IsNullOrEmpty(value))
            {
                warningIco.enabled = true;
                warningIco.spriteName = "edit_check_1";
                background.spriteName = "textfields_anketa_bad";
                PhoneUtils.ShowToast(string.Format(Constants.FieldError, fieldLabel));
                ShowPhonePopup();
            }
            else
            {
                string mobile = StringUtil.FormatMobile(value);
                if(mobile != null)
                {
                    warningIco.enabled = false;
                    background.spriteName = "textfields_anketa_normal";
                    PhoneLabel.GetComponent<UILabel>().text = mobile;
                    PhoneInput.value = mobile;
                }
                else
                {
                    PhoneUtils.ShowToast(Constants.PhoneFieldError);
                    PhoneLabel.GetComponent<UILabel>().text = string.Empty;
                    ShowPhonePopup();
                }
            }
        }
        else
        {
            warningIco.enabled = false;
            background.spriteName = "textfields_anketa_good";
        }
    }

    /// <summary>
    /// Does nothing while an email is already shown, so the registration popup opens only when no
    /// email is set. CutEmail is registered first so that it can show the new address.
    /// </summary>
    public void ShowEmailPopup()
    {
        if (!string.IsNullOrEmpty(EmailLabel.text.Trim()))
        {
            return;
        }
        EventMessenger.Instance.AddListener<string>("settigsPopup_changeEmail", CutEmail);
        session.RegistrationPopupType = RegistrationType.Settings;
        PopupManager.Open("RegistrationPopup");
    }

    public void ShowZipcodePopup()
    {
        NativeDialogs.Instance.ShowPromptMessageBox(string.Empty, Constants.NativeInputZipcodeHeader,
                                                    PostindexInput.value,
                                                    new string[] 
                                                    { 
                                                        Constants.DialogOkayButton, 
                                                        Constants.DialogCancelButton 
                                                    }, false, OnAddZipcodeAction);
    }

    /// <summary>
    /// On OK, a code that fails IsValidZipCode clears both the input and the label. A passing code
    /// is stored in both. Cancel only resets the background.
    /// </summary>
    private void OnAddZipcodeAction(string value, string button)
    {
        var background = PostindexLabel.transform.Find("Background").gameObject.GetComponent<UISprite>();

        if (button.Equals(Constants.DialogOkayButton))
        {
            if (!IsValidZipCode(value))
            {
                PostindexInput.value = string.Empty;                
                PostindexLabel.GetComponent<UILabel>().text = string.Empty;
                PhoneUtils.ShowToast(Constants.PostindexFieldError);
            }
            else
            {
                PostindexLabel.GetComponent<UILabel>().text = value;
                PostindexInput.value = value;
                background.spriteName = "textfields_anketa_normal";
            }
        }
        else
        {
            background.spriteName = "textfields_anketa_good";
        }
    }

    /// <summary>
    /// Runs the stored code through the OK branch of OnAddZipcodeAction again, so after a country
    /// change an invalid stored code is cleared. An empty code is skipped.
    /// </summary>
    private void CheckZipCode()
    {
        if (!string.IsNullOrEmpty(PostindexInput.value))
        {
            OnAddZipcodeAction(PostindexInput.value, Constants.DialogOkayButton);
        }
    }

    /// <summary>
    /// Accepts 1 to 20 characters drawn from word characters, hyphens and spaces. For example,
    /// "12345" and "AB1 2CD" pass, while an empty string, 21 characters, or text containing a comma
    /// fails.
    /// </summary>
    public bool IsValidZipCode(string value)
    {
        return Regex.IsMatch(value, "^[\\d\\w\\-\\ ]{1,20}$");
    }

    private void SetCountryPhoneCode(string countryName)
    {
        if (PhoneCodeInput != null)
        {
            PhoneCodeInput.text = session.GetCountryPhoneCode(countryName);
        }
    }

    /// <summary>
    /// An empty country label falls back to the session default country.
    /// </summary>
    private string GetCountryName()
    {
        return !string.IsNullOrEmpty(CountryLabel.GetComponent<UILabel>().text) ? CountryLabel.GetComponent<UILabel>().text : session.GetDefaultCountry();
    }

    /// <summary>
    /// Opens a text prompt titled with the localized label of the field. OnInputOK handles the
    /// result and does not reject empty input.
    /// </summary>
    public void OnInputPopup(GameObject input)
    {
        activeControl = input;
        var fieldText = activeControl.transform.Find("HiddenInputLabel").gameObject.GetComponent<UILocalize>().key;
        var fieldLabel = Localization.Get(fieldText);

        NativeDialogs.Instance.ShowPromptMessageBox(string.Empty, fieldLabel,
                                                    activeControl.GetComponent<UILabel>().text,
                                                    new string[] 
                                                    { 
                                                        Constants.DialogOkayButton, 
                                                        Constants.DialogCancelButton 
                                                    }, false, OnInputOK);
    }


    /// <summary>
    /// For fields whose name contains "Name", the whole value must be Latin or Cyrillic letters.
    /// The match takes the leading run of letters, so "Anna" passes and "Anna-Maria" fails, since
    /// the match "Anna" differs from the input. An empty value passes, because a failed match
    /// yields an empty string.
    /// </summary>
    private void OnInputOK(string value, string button)
    {
        value = value.Trim();
        if (button.Equals(Constants.DialogOkayButton))
        {
            if (activeControl.name.Contains("Name"))
            {
                var output = Regex.Match(value, "^([а-яёa-z]{1,})", RegexOptions.IgnoreCase);
                if (!output.Value.Equals(value))
                {
                    SetFieldInvalid(activeControl, Constants.FieldFillError);
                    return;
                }
            }
            SetFieldValid(activeControl, value);
            activeControl.GetComponent<UILabel>().text = value;
        }
        else
        {
            SetFieldNormal(activeControl);
        }
    }

    /// <summary>
    /// Same as OnInputPopup, but its callback rejects empty input and reopens the prompt.
    /// </summary>
    public void OnInputPopupWithCheck(GameObject input)
    {
        activeControl = input;
        var fieldText = activeControl.transform.Find("HiddenInputLabel").gameObject.GetComponent<UILocalize>().key;
        var fieldLabel = Localization.Get(fieldText);

        NativeDialogs.Instance.ShowPromptMessageBox(string.Empty, fieldLabel,
                                                    activeControl.GetComponent<UILabel>().text,
                                                    new string[] 
                                                    { 
                                                        Constants.DialogOkayButton, 
                                                        Constants.DialogCancelButton 
                                                    }, false, OnInputOKCheck);
    }

    /// <summary>
    /// Checks in this order: empty input reopens the prompt, names must be letters only, and city
    /// names may also hold digits, spaces and hyphens, so "Saint-Denis 2" passes. A value that
    /// fails the name or city check marks the field invalid without reopening the prompt.
    /// </summary>
    private void OnInputOKCheck(string value, string button)
    {
        value = value.Trim();
        if (button.Equals(Constants.DialogOkayButton))
        {
            if (string.IsNullOrEmpty(value.Trim()))
            {
                SetFieldInvalid(activeControl, Constants.FieldError);
                OnInputPopupWithCheck(activeControl);
            }
            else
            {
                if (activeControl.name.Contains("Name"))
                {
                    var output = Regex.Match(value, "^([а-яёa-z]{1,})", RegexOptions.IgnoreCase);
                    if (!output.Value.Equals(value))
                    {
                        SetFieldInvalid(activeControl, Constants.FieldFillError);
                        return;
                    }
                }
                else if (activeControl.name.Contains("City"))
                {
                    var output = Regex.Match(value, "^([а-яёa-z\\s\\-0-9]{1,})", RegexOptions.IgnoreCase);
                    if (!output.Value.Equals(value))
                    {
                        SetFieldInvalid(activeControl, Constants.FieldFillError);
                        return;
                    }
                }
                SetFieldValid(activeControl, value);
                activeControl.GetComponent<UILabel>().text = value;
            }
        }
        else
        {
            SetFieldNormal(activeControl);
        }
    }

    /// <summary>
    /// Looks up the UIInput on the control's parent and the WarningIcon and Background children.
    /// Each child must exist, since a missing one makes Find return null and the lookup throw. The
    /// label key is read from activeControl.
    /// </summary>
    private void GetAdditionalControls(GameObject control, out UIInput parentInput, out UISprite warningIco, out UISprite background, out string fieldLabel)
    {
        parentInput = control.transform.parent.gameObject.GetComponent<UIInput>();
        warningIco = control.transform.Find("WarningIcon").gameObject.GetComponent<UISprite>();
        background = control.transform.Find("Background").gameObject.GetComponent<UISprite>();
        var fieldText = activeControl.transform.Find("HiddenInputLabel").gameObject.GetComponent<UILocalize>().key;
        fieldLabel = Localization.Get(fieldText);
    }

    /// <summary>
    /// Clears the warning and writes the value into the parent UIInput, which holds the text
    /// SaveForm later reads.
    /// </summary>
    private void SetFieldValid(GameObject control, string value)
    {
        UIInput parentInput;
        UISprite warningIco;
        UISprite background;
        string fieldLabel;
        GetAdditionalControls(control, out parentInput, out warningIco, out background, out fieldLabel);
        warningIco.enabled = false;
        background.spriteName = "textfields_anketa_normal";
        parentInput.value = value;
    }

    /// <summary>
    /// Shows the warning icon and bad background, and formats errorText with the field label for
    /// the toast.
    /// </summary>
    private void SetFieldInvalid(GameObject control, string errorText)
    {
        UIInput parentInput;
        UISprite warningIco;
        UISprite background;
        string fieldLabel;
        GetAdditionalControls(control, out parentInput, out warningIco, out background, out fieldLabel);
        warningIco.enabled = true;
        warningIco.spriteName = "edit_check_1";
        background.spriteName = "textfields_anketa_bad";
        PhoneUtils.ShowToast(string.Format(errorText, fieldLabel));
    }

    /// <summary>
    /// Used when the prompt is cancelled. It hides the warning and sets the neutral background, and
    /// leaves the value as it is.
    /// </summary>
    private void SetFieldNormal(GameObject control)
    {
        UIInput parentInput;
        UISprite warningIco;
        UISprite background;
        string fieldLabel;
        GetAdditionalControls(control, out parentInput, out warningIco, out background, out fieldLabel);
        warningIco.enabled = false;
        background.spriteName = "textfields_anketa_good";
    }

    /// <summary>
    /// The four page moves clamp to the range 0 to lastPageIndex and skip the redraw when the index
    /// does not change. For example, NextPage on page 3 of 3 does nothing.
    /// </summary>
    public void NextPage()
    {
        if (currentPageIndex < lastPageIndex)
        {
            currentPageIndex += 1;
            SetActivePage(currentPageIndex);
        }
    }

    public void PreviousPage()
    {
        if (currentPageIndex > 0)
        {
            currentPageIndex -= 1;
            SetActivePage(currentPageIndex);
        }
    }

    public void FirstPage()
    {
        if (currentPageIndex != 0)
        {
            currentPageIndex = 0;
            SetActivePage(currentPageIndex);
        }
    }

    public void LastPage()
    {
        if (currentPageIndex != lastPageIndex)
        {
            currentPageIndex = lastPageIndex;
            SetActivePage(currentPageIndex);
        }
    }

    /// <summary>
    /// Hides the page found active by the scan and then shows the target page, so the two steps
    /// work even when the index was just changed. The scroll view is reset so each page starts at
    /// its top.
    /// </summary>
    private void SetActivePage(int pageIndex = 0)
    {
        ScrollView.ResetPosition();
        EULAPages[GetActivePageIndex()].SetActive(false);
        EULAPages[pageIndex].SetActive(true);
        CurrentPageLabel.text = (pageIndex + 1).ToString();
    }

    /// <summary>
    /// Returns the first page whose activeSelf is true, or 0 when none is active.
    /// </summary>
    private int GetActivePageIndex()
    {
        int activePageIndex = 0;
        foreach (GameObject page in EULAPages)
        {
            if (page.activeSelf)
            {
                activePageIndex = EULAPages.IndexOf(page);
                break;
            }
        }
        return activePageIndex;
    }

    public void SetCountryPhoneCodeUnity()
    {
    }

    /// <summary>
    /// Copies the second space-separated word of the label text. For a label reading "Login:
    /// user42", that is "user42".
    /// </summary>
    public void CopyLogin(UILabel label)
    {
        if (label == null || string.IsNullOrEmpty(label.text))
        {
            return;
        }

        var splitText = label.text.Split(' ');
        UniPasteBoard.SetClipBoardString(splitText[1]);
        PhoneUtils.ShowToast(Constants.CopyLoginToast);
    }
}
