/*
 * Holds the process-wide session as one static Instance: user data, mode flags, bonus and cashier
 * state, saved phone numbers and a country table. Persistent choices (sound, music, notifications,
 * agreement, slot list, chosen domain) are read from GamePrefs on every access and written
 * straight back, not cached, while every other value lives only in memory and starts over on each
 * run. Device id and SlotVariables are loaded on first read and then cached. Phone numbers are
 * compared by their StringUtil.ShortMobile form, so one number saved in two formats is kept only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Server.Entity;
using Core.Server.Response.User;
using Core.Server.Response.Сashier;
using Newtonsoft.Json;
using UI.Cashbox;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnitySlot;

namespace Core.Server
{
    /// <summary>
    /// State of the running session, shared by every scene. Sound, music, notification and
    /// agreement choices and the slot list are kept in GamePrefs, so they survive a restart.
    /// </summary>
    public class SessionData
    {
        /// <summary>
        /// Fallback for CurrentDomain when GamePrefs holds no non-empty "LastDomain".
        /// </summary>
        private const string DefaultDomain = "https://api.example";

        /// <summary>
        /// Country names and their phone codes, for the settings form.
        /// </summary>
        private static readonly Dictionary<string, string> Countries = new Dictionary<string, string>
        {
            { "Russia", "+7" },
            { "Ukraine", "+380" },
            { "Belarus", "+375" },
            { "Kazakhstan", "+7" },
            { "Armenia", "+374" },
            { "Azerbaijan", "+994" },
            { "Georgia", "+995" },
            { "Moldova", "+373" },
            { "Germany", "+49" },
            { "USA", "+1" }
        };

        /// <summary>
        /// Static initializers run in textual order, so Countries must stay above this line or it
        /// would still be null here. Ordinal order compares character codes: index 0 is "Armenia",
        /// and "USA" (index 8) comes before "Ukraine" (index 9) because uppercase 'S' sorts before
        /// lowercase 'k'.
        /// </summary>
        private static readonly string[] SortedCountries = Countries.Keys.OrderBy(c => c, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// Created during type initialization, after both country tables, so the constructor and
        /// every later access see the same object; the private setter means no outside code can
        /// swap it.
        /// </summary>
        public static SessionData Instance { get; private set; } = new SessionData();

        private string deviceIdentifier;
        private SlotVariables slotVariables;
        /// <summary>
        /// Kept in memory only: each payment type maps to one confirmed number, lost on restart.
        /// </summary>
        private readonly Dictionary<PaymentType, string> confirmedNumbers = new Dictionary<PaymentType, string>();

        public SessionData()
        {
            UserData = new UserData();
            CashierSettingsDictionary = new Dictionary<string, CashierSettingData>();
            BonusPopups = new Dictionary<string, BonusInfo>();
            ShowedBonusesList = new List<string>();
            RebillCards = new List<string>();
            // Starts as an empty array because AddMobile and HasMobile call Concat and Any on it;
            // it must not be set to null.
            Mobiles = new string[0];
            // Both arrays have three slots: presets start at -1 (none) and custom sums at 0
            // (none), and an index of 3 or more would throw.
            TempIndexBillingSum = new[] { -1, -1, -1 };
            TempOtherBillingSum = new int[3];
        }

        // ********** Device and build ********** //

        public string DeviceIdentifier
        {
            get
            {
                // Asked once and cached; if PhoneUtils.GetDeviceId returns null, the next read
                // asks again.
                if (deviceIdentifier == null)
                {
                    deviceIdentifier = PhoneUtils.GetDeviceId();
                }
                return deviceIdentifier;
            }
        }

        public string Platform
        {
            get { return "android"; }
        }

        /// <summary>
        /// Short platform code that fills the {1} placeholder of Constants.APP_SETTING_URL and
        /// GAME_DATA.
        /// </summary>
        public string ShortedPlatform
        {
            get { return "and"; }
        }

        /// <summary>
        /// API domain chosen in the domain chooser, or the default one.
        /// </summary>
        public string CurrentDomain
        {
            get
            {
                // Read on every access, so a domain saved by the chooser applies to the next URL
                // built; both null and "" fall back to the default.
                var domain = GamePrefs.GetString("LastDomain", null);
                return string.IsNullOrEmpty(domain) ? DefaultDomain : domain;
            }
        }

        public SlotVariables SlotVariables
        {
            get
            {
                // The file is read on first access only; a null result is not cached, so the next
                // read tries again.
                if (slotVariables == null)
                {
                    slotVariables = JsonUtil.DeserializeFromFile<SlotVariables>("SlotVariables");
                }
                return slotVariables;
            }
        }

        /// <summary>
        /// Slot list of the last start, kept so the next start can compare installed versions.
        /// Null when none was saved.
        /// </summary>
        public List<SlotInfo> SlotList
        {
            get
            {
                // Each read deserializes a fresh list, so editing the returned list saves nothing;
                // assign SlotList to save. Assigning null stores the text "null", which is not
                // empty and deserializes back to null, so the getter still returns null.
                var json = GamePrefs.GetString("slotList");
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<SlotInfo>>(json);
            }
            set { GamePrefs.Add("slotList", JsonConvert.SerializeObject(value)); }
        }

        public bool IsEnglish
        {
            // Exact, case-sensitive match on the current Localization language name.
            get { return Localization.language == "English"; }
        }

        public AsyncOperation LoadScene(string name)
        {
            LogUtil.D(this, "Load scene " + name);
            // Loads asynchronously and returns the operation, so callers can wait for it or watch
            // its progress.
            return SceneManager.LoadSceneAsync(name);
        }

        // ********** Modes and flags ********** //

        public bool IsRealMode { get; set; }
        /// <summary>
        /// This flag and every one after it down to TermsVersion lives only in memory, so each
        /// starts as false or null in a new process.
        /// </summary>
        public bool IsOfflineMode { get; set; }
        public bool IsFun { get; set; }
        public bool IsLoggedIn { get; set; }
        public bool IsRegistered { get; set; }
        public bool IsLoggedFromRestore { get; set; }
        public bool IsWebViewOpened { get; set; }
        public bool IsRequestSended { get; set; }
        public bool IsCashierRefresh { get; set; }
        public bool IsCashInDep { get; set; }
        public bool IsFromBonusList { get; set; }
        public bool IsFirstOpeningGamehall { get; set; }
        public bool IsNotificationSettingChanged { get; set; }
        public bool ShowFirstBillingPopup { get; set; }
        public bool ShowNotificationInSession { get; set; }
        public bool ReopenRestorePopup { get; set; }
        public bool CanChangeReferrer { get; set; }
        public bool CanChangeTransactionId { get; set; }
        public bool CashierItemsUpdated { get; set; }
        public bool AutoTermsEnabled { get; set; }
        public string TermsVersion { get; set; }

        /// <summary>
        /// Agreement ticked in this session only; IsAcceptAgreement is the permanent one.
        /// </summary>
        public bool SessionAcceptAgreement { get; set; }

        public bool IsPlaySound
        {
            // Reads as true until a value has been saved; the setter stores 1 or 0.
            get { return GetFlag("IsPlaySound", true); }
            set { GamePrefs.Add("IsPlaySound", value ? 1 : 0); }
        }

        public bool IsPlayMusic
        {
            get { return GetFlag("IsPlayMusic", true); }
            set { GamePrefs.Add("IsPlayMusic", value ? 1 : 0); }
        }

        public bool IsShowNotification
        {
            get { return GetFlag("IsShowNotification", true); }
            set { GamePrefs.Add("IsShowNotification", value ? 1 : 0); }
        }

        public bool IsAcceptAgreement
        {
            // Unlike the other saved flags, this one reads as false until the user accepts.
            get { return GetFlag("IsAcceptAgreement", false); }
            set { GamePrefs.Add("IsAcceptAgreement", value ? 1 : 0); }
        }

        private static bool GetFlag(string key, bool def)
        {
            // A missing or empty value gives the default; any other text is true only when it is
            // exactly "1", so "0" or "true" both read as false.
            var value = GamePrefs.GetString(key);
            return string.IsNullOrEmpty(value) ? def : value == "1";
        }

        // ********** User ********** //

        /// <summary>
        /// Never null: starts as an empty user with profile, contact and level.
        /// </summary>
        public UserData UserData { get; private set; }

        public Profile Profile
        {
            // Shortcut into UserData; it relies on the constructors that always fill Profile.
            get { return UserData.Profile; }
        }

        public bool IsUSD
        {
            // Exact, case-sensitive "USD"; a null currency gives false.
            get { return UserData.Currency == "USD"; }
        }

        /// <summary>
        /// A user without an e-mail still has to register.
        /// </summary>
        public bool ShowRegisterPopup
        {
            // True for a null or empty e-mail; on a fresh session the empty contact makes this
            // true.
            get { return string.IsNullOrEmpty(UserData.Profile.UserContact.Email); }
        }

        public double Balance
        {
            // Reads and writes UserData.Balance directly, with no separate copy.
            get { return UserData.Balance; }
            set { UserData.Balance = value; }
        }

        public double TempUserBalance { get; set; }
        public string TempUserEmail { get; set; }
        public RegistrationType RegistrationPopupType { get; set; }

        /// <summary>
        /// These form fields are independent of UserData.Profile: writing one does not change the
        /// other, and BirthDate here is a DateTime? while the profile keeps a string.
        /// </summary>
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public DateTime? BirthDate { get; set; }
        public int Sex { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string Address { get; set; }
        public string Mobile { get; set; }

        // ********** Bonuses ********** //

        /// <summary>
        /// Null until the bonuses are loaded.
        /// </summary>
        public BonusData UserBonuses { get; set; }
        /// <summary>
        /// Starts empty; the private setter keeps the same dictionary for the whole session.
        /// </summary>
        public Dictionary<string, BonusInfo> BonusPopups { get; private set; }
        public List<string> ShowedBonusesList { get; set; }
        public string BonusSysNameToShow { get; set; }
        public string TappedLocalNotificationSysName { get; set; }
        public ReceivedBonus ReceivedBonus { get; set; }

        // ********** Cashier ********** //

        public PaymentType CashierInPaymentType { get; set; }
        /// <summary>
        /// Starts empty; callers fill and read this same dictionary, since the setter is private.
        /// </summary>
        public Dictionary<string, CashierSettingData> CashierSettingsDictionary { get; private set; }
        public PaymentDetails PaymentDetails { get; set; }
        public List<string> RebillCards { get; set; }
        public string[] Mobiles { get; set; }

        /// <summary>
        /// Preset index per payment type; -1 means none.
        /// </summary>
        public int[] TempIndexBillingSum { get; private set; }

        /// <summary>
        /// Custom sum per payment type; 0 means none.
        /// </summary>
        public int[] TempOtherBillingSum { get; private set; }

        /// <summary>
        /// Adds a phone number once; numbers are kept in the form the deposit screen shows.
        /// </summary>
        public void AddMobile(string mobile)
        {
            // Null or empty input is ignored, and so is a number whose short form is already
            // saved.
            if (string.IsNullOrEmpty(mobile) || HasMobile(mobile))
            {
                return;
            }
            // Stores the formatted number, or the raw one when FormatMobile returns null; Concat
            // builds a new array that replaces Mobiles.
            Mobiles = Mobiles.Concat(new[] { StringUtil.FormatMobile(mobile) ?? mobile }).ToArray();
        }

        public bool HasMobile(string mobile)
        {
            // Both sides are reduced with ShortMobile, so two spellings of one number count as the
            // same number.
            var shortMobile = StringUtil.ShortMobile(mobile);
            return Mobiles.Any(m => StringUtil.ShortMobile(m) == shortMobile);
        }

        public string GetConfirmedPaymentTypeNumber(PaymentType type)
        {
            string number;
            // Null when no number has been confirmed for that type.
            return confirmedNumbers.TryGetValue(type, out number) ? number : null;
        }

        public void SetConfirmedPaymentTypeNumber(PaymentType type, string number)
        {
            // Overwrites any earlier number for the type, so the last one set wins.
            confirmedNumbers[type] = number;
        }

        // ********** Countries ********** //

        public string GetDefaultCountry()
        {
            // Returns a name that is a key of Countries, so GetCountryPhoneCode finds its code.
            return "Russia";
        }

        public string[] GetSortedCountryList()
        {
            // Returns a copy, so a caller that sorts or edits it cannot change the shared order
            // used by GetCountryByIndex.
            return (string[])SortedCountries.Clone();
        }

        public string GetCountryByIndex(int index)
        {
            // A negative index or one past the end gives null; with ten countries, 10 gives null.
            return index >= 0 && index < SortedCountries.Length ? SortedCountries[index] : null;
        }

        public string GetCountryPhoneCode(string country)
        {
            string code;
            // Null or unknown names give an empty string. "Russia" and "Kazakhstan" share "+7", so
            // a code alone does not identify a country.
            return country != null && Countries.TryGetValue(country, out code) ? code : string.Empty;
        }
    }
}
