/*
 * Runs startup: picks online or offline mode, then opens the first scene while a loading bar
 * fills. Start counts launches and, when a network is available, fetches server time; its callback
 * reaches Init, which compares the current time against a time stored in
 * SlotVariables.SecurityKey. Only if that time has passed and the network is up is the
 * localization mode checked, and the skin fetched when still online, before StartLoad; otherwise
 * the session is forced offline. Both branches of StartLoad end in LoadSlots, which merges slot
 * data and then opens the offline slot menu or the gamehall.
 */
using System.Collections;
using System.Collections.Generic;
using Analytics;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prime31;
using UnitySlot;
using UnityEngine.SceneManagement;
using UnityEngine;
using System;

public class PrepareApplication : BaseController
{
    public GameObject iOS;
    public AppsFlyerController appsFlyerController;

    private GameObject currentContainer;
    private LoadingProgressBar progressBar;
    /// <summary>
    /// The gamehall load started by Load. It stays null when LoadScene returns null, which Load
    /// checks before use.
    /// </summary>
    private AsyncOperation ao = null;
    /// <summary>
    /// Set only by LoadSlots. Load requires it, together with a login, before activating the online
    /// gamehall.
    /// </summary>
    private bool SuccessLoadedList = false;
    private List<SlotInfo> defaultSlots;

    void Awake()
    {
        session.ShowNotificationInSession = true;
        PhoneUtils.ChangeOrientation(true);
        Application.targetFrameRate = 30;
        // Default language used when no AppLanguage preference exists; a stored value always wins.
        var lang = SystemLanguage.Russian;


        currentContainer = iOS;
        currentContainer.SetActive(true);
        // Needs a child named "Progress Bar" carrying LoadingProgressBar; without it, GetComponent
        // is called on null and Awake throws.
        progressBar = currentContainer.transform.Find("Progress Bar").GetComponent<LoadingProgressBar>();
        LogUtil.D("Current language => " + lang);
        if (string.IsNullOrEmpty(GamePrefs.GetString("AppLanguage", string.Empty)))
        {
            Localization.language = lang.ToString();
            GamePrefs.Add("AppLanguage", Localization.language);
            // Every language change in this class is followed by Constants.Reload.
            Constants.Reload();
        }
        else
        {
            Localization.language = GamePrefs.GetString("AppLanguage");
            Constants.Reload();
        }
    }

    void Start()
    {
        LogUtil.D(this, "PrepareApplication Start");
        session.IsFun = false;
        session.ShowFirstBillingPopup = true;
        session.IsFirstOpeningGamehall = true;

        //increment launch count
        var launchCount = GamePrefs.GetLong("launchCount", 0L);
        GamePrefs.Add("launchCount", launchCount + 1);

        if (PhoneUtils.IsNetworkAvailable())
        {
            var request = new HTTPRequest(Constants.TIME_URL, OnTimeRequestFinished);
            request.Send();
        }
        else
        {
            // The no-network path skips the time request and Init, going straight to offline
            // loading.
            progressBar.SceneLoadProgress = 0f;
            StartCoroutine(IncrementProgress());
            session.IsRealMode = false;
            session.IsOfflineMode = true;
            StartLoad();
        }
    }

    void OnTimeRequestFinished(HTTPRequest request, HTTPResponse response)
    {
        try
        {
            LogUtil.D("Request Finished! Time received: " + response.DataAsText);
            // A body containing "error" leaves any earlier ServerTimestamp untouched.
            if (!response.DataAsText.Contains("error"))
            {
                JObject jObject = JsonConvert.DeserializeObject<JObject>(response.DataAsText);
                // The integer under "response" is multiplied by 1000 before conversion, as a
                // seconds-to-milliseconds step.
                DateTime serverTime = DateUtil.UnixTimeStampToDateTime(JsonUtil.GetInt(jObject, "response") * 1000L);
                LogUtil.D("Request Finished! Time received: " + serverTime);
                LogUtil.D("Request Finished! Time received: => " + NumberUtil.GetTimestamp(serverTime));
                GamePrefs.Add("ServerTimestamp", NumberUtil.GetTimestamp(serverTime));
            }
        }
        catch
        {
            // Any exception, including unparsable JSON or a missing response, is only logged.
            // Execution continues below, so Init runs whether or not the time was stored.
            LogUtil.E(this, "Error get server time");
        }
        iCloudAuthentication();
        GetWPNotificationName();
    }

    public void GetWPNotificationName()
    {
    }

    public void iCloudAuthentication()
    {
        Init();
    }

    public override void Init()
    {
        base.Init();

        var nowTime = NumberUtil.GetTimestamp(DateTime.Now);
        var saveTime = NumberUtil.GetTimestamp(StringUtil.FromBase64(session.SlotVariables.SecurityKey));
        var lastTime = GamePrefs.GetLong("ServerTimestamp", 0);
        // Caps the device clock at the stored server time: now 2000 with stored 1500 gives 1500. A
        // stored 0 (never fetched), or a device clock not ahead of the stored time, keeps the
        // device value.
        nowTime = (lastTime != 0) && (nowTime > lastTime) ? lastTime : nowTime;
        LogUtil.D(string.Format("Current: {0} , Saved {1}", nowTime, saveTime));
        progressBar.SceneLoadProgress = 0f;
        StartCoroutine(IncrementProgress());
        // Only a time past the saved one allows the online path; every other case forces the
        // session offline.
        if (nowTime > saveTime)
        {
            if (PhoneUtils.IsNetworkAvailable())
            {
                // IsOfflineMode is read inside the callback, after CheckLocalizationGameMode
                // finishes, and the skin is fetched only if the session is still online.
                CheckLocalizationGameMode(() =>
                {
                    if (session.IsOfflineMode)
                    {
                        StartLoad();
                    }
                    else
                    {
                        GetSkin(() =>
                        {
                            StartLoad();
                        });
                    }
                });
            }
            else
            {
                session.IsRealMode = false;
                session.IsOfflineMode = true;
                StartLoad();
            }
        }
        else
        {
            session.IsRealMode = false;
            session.IsOfflineMode = true;
            StartLoad();
        }
    }

    private void StartLoad()
    {
        if (session.IsOfflineMode)
        {
            // The offline path overwrites the stored AppLanguage with English, so the next Awake
            // also starts in English.
            Localization.language = SystemLanguage.English.ToString();
            GamePrefs.Add("AppLanguage", Localization.language);
            Constants.Reload();
            session.IsFun = true;
            NotificationCenter.Instance.RegisterNotificationSettings();
            LoadProductItems();
            LoadSlots();
        }
        else
        {
            DownloadGameProperty(() =>
            {
                LoadTerms(() =>
                {
                    Localization.language = SystemLanguage.Russian.ToString();
                    GamePrefs.Add("AppLanguage", Localization.language);
                    Constants.Reload();
                    appsFlyerController.enabled = true;
                    // FastLogin gets two callbacks: LoadSlots directly, or one that runs Login and
                    // then LoadSlots.
                    FastLogin(LoadSlots, () =>
                    {
                        Login(() =>
                        {
                            LoadSlots();
                        });
                    });
                });
            });
        }
    }

    private void LoadProductItems()
    {
        GoogleIAB.init("");
        // Skipped once cashier items are marked updated. Otherwise each demo item is formatted
        // with PurchaseItemFormat into a product id.
        if (!session.CashierItemsUpdated)
        {
            var cachedProduct = new string[Constants.DemoCashierItems.Length];
            for (var i = 0; i < Constants.DemoCashierItems.Length; i++)
            {
                cachedProduct[i] = String.Format(Constants.PurchaseItemFormat, Constants.DemoCashierItems[i]);
            }
            // The same id array is passed as both platform id lists, and the callback only logs
            // the received products.
            IAP.requestProductData(cachedProduct, cachedProduct, productList => LogUtil.D("Product list received => " + StringUtil.List2Str(productList, ",")));
        }
    }

    IEnumerator IncrementProgress()
    {
        // Slow fill: 0.01 every 0.09 s, stopping once the bar passes 0.65, which takes about six
        // seconds from zero.
        while (progressBar.SceneLoadProgress <= 0.65f)
        {
            progressBar.SceneLoadProgress += 0.01f;
            yield return new WaitForSeconds(0.09f);
        }
    }

    // Loading offline slot after splash screen.
    IEnumerator LoadSingleSceneDemo()
    {
        LogUtil.D("Loading offline demo slot menu...");
        LogUtil.D(this, "Filling progress bar...");
        // Fast fill: 0.01 every 0.03 s, then the bar is pinned at exactly 1 to absorb float drift.
        while (progressBar.SceneLoadProgress <= 0.99f)
        {
            progressBar.SceneLoadProgress += 0.01f;
            yield return new WaitForSeconds(0.03f);
        }

        progressBar.SceneLoadProgress = 1f;
        // Replaces the 0 that LoadSlots stored just before this coroutine started.
        GamePrefs.Add("SplashProgressValue", progressBar.SceneLoadProgress);

        // The offline slot is preselected and its menu opened directly, bypassing the gamehall.
        GamePrefs.Add("selectedSlot", session.SlotVariables.OfflineSlotId);
        OfflineModeStorage.Init(session.SlotVariables.OfflineSlotId);
        OpenSlotMenu();
    }

    IEnumerator Load()
    {
        LogUtil.D("Loading gamehall...");
        if (session.IsRealMode)
        {
            ao = session.LoadScene("Gamehall");
        }
        else
        {
            ao = session.LoadScene("GamehallDemo");
        }
        if (ao != null)
        {
            // Holding activation makes Unity stop the load at progress 0.9, so the scene waits for
            // the checks below.
            ao.allowSceneActivation = false;
        }
        LogUtil.D(this, "Filling progress bar...");
        while (progressBar.SceneLoadProgress <= 0.99f)
        {
            progressBar.SceneLoadProgress += 0.01f;
            yield return new WaitForSeconds(0.03f);
        }
        LogUtil.D(this, "Filling progress bar...ok");
        if (ao != null)
        {
            while (!ao.isDone)
            {
                if (ao.progress >= 0.9f)
                {
                    progressBar.SceneLoadProgress = 1f;
                    // Online activation needs both the slot list and a login; until both hold, the
                    // loop yields every frame.
                    if (session.IsOfflineMode || (SuccessLoadedList && session.IsLoggedIn))
                    {
                        LogUtil.D("Loading gamehall scene...ok");
                        ao.allowSceneActivation = true;
                    }
                }
                yield return 0;
            }
        }
    }

    IEnumerator LoadDemo()
    {
        LogUtil.D("Loading offline demo gamehall...");
        LogUtil.D(this, "Filling progress bar...");

        while (progressBar.SceneLoadProgress <= 0.99f)
        {
            progressBar.SceneLoadProgress += 0.01f;
            yield return new WaitForSeconds(0.03f);
        }
        LogUtil.D(this, "Filling progress bar...ok");

        SceneManager.LoadScene("GamehallDemo");
        yield return 0;
    }

    private void LoadSlots()
    {
        // Slot sizes come from a cached JSON file named per platform.
        string path = string.Format("cache/slots-size-{0}", session.Platform);
        SlotItemsList slotItems = JsonUtil.DeserializeFromFile<SlotItemsList>(path);

        var oldSlots = session.SlotList;

        foreach (var item in session.SlotVariables.Slots)
        {
            item.DownloadUrl = session.SlotVariables.ProductionSlotsUrl;
            item.DownloadVersion = session.SlotVariables.BuildVersion;
            // NewVersion always holds the incoming version, even when Version is reverted below.
            item.NewVersion = item.Version;
            if (oldSlots != null && oldSlots.Count > 0)
            {
                foreach (var oldSlot in oldSlots)
                {
                    // A matching id with a different version marks the slot for update and keeps
                    // the installed version: old 3 and new 4 give Version 3, NewVersion 4 and
                    // UpdateSlot true. The "fruit" slot is exempt.
                    if (item.Id.Equals(oldSlot.Id) && ((item.Version != oldSlot.Version) && (!item.Id.Equals("fruit"))))
                    {
                        item.UpdateSlot = true;
                        item.Version = oldSlot.Version;
                    }
                }
            }
            foreach (var cachedSlot in slotItems.Slots)
            {
                if (item.Id.Equals(cachedSlot.SlotId))
                {
                    item.SlotSize = (int)cachedSlot.SlotFullSize;
                    item.NeedSize = (int)cachedSlot.SlotFullSize;
                }
            }
        }
        // The merged list replaces the old one, which served only for version comparison.
        session.SlotList = session.SlotVariables.Slots;
        SuccessLoadedList = true;
        GamePrefs.Add("SplashProgressValue", 0F);

        // Only real, online mode loads the gamehall; every other case opens the single offline
        // slot.
        if (session.IsOfflineMode || !session.IsRealMode)
        {
            StartCoroutine(LoadSingleSceneDemo());
        }
        else
        {
            StartCoroutine(Load());
        }
    }

    void onDestroy()
    {
    }
}
