using System;
using Analytics;
using Core.Server;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does Unity's part and no more: builds the SplashScreen scene, runs frames until the startup
/// loader opens its next scene, then prints the log and the resulting state.
/// Usage: dotnet run --project examples/Host [server-url]
/// </summary>
public static class Program
{
    public static int Main (string[] args)
    {
        if (args.Length > 0)
            Environment.SetEnvironmentVariable ("GAME_SERVER_URL", args[0]);
        Engine.Echo = true;
        Engine.RegisterScene ("SplashScreen", BuildSplashScreen);
        SceneManager.LoadScene ("SplashScreen");
        var opened = Engine.RunUntil (() => SceneManager.GetActiveScene ().name != "SplashScreen", 20000);

        var session = SessionData.Instance;
        Console.WriteLine ("---- state ----");
        Console.WriteLine ("scene:          " + SceneManager.GetActiveScene ().name);
        Console.WriteLine ("mode:           " + (session.IsOfflineMode ? "offline" : "online") + (session.IsRealMode ? ", real" : ", demo") + (session.IsFun ? ", fun" : ""));
        Console.WriteLine ("language:       " + Localization.language);
        Console.WriteLine ("launch count:   " + GamePrefs.GetLong ("launchCount", 0L));
        Console.WriteLine ("server time:    " + GamePrefs.GetLong ("ServerTimestamp", 0L));
        Console.WriteLine ("progress:       " + GamePrefs.GetString ("SplashProgressValue"));
        Console.WriteLine ("offline slot:   " + GamePrefs.GetString ("selectedSlot"));
        foreach (var slot in session.SlotList)
            Console.WriteLine ("slot:           " + slot.Id + " v" + slot.Version + " size " + slot.SlotSize + (slot.UpdateSlot ? " (update)" : ""));
        return opened ? 0 : 1;
    }

    /// <summary>
    /// The SplashScreen scene as the loader looks it up: "UI Root (2D)" with PrepareApplication,
    /// its "iOS" container holding the "Progress Bar", and a disabled AppsFlyerController.
    /// </summary>
    private static void BuildSplashScreen ()
    {
        var root = new GameObject ("UI Root (2D)");
        var container = new GameObject ("iOS");
        container.transform.SetParent (root.transform);
        container.SetActive (false);
        var bar = new GameObject ("Progress Bar");
        bar.transform.SetParent (container.transform);
        var label = new GameObject ("Label");
        label.transform.SetParent (bar.transform);
        var loading = bar.AddComponent<LoadingProgressBar> ();
        loading.ProgressBar = bar.AddComponent<UIProgressBar> ();
        loading.ProgressLabel = label.AddComponent<UILabel> ();

        var appsFlyer = new GameObject ("AppsFlyer");
        appsFlyer.SetActive (false);
        var controller = appsFlyer.AddComponent<AppsFlyerController> ();
        controller.enabled = false;
        appsFlyer.SetActive (true);

        root.SetActive (false);
        var prepare = root.AddComponent<PrepareApplication> ();
        prepare.iOS = container;
        prepare.appsFlyerController = controller;
        root.SetActive (true);
    }
}
