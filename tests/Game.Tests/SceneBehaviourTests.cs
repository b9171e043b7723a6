/*
 * Checks assorted scene components, each built on a bare object and driven by stepping frames or
 * by waiting: the balance coin and sound button, the ControlEnabler rules, progress-bar labels and
 * level animations, a pausable delayed action, two popup controllers, anchoring, and the device
 * console. Enabler returns whether a configured control ended up usable. Reels counts spin
 * messages that reach a slot container.
 */
using System;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using P = ProgressBar.ProgressBarForegroundType;
using R = RestrictionList;
using S = SettingList;

public class SceneBehaviourTests : TestBase
{
    /// <summary>
    /// Counts SpinMessage calls; nothing in this file calls it directly, so a count of 1 shows that
    /// ContinueSpin reached it by message.
    /// </summary>
    class Reels : MonoBehaviour
    {
        public int Spins;

        void SpinMessage ()
        {
            Spins++;
        }
    }

    /// <summary>
    /// Returns whether a control guarded by ControlEnabler is usable: for DisableObject, whether
    /// its object is still active; otherwise, whether its collider is enabled.
    /// </summary>
    static bool Enabler (S setting, R restriction, bool invert = false)
    {
        var go = Child ("Control");
        // Kept inactive while the components are added and configured, so that the enabler's
        // activation code runs with its fields already set.
        go.SetActive (false);
        var collider = go.AddComponent<BoxCollider> ();
        var enabler = go.AddComponent<ControlEnabler> ();
        (enabler.Setting, enabler.Restriction, enabler.InvertRestriction) = (setting, restriction, invert);
        go.SetActive (true);
        return restriction == R.DisableObject ? go.activeSelf : collider.enabled;
    }

    /// <summary>BankruptCoin, the sound-and-music button, SoundPlayer's clips.</summary>
    [Fact]
    public void BalanceAndSoundControls ()
    {
        // The coin's background is shown at the starting balance and hidden once the balance is 5.
        var coin = Add<BankruptCoin> ("Coin");
        coin.Background = Child ("Background");
        Engine.Run (1);
        Assert.True (coin.Background.activeSelf);
        Session.Balance = 5;
        Engine.Run (1);
        Assert.False (coin.Background.activeSelf);
        Session.IsPlayMusic = false;
        var button = Add<UIButton> ("Sound");
        // on is the normal sprite and off the disabled one; the button's hover sprite shows which
        // one is current.
        Sprite on = button.normalSprite2D = new Sprite (), off = button.disabledSprite2D = new Sprite ();
        button.gameObject.AddComponent<DisableButton> ();
        Engine.Run (1);
        // With music already off, one click turns sound off too and shows off; a second click
        // turns both back on.
        button.Click ();
        Assert.False (Session.IsPlaySound || Session.IsPlayMusic || button.hoverSprite2D != off);
        button.Click ();
        Assert.True (Session.IsPlaySound && Session.IsPlayMusic && button.hoverSprite2D == on);
        var player = Add<SoundPlayer> ("Sounds");
        var hit = Add<AudioController> ("Hit", player.gameObject);
        // The clip name that SoundManager.Play is given below.
        hit.ClipName = "risk:hit";
        Engine.Run (1);
        SoundManager.Instance.Play ("risk:hit");
        Assert.True (player.tag == "SoundPlayer" && hit.IsPlaying);
    }

    /// <summary>ControlEnabler settings and restrictions.</summary>
    [Fact]
    public void ControlEnablerRestrictions ()
    {
        // Outside real mode, the cashier-status object is hidden, but with InvertRestriction its
        // click stays enabled.
        Assert.False (Enabler (S.UseCashierStatus, R.DisableObject) || !Enabler (S.UseCashierStatus, R.DisableClick, true));
        Session.IsRealMode = true;
        // In real mode, the cashier-status click and the currency object are enabled.
        Assert.True (Enabler (S.UseCashierStatus, R.DisableClick) && Enabler (S.UseCurrency, R.DisableObject));
        // Currency-and-language also needs the Russian language, so it stays off until that is
        // set.
        Assert.False (Enabler (S.UseCurrencyAndLanguage, R.DisableObject));
        Localization.language = "Russian";
        Assert.True (Enabler (S.UseCurrencyAndLanguage, R.DisableClick));
        // Switching to USD turns off both currency-based controls.
        Session.UserData.Currency = "USD";
        Assert.False (Enabler (S.UseCurrency, R.DisableClick) || Enabler (S.UseCurrencyAndLanguage, R.DisableObject));
    }

    /// <summary>ProgressBar label types, the new-level stripe then flash, the shader clock.</summary>
    [Fact]
    public void BarsAndAnimationsFollowFrames ()
    {
        var bar = Add<ProgressBar> ("Bar");
        bar.gameObject.AddComponent<UIProgressBar> ();
        var label = Add<UILabel> ("Label");
        bar.label = label.gameObject;
        // Each case sets the type, the value and a max of 120. Percentage caps 130 at 100%,
        // absolute value caps it at 120, None shows nothing, and value-over-max shows 45.7 as 45.
        foreach (var (type, value, text) in new[] { (P.Percentage, 130f, "100%"), (P.AbsoluteValue, 130f, "120"),
            (P.None, 5f, ""), (P.AbsoluteValueMaxValue, 45.7f, "45 / 120") })
        {
            (bar._progressType, bar.CurrentValue, bar.MaxValue) = (type, value, 120);
            Engine.Run (1);
            Assert.Equal (text, label.text);
        }
        var stripe = Add<NewLevelAnimation> ("Stripe");
        var blick = stripe.blickAnimation = Add<UI2DSpriteAnimation> ("Blick", stripe.gameObject);
        blick.frames = new[] { new Sprite (), new Sprite () };
        stripe.speed = 0.5f;
        // The flash turns on while the stripe's x scale is not above zero and its animation has
        // not ended; the test then waits for the end.
        stripe.StartChangeLevelAnimation ();
        Until (() => blick.gameObject.activeSelf);
        Assert.False (stripe.transform.localScale.x > 0 || stripe.IsNewLevelAnimateEnd ());
        Until (stripe.IsNewLevelAnimateEnd);
        var shader = Add<TimeShaderHelper> ("Shader");
        var sprite = shader.gameObject.AddComponent<SpriteRenderer> ();
        // spriteRenderer is private, so it is set by reflection.
        shader.GetType ().GetField ("spriteRenderer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (shader, sprite);
        // After 30 frames, the shader's _DTime reads 1.
        Engine.Run (30);
        Assert.Equal (1f, sprite.material.GetFloat ("_DTime"), 3);
    }

    /// <summary>ExecuteOnTime: delay, pause, resume, stop.</summary>
    [Fact]
    public void DelayedActionPausesResumesAndStops ()
    {
        var go = Child ("Timer");
        object sender = null;
        // The action fires after 300 ms of unpaused time, with the object as sender.
        var timer = go.AddDelayedActionToObject (TimeSpan.FromMilliseconds (300), (s, e) => sender = s);
        Thread.Sleep (100);
        // Paused after about 100 ms, so about 200 ms remain; the 300 ms spent paused, and the
        // frames run during it, don't count.
        timer.Pause ();
        Thread.Sleep (300);
        Engine.Run (2);
        timer.Resume ();
        // Right after resume too little time has run, so nothing has fired yet.
        Engine.Run (1);
        Assert.Null (sender);
        // 400 ms covers the remaining 200, and the next frames fire the action.
        Thread.Sleep (400);
        Engine.Run (2);
        Assert.Same (go, sender);
        // A timer stopped at once never runs its action, so sender is unchanged, and both timer
        // components are gone.
        go.AddDelayedActionToObject (TimeSpan.FromMilliseconds (100), (s, e) => sender = null).Stop ();
        Thread.Sleep (150);
        Engine.Run (2);
        Assert.Same (go, sender);
        Assert.Null (go.GetComponent<ExecuteOnTime> ());
    }

    /// <summary>ContinueSpin and TurnOnNotifications.</summary>
    [Fact]
    public void PopupControllersContinueSpinAndTurnOnNotifications ()
    {
        Engine.RegisterPrefab ("NotEnoughMoney", () => Add<NotEnoughMoneyController> ("NotEnoughMoney").gameObject);
        PopupManager.Open ("NotEnoughMoney");
        var popup = GameObject.Find ("NotEnoughMoney").GetComponent<NotEnoughMoneyController> ();
        // With no container tagged SlotMenuGameContainer, ContinueSpin does nothing and the popup
        // stays open.
        popup.ContinueSpin ();
        Assert.True (PopupManager.IsPopupOpened ("NotEnoughMoney"));
        var reels = Add<Reels> ("Reels", Child ("SlotMenu"));
        // Tagging the reels' parent gives ContinueSpin a target: it sends SpinMessage once and
        // closes the popup.
        reels.transform.parent.tag = "SlotMenuGameContainer";
        popup.ContinueSpin ();
        Engine.Run (1);
        Assert.False (reels.Spins != 1 || PopupManager.IsPopupOpened ("NotEnoughMoney"));
        StartServer ();
        Register ();
        Session.IsShowNotification = false;
        Add<TurnOnNotificationsController> ("Notifications").TurnOnNotifications ();
        // The wait ends when user bonuses arrive from the server; by then the setting is on and
        // notifications are registered.
        Until (() => Session.UserBonuses != null);
        Assert.True (Session.IsShowNotification && NotificationCenter.Instance.IsRegistered);
    }

    /// <summary>Anchoring on start and resize; the debug console.</summary>
    [Fact]
    public void LayoutAndDebugConsole ()
    {
        var panel = Child ("PopupPanel");
        var background = Add<UIWidget> ("Background");
        background.gameObject.AddComponent<PopupBackgroundResize> ();
        var widget = Add<UIWidget> ("Widget", Add<UpdateAnchorsAfterResize> ("Root").gameObject);
        Engine.Run (2);
        Screen.height = 640;
        // Across start-up and the height change, the widget is re-anchored exactly once.
        Engine.Run (2);
        Assert.Equal (1, widget.anchorUpdates);
        // The background anchors itself to the object named PopupPanel.
        Assert.Same (panel.transform, background.anchorTarget);
        foreach (var debug in new[] { true, false })
        {
            Engine.DebugBuild = debug;
            var console = Add<DeviceConsole> ("Console" + debug);
            // The console is made visible and then its object is deactivated, before the show
            // component starts on a separate host.
            console.SetVisible (true);
            console.gameObject.SetActive (false);
            var host = Child ("Host");
            host.SetActive (false);
            var show = host.AddComponent<DeviceConsoleShow> ();
            (show.consoleObject, show.console) = (console.gameObject, console);
            // Activating the host runs DeviceConsoleShow with both references already set.
            host.SetActive (true);
            // In a debug build the console object survives the scene load and is hidden; in the
            // other build that pair does not hold.
            SceneManager.LoadScene ("Next");
            Engine.Run (1);
            Assert.Equal (debug, GameObject.Find ("Console" + debug) != null && !console.Visible);
        }
    }
}
