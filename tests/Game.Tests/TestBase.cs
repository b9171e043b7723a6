using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Core.Server;
using Core.Server.Request;
using Core.Server.Response.User;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnitySlot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host for a test: a fresh empty scene, emptied PlayerPrefs, a new app session (the
/// project's singletons made anew) and, for online tests, the stand-in server on a free port.
/// </summary>
public abstract class TestBase : IDisposable
{
    protected GameServer.Server Server;
    protected SessionData Session;

    protected TestBase ()
    {
        Environment.SetEnvironmentVariable ("GAME_SERVER_URL", null);
        Engine.Reset ();
        foreach (var type in new[] { typeof (SessionData), typeof (EventMessenger), typeof (TopBar), typeof (NotificationCenter), typeof (SoundManager), typeof (NativeDialogs) })
        {
            var instance = type.GetProperty ("Instance");
            if (instance.CanWrite)
                instance.SetValue (null, Activator.CreateInstance (type, true));
        }
        typeof (NativeDialogs).GetProperty ("Current").SetValue (NativeDialogs.Instance, null);
        NativePicker.Instance.HidePicker ();
        typeof (BonusDataHelper).GetField ("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, null);
        GameState.CurrentGame = null;
        GameState.BonusGame = null;
        Localization.language = "English";
        Constants.Reload ();
        Session = SessionData.Instance;
    }

    public void Dispose ()
    {
        if (Server != null)
            Server.Stop ();
        Environment.SetEnvironmentVariable ("GAME_SERVER_URL", null);
    }

    /// <summary>
    /// Starts the stand-in game server on a free port of 127.0.0.1 and points the HTTP setting at it.
    /// </summary>
    protected GameServer.Server StartServer ()
    {
        var probe = new TcpListener (IPAddress.Loopback, 0);
        probe.Start ();
        var port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop ();
        Server = new GameServer.Server (port);
        Server.Start ();
        Environment.SetEnvironmentVariable ("GAME_SERVER_URL", "http://127.0.0.1:" + port);
        return Server;
    }

    /// <summary>
    /// Registers this device's user on the stand-in server through the client's own request, as the
    /// loader does, so later calls carry its session cookie.
    /// </summary>
    protected AuthData Register (string password = "secret")
    {
        AuthData auth = null;
        ServerHelper.SendRequest<AuthData> (new RegisterRequest { Udid = Session.DeviceIdentifier, Email = Session.DeviceIdentifier, Password = password },
            data => auth = data, error => Assert.Fail ("register failed: " + error));
        Until (() => auth != null);
        Session.IsLoggedIn = true;
        return auth;
    }

    /// <summary>
    /// Opens the Gamehall scene ("UI Root (2D)" with GameHallController) and waits until the hall
    /// has logged in if needed and loaded the player's data, bonuses and cashier settings.
    /// </summary>
    protected static void Hall ()
    {
        Scene ("Gamehall", () => Add<GameHallController> ("UI Root (2D)"));
        Until (() => TopBar.Instance.ShownLogin != null);
    }

    /// <summary>
    /// Loads a scene built by the given builder, as Unity loads a scene asset.
    /// </summary>
    protected static void Scene (string name, Action build)
    {
        Engine.RegisterScene (name, build);
        SceneManager.LoadScene (name);
    }

    /// <summary>
    /// The SplashScreen scene as the loader looks it up: "UI Root (2D)" with PrepareApplication, its
    /// "iOS" container with the "Progress Bar", and a disabled AppsFlyerController.
    /// </summary>
    protected static PrepareApplication Splash (bool start)
    {
        PrepareApplication prepare = null;
        Scene ("SplashScreen", () =>
        {
            var root = Child ("UI Root (2D)");
            var ios = Child ("iOS", root);
            var bar = Add<LoadingProgressBar> ("Progress Bar", ios);
            bar.ProgressBar = bar.gameObject.AddComponent<UIProgressBar> ();
            bar.ProgressLabel = Add<UILabel> ("Label", bar.gameObject);
            prepare = root.AddComponent<PrepareApplication> ();
            prepare.iOS = ios;
            prepare.appsFlyerController = Add<Analytics.AppsFlyerController> ("AppsFlyer");
            prepare.appsFlyerController.enabled = false;
            prepare.enabled = start;
        });
        return prepare;
    }

    protected static T Add<T> (string name, GameObject parent = null) where T : Component
    {
        return Child (name, parent).AddComponent<T> ();
    }

    protected static GameObject Child (string name, GameObject parent = null)
    {
        var go = new GameObject (name);
        if (parent != null)
            go.transform.SetParent (parent.transform);
        return go;
    }

    protected static void Until (Func<bool> condition, int frames = 20000)
    {
        Assert.True (Engine.RunUntil (condition, frames), "condition not reached; log tail:\n" + string.Join ("\n", Engine.Log.GetRange (Math.Max (0, Engine.Log.Count - 15), Math.Min (15, Engine.Log.Count))));
    }

    protected static void Press (string button, string text = null)
    {
        Assert.NotNull (NativeDialogs.Instance.Current);
        NativeDialogs.Instance.Press (button, text);
    }
}
