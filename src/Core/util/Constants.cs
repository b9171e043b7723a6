/*
 * Global texts for the UI, loaded from Localization by Reload, which the static constructor runs
 * once on first use; after a language change Reload must be called again, or the fields keep the
 * old language. The URL properties are rebuilt on every read from the domains saved in GamePrefs
 * (the API domain through SessionData, the static domain here), so a domain change applies to the
 * next URL read. Most URL strings still contain placeholders that callers fill with string.Format.
 */
using System.Linq;

/// <summary>
/// Texts of the current language (filled by Reload from Localization), the demo cashier items
/// and the server URLs, which are built from the chosen domains when read.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Fallback for StaticDomain when GamePrefs holds no non-empty "LastStaticDomain".
    /// </summary>
    private const string DefaultStaticDomain = "https://static.example";

    /// <summary>
    /// Demo store items; each fills PurchaseItemFormat.
    /// </summary>
    public static readonly string[] DemoCashierItems = { "100", "500", "1000" };

    /// <summary>
    /// Store product id of a demo item; {0} = the item.
    /// </summary>
    public static string PurchaseItemFormat = "coins_{0}";

    /// <summary>
    /// The 12 month names, January first.
    /// </summary>
    public static string[] MonthsArray;

    /// <summary>
    /// Each of these is set only by Reload; the static constructor runs Reload before any member is
    /// read, so outside code never sees them unset.
    /// </summary>
    public static string ApplicationVersion;
    public static string BanTitle;
    public static string BanMessage;
    public static string TitleError;
    public static string TitleSuccess;
    public static string ServerError;
    public static string DefaultErrorMessage;
    public static string UnexpectedServerResponse;
    public static string DialogOkayButton;
    public static string DialogCancelButton;
    public static string DialogCloseButton;
    public static string DialogSmsDirectoryButton;
    public static string DialogAddButton;
    public static string DialogTitleLbl;
    public static string DialogMobileTitleLbl;
    public static string CashboxNewCard;
    public static string CashboxAnotherSum;
    public static string CashboxEnterOtherSumMessage;
    public static string CashboxInputSumErrorMessage;
    public static string CashboxSelectMobileErrorMessage;
    public static string MobileBillingSuccessMessage;
    public static string VisaBillingSuccessMessage;
    public static string VisaReBillingSuccessMessage;
    public static string VisaBillingFailureMessage;
    public static string FieldError;
    public static string FieldFillError;
    public static string EmailFieldError;
    public static string PhoneFieldError;
    public static string PostindexFieldError;
    public static string PasswordEmptyError;
    public static string RestorePasswordMessage;
    public static string RestoreWrongPasswordMessage;
    public static string NativeInputPasswordRestore;
    public static string NativeInputNameHeader;
    public static string NativeInputPhoneHeader;
    public static string NativeInputZipcodeHeader;
    public static string NativeInputCountryHeader;
    public static string NativeMessageSavedHeader;
    public static string NativeMessageSavedText;
    public static string ServerTemplateLogin;
    public static string AgreementAccept;
    public static string AgreementAccepted;
    public static string CopyLoginToast;
    public static string BonusGetInformation;
    public static string BonusMoreInformation;
    public static string SupportShortSubject1;
    public static string SupportShortSubject2;
    public static string SupportSubject;
    public static string SupportSubjectField;
    public static string SupportMessageField;
    public static string SupportNameFieldError;
    public static string SupportMessageFieldError;
    public static string SupportSuccessTitle;
    public static string SupportSuccessMessage;

    static Constants()
    {
        // Fills every text with the language that is current when the class is first used; later
        // language changes need an explicit Reload.
        Reload();
    }

    /// <summary>
    /// Server time; no placeholders.
    /// </summary>
    public static string TIME_URL
    {
        // Built on each read: a saved API domain D gives D + "/time"; with nothing saved,
        // SessionData's default domain is used.
        get { return Core.Server.SessionData.Instance.CurrentDomain + "/time"; }
    }

    /// <summary>
    /// App settings; {0} = application id with '_' for '.', {1} = short platform.
    /// </summary>
    public static string APP_SETTING_URL
    {
        // Example: string.Format with "com_game_app" and "and" gives the static domain +
        // "/settings/com_game_app-and.json".
        get { return StaticDomain + "/settings/{0}-{1}.json"; }
    }

    /// <summary>
    /// Game properties; same placeholders as APP_SETTING_URL.
    /// </summary>
    public static string GAME_DATA
    {
        // With the same arguments this gives the static domain +
        // "/properties/com_game_app-and.properties".
        get { return StaticDomain + "/properties/{0}-{1}.properties"; }
    }

    /// <summary>
    /// Terms CSV; {0} = terms version.
    /// </summary>
    public static string TERMS_DATA
    {
        // A terms version of "3" gives the static domain + "/terms/3.csv".
        get { return StaticDomain + "/terms/{0}.csv"; }
    }

    private static string StaticDomain
    {
        get
        {
            // Read on every access; null or "" falls back to DefaultStaticDomain.
            var domain = GamePrefs.GetString("LastStaticDomain", null);
            return string.IsNullOrEmpty(domain) ? DefaultStaticDomain : domain;
        }
    }

    /// <summary>
    /// Re-reads every text for Localization.language.
    /// </summary>
    public static void Reload()
    {
        // Range(1, 12) yields the keys month_1 to month_12, so index 0 is January. ToArray runs
        // the lookups now, in the current language, instead of deferring them until the array is
        // read.
        MonthsArray = Enumerable.Range(1, 12).Select(m => Localization.Get("month_" + m)).ToArray();
        // The lookups are independent, so their order does not matter; each uses
        // Localization.language at call time and stores whatever Localization.Get returns for its
        // key.
        ApplicationVersion = Localization.Get("app_version");
        BanTitle = Localization.Get("ban_title");
        BanMessage = Localization.Get("ban_message");
        TitleError = Localization.Get("title_error");
        TitleSuccess = Localization.Get("title_success");
        ServerError = Localization.Get("server_error");
        DefaultErrorMessage = Localization.Get("default_error");
        UnexpectedServerResponse = Localization.Get("unexpected_response");
        // Button captions shared by the dialogs; after a language switch they change only once
        // Reload has run.
        DialogOkayButton = Localization.Get("dialog_ok");
        DialogCancelButton = Localization.Get("dialog_cancel");
        DialogCloseButton = Localization.Get("dialog_close");
        DialogSmsDirectoryButton = Localization.Get("dialog_sms");
        DialogAddButton = Localization.Get("dialog_add");
        DialogTitleLbl = Localization.Get("dialog_card_title");
        DialogMobileTitleLbl = Localization.Get("dialog_mobile_title");
        // Cashbox and billing texts, read by the deposit screens when they show messages.
        CashboxNewCard = Localization.Get("cashbox_new_card");
        CashboxAnotherSum = Localization.Get("cashbox_another_sum");
        CashboxEnterOtherSumMessage = Localization.Get("cashbox_enter_sum");
        CashboxInputSumErrorMessage = Localization.Get("cashbox_sum_error");
        CashboxSelectMobileErrorMessage = Localization.Get("cashbox_select_number");
        MobileBillingSuccessMessage = Localization.Get("billing_mobile_ok");
        VisaBillingSuccessMessage = Localization.Get("billing_card_ok");
        VisaReBillingSuccessMessage = Localization.Get("billing_rebill_ok");
        VisaBillingFailureMessage = Localization.Get("billing_card_fail");
        // Validation messages for form fields, shown when an input is empty or malformed.
        FieldError = Localization.Get("field_error");
        FieldFillError = Localization.Get("field_fill_error");
        EmailFieldError = Localization.Get("email_error");
        PhoneFieldError = Localization.Get("phone_error");
        PostindexFieldError = Localization.Get("postindex_error");
        PasswordEmptyError = Localization.Get("password_empty");
        RestorePasswordMessage = Localization.Get("restore_password");
        RestoreWrongPasswordMessage = Localization.Get("restore_wrong_password");
        NativeInputPasswordRestore = Localization.Get("input_password");
        NativeInputNameHeader = Localization.Get("input_name");
        NativeInputPhoneHeader = Localization.Get("input_phone");
        NativeInputZipcodeHeader = Localization.Get("input_zipcode");
        NativeInputCountryHeader = Localization.Get("input_country");
        NativeMessageSavedHeader = Localization.Get("saved_header");
        NativeMessageSavedText = Localization.Get("saved_text");
        ServerTemplateLogin = Localization.Get("login_template");
        AgreementAccept = Localization.Get("agreement_accept");
        AgreementAccepted = Localization.Get("agreement_accepted");
        CopyLoginToast = Localization.Get("copy_login");
        BonusGetInformation = Localization.Get("bonus_get_info");
        BonusMoreInformation = Localization.Get("bonus_more_info");
        // Support form texts: subjects, field labels, validation errors and the success message.
        SupportShortSubject1 = Localization.Get("support_subject1");
        SupportShortSubject2 = Localization.Get("support_subject2");
        SupportSubject = Localization.Get("support_subject");
        SupportSubjectField = Localization.Get("support_subject_field");
        SupportMessageField = Localization.Get("support_message_field");
        SupportNameFieldError = Localization.Get("support_name_error");
        SupportMessageFieldError = Localization.Get("support_message_error");
        SupportSuccessTitle = Localization.Get("support_success_title");
        SupportSuccessMessage = Localization.Get("support_success_text");
        // Logged after every field is set, so the message marks a finished reload for the named
        // language.
        LogUtil.D("[Constants] texts loaded for " + Localization.language);
    }
}
