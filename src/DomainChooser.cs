/*
 * Lets a user pick or type an API domain and a static domain, plus an optional track id, and keeps
 * the choices in GamePrefs. Start fills each popup list from a comma-separated saved list, or from
 * built-in defaults when none is saved. It then selects the last stored domain and hooks the
 * list's change event to save each new selection. ChooseDomain prefers a typed domain over the
 * list selection and saves it along with the updated list. It writes the track id to PlayerPrefs,
 * and only then calls into PrepareApplication, so the prefs are in place before those calls run.
 */
using System.Linq;
using Core.Server;
using UnityEngine.SceneManagement;
using UnityEngine;

public class DomainChooser: BaseController
{
    public UIPopupList DomainsList;
    public UIInput NewDomainInput;

    public UIPopupList StaticDomainsList;
    public UIInput StaticNewDomainInput;

	public UIInput TrackIdInput;

    void Start()
    {
        const string defaultDomain = "https://api.staging.example";
        const string defaultStaticDomain = "https://static.example";

        // Формирование списка API-доменов
        var savedApiDomainsStr = GamePrefs.GetString("SavedDomains");
        var currentApiDomain = GamePrefs.GetString("LastDomain");

        if (string.IsNullOrEmpty(savedApiDomainsStr))
        {
            DomainsList.AddItem(defaultDomain);
            DomainsList.AddItem("https://api.example");
            DomainsList.value = defaultDomain;
        }
        else
        {
            // Saved lists are written by ChooseDomain joined with commas, so "a,b" comes back as
            // two items.
            var domains = savedApiDomainsStr.Split(new[] { ',' });

            foreach (var domain in domains)
            {
                DomainsList.AddItem(domain);
            }
        }
        // Runs after either branch, so a stored LastDomain replaces the default selected above.
        DomainsList.value = currentApiDomain;

        // Keeps LastDomain in step with the list, so ChooseDomain can rely on it when the text box
        // is empty.
        EventDelegate.Add(DomainsList.onChange, delegate
        {
            GamePrefs.Add("LastDomain", DomainsList.value);
        });

        // Формирование списка статичных доменов
        var savedStaticDomainsStr = GamePrefs.GetString("SavedStaticDomains");
        var currentStaticDomain = GamePrefs.GetString("LastStaticDomain");

        if (string.IsNullOrEmpty(savedStaticDomainsStr))
        {
            StaticDomainsList.AddItem(defaultStaticDomain);
            StaticDomainsList.value = defaultStaticDomain;
        }
        else
        {
            var domains = savedStaticDomainsStr.Split(new[] { ',' });

            foreach (var domain in domains)
            {
                StaticDomainsList.AddItem(domain);
            }
        }
        StaticDomainsList.value = currentStaticDomain;

        EventDelegate.Add(StaticDomainsList.onChange, delegate
        {
            GamePrefs.Add("LastStaticDomain", StaticDomainsList.value);
        });
    }

    public void ChooseDomain()
    {
        // A typed, trimmed domain is added to the list, and to the saved list, only if not already
        // present, and becomes LastDomain either way. With an empty box the stored selection
        // stands, and the fixed domain is used only when no LastDomain exists.
        if (!string.IsNullOrEmpty(NewDomainInput.value.Trim()))
        {
            var newDomain = NewDomainInput.value.Trim();
            if (!DomainsList.items.Contains(newDomain))
            {
                DomainsList.AddItem(newDomain);
                GamePrefs.Add("SavedDomains", StringUtil.List2Str(DomainsList.items, ","));
            }
            GamePrefs.Add("LastDomain", newDomain);
        } else if(string.IsNullOrEmpty(GamePrefs.GetString("LastDomain", null)))
        {
            GamePrefs.Add("LastDomain", "https://api.example");
        }

        if (!string.IsNullOrEmpty(StaticNewDomainInput.value.Trim()))
        {
            var newStaticDomain = StaticNewDomainInput.value.Trim();
            if (!StaticDomainsList.items.Contains(newStaticDomain))
            {
                StaticDomainsList.AddItem(newStaticDomain);
                GamePrefs.Add("SavedStaticDomains", StringUtil.List2Str(StaticDomainsList.items, ","));
            }
            GamePrefs.Add("LastStaticDomain", newStaticDomain);
        }
        else if (string.IsNullOrEmpty(GamePrefs.GetString("LastStaticDomain", null)))
        {
            GamePrefs.Add("LastStaticDomain", "https://static.example");
        }

        // A non-empty track id is inserted unquoted, so input " 42 " is stored as {"track_id":42}.
        var trackId = TrackIdInput.value.Trim();
        if(!string.IsNullOrEmpty(trackId))
        {
            LogUtil.D("Trac_id set => " + trackId);
            PlayerPrefs.SetString("googleReferrerTr", @"{""track_id"":" + trackId + "}");
        }
        LogUtil.D("Selected api domain => " + GamePrefs.GetString("LastDomain"));
        LogUtil.D("Selected static domain => " + GamePrefs.GetString("LastStaticDomain"));

        // The two calls run only if the UI root carries a PrepareApplication; otherwise the method
        // ends after saving the prefs.
        var prepareApplication = GameObject.Find("UI Root (2D)").GetComponent<PrepareApplication>();
        if(prepareApplication)
        {
            prepareApplication.iCloudAuthentication();
            prepareApplication.GetWPNotificationName();
        }
    }
}
