/*
 * Unit tests for the offline spin and double-up rules, the hive-pick bonus and its door branch,
 * the red/black double-up animations and the phone utility wrappers. Scene builders create bare
 * GameObjects and use reflection to wire private fields, which the scene's components would
 * otherwise get from their serialized state. The bonus tests also seed the test server's random
 * source so each seed yields the same sequence of server answers. Timing checks measure game time
 * across waits, so most asserted ranges are offsets from the previous wait, not from the start of
 * the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BestHTTP.Cookies;
using SweetLife;
using UnityEngine;
using UnitySlot;
using Xunit;
using Random = System.Random;

public class SlotTests : TestBase
{
    /// <summary>
    /// Filled by BonusScene; the safe-bonus tests read these after calling it.
    /// </summary>
    SafeController safe;
    SafeBeehive[] hives;
    /// <summary>
    /// Filled by BonusScene (peeps, crawls) and DoubleScene (the rest); a test only uses the ones
    /// its scene builder assigned.
    /// </summary>
    Animator peeps, crawls, bear, left, right, leaves, tree, info;
    SlotController slot;
    SlotMenuInfoBar bar;
    GameObject arrows;
    RedBlackAnimator rb;

    /// <summary>
    /// Reads pairs as alternating field name and value, so ("index", 2, "score", label) sets two
    /// private instance fields; an odd count or an unknown name throws instead of being skipped.
    /// </summary>
    static void Set (object target, params object[] pairs)
    {
        for (var i = 0; i < pairs.Length; i += 2)
            target.GetType ().GetField ((string) pairs[i], BindingFlags.NonPublic | BindingFlags.Instance).SetValue (target, pairs[i + 1]);
    }

    /// <summary>
    /// Maps a card code to a comparable rank: 14 gives (12 % 13) + 2 = 14 and 15 gives (13 % 13) +
    /// 2 = 2, while 54 is given rank 15 on its own.
    /// </summary>
    static int Rank (int card)
    {
        return card == 54 ? 15 : (card - 2) % 13 + 2;
    }

    /// <summary>
    /// Returns the game time spent inside Until, so consecutive Wait calls measure the gap between
    /// successive events.
    /// </summary>
    static double Wait (Func<bool> condition)
    {
        var start = Time.time;
        Until (condition);
        return Time.time - start;
    }

    static string Played
    {
        get { return SoundManager.Instance.LastPlayed; }
    }

    /// <summary>
    /// The seed fixes the server's random choices, which is why each test's asserted outcome
    /// depends on the seed it passes.
    /// </summary>
    void BonusScene (int seed)
    {
        StartServer ();
        Register ();
        Server.Random = new Random (seed);
        Scene ("Bonus", () =>
        {
            slot = Add<SlotController> ("SlotMenu");
            // Given the tag and the Bonus state so the safe controller can find the slot and later
            // return it to Idle.
            slot.gameObject.tag = "SlotMenuGameContainer";
            slot.slotState = SlotGameState.Bonus;
            bar = Add<SlotMenuInfoBar> ("InfoBar");
            bar.Win = 50;
            safe = Add<SafeController> ("Bonus");
            var root = Child ("Safe", safe.gameObject);
            hives = Enumerable.Range (0, 4).Select (i => Add<SafeBeehive> ("Hive" + i, root)).ToArray ();
            foreach (var hive in hives)
            {
                // hive.name[4] is the digit after "Hive", so Hive0..Hive3 sit at x = -2, -1, 0, 1
                // and get index 0..3.
                hive.transform.localPosition = new Vector3 (hive.name[4] - '2', 1, 0);
                Set (hive, "index", hive.name[4] - '0', "score", Add<UILabel> ("Score", hive.gameObject), "scoreAnimation", hive.gameObject.AddComponent<BonusWinAnimation> ());
            }
            Set (safe, "bearPeeps", peeps = Add<Animator> ("Peeps", root), "bearCrawls", crawls = Add<Animator> ("Crawls", root), "SafeRoot", root,
                "hives", hives.Select (h => h.gameObject.AddComponent<Animator> ()).ToArray (), "DoorRoot", Child ("Door", safe.gameObject),
                "shadow", Add<SpriteRenderer> ("Shadow", root), "shadowSprites", hives.Select (h => new Sprite ()).ToArray ());
            // The door starts hidden so the door-game test can detect the door branch by its
            // becoming active.
            safe.transform.Find ("Door").gameObject.SetActive (false);
        });
        Engine.Run (2);
    }

    /// <summary>Offline spins scale by the bet, doubles follow the card.</summary>
    [Fact]
    public void OfflineLaunchPlaysCachedSpinsAndDoubles ()
    {
        OfflineModeStorage.Init (Session.SlotVariables.OfflineSlotId);
        GameState.CurrentGame.Bet = 20;
        var spin = OfflineModeStorage.GetSpinData (true, 14);
        // Spins with no win are skipped until one pays, so the score check only sees winning
        // spins.
        while (spin.Scores.Sum () == 0)
            spin = OfflineModeStorage.GetSpinData (true, 14);
        Assert.Contains (spin.Scores.Sum (), new[] { 300.0, 200.0 });
        Assert.Equal (OfflineDouble.doubleCard, spin.CardForDouble);
        // Read before playing, because PlayFiveCardsDouble replaces the stored rank with that of
        // the new dealer card.
        var previous = OfflineDouble.doubleCardRank;
        var result = OfflineDouble.PlayFiveCardsDouble (3);
        Assert.Equal (OfflineDouble.doubleCard, result.Cards[0]);
        // Choice 3 compares Cards[3] with the earlier dealer rank: the player loses only when the
        // dealer rank is strictly higher.
        Assert.Equal (previous > Rank (result.Cards[3]) ? 0 : 1, result.Win);
    }

    /// <summary>"-fun" names, a missing slot, five distinct cards, ties win, a fair RandomBoolDouble.</summary>
    [Fact]
    public void OfflineSpinAndDoubleRules ()
    {
        OfflineModeStorage.Init ("nope");
        // An unknown slot id fails at lookup time in GetSpinData, not in Init.
        Assert.Throws<KeyNotFoundException> (() => OfflineModeStorage.GetSpinData (false, 1));
        OfflineModeStorage.Init ("sweetlife-fun");
        // The second argument sets the number of scores returned, one per requested line here.
        Assert.Equal (19, OfflineModeStorage.GetSpinData (false, 19).Scores.Count);
        OfflineDouble.GenerateDoubleCard ();
        // i % 4 + 1 cycles the choice through 1..4, so every player position is checked against
        // Cards[choice] a hundred times.
        for (var i = 1; i <= 400; i++)
        {
            var previous = OfflineDouble.doubleCardRank;
            var result = OfflineDouble.PlayFiveCardsDouble (i % 4 + 1);
            Assert.Equal (5, result.Cards.Distinct ().Count ());
            Assert.Equal (previous > Rank (result.Cards[i % 4 + 1]) ? 0 : 1, result.Win);
        }
        // Around 1000 true results out of 2000 are expected; 900..1100 allows a tenth either way.
        Assert.InRange (Enumerable.Range (0, 2000).Count (i => OfflineDouble.RandomBoolDouble ()), 900, 1100);
    }

    /// <summary>Hive picks ask the server until the lives run out.</summary>
    [Fact]
    public void SafeBonusPlaysServerPicksUntilLivesRunOut ()
    {
        BonusScene (4);
        // The second touch comes while the peeps are still hiding and is ignored, as the crawler
        // position check shows.
        safe.OnTouch (hives[1]);
        safe.OnTouch (hives[2]);
        Assert.Equal ("Hiding", peeps.CurrentState);
        Until (() => crawls.CurrentState == "Win");
        Assert.Equal (hives[1].Position.x, crawls.transform.localPosition.x);
        var won = GameState.BonusGame.Score;
        var label = hives[1].GetComponentInChildren<UILabel> (true);
        // The coefficient label shows about 1.5 s after the crawler reaches its Win state.
        Assert.InRange (Wait (() => label.gameObject.activeSelf), 1.45, 1.55);
        Assert.Equal (GameState.BonusGame.Coef.ToString (), label.text);
        // Hive 1 is already open, so touching it again does nothing and the peeps stay out; the
        // other three picks each lose with a buzz under seed 4.
        foreach (var i in new[] { 1, 2, 0, 3 })
        {
            Until (() => peeps.gameObject.activeSelf && peeps.CurrentState != "Hiding");
            safe.OnTouch (hives[i]);
            Assert.Equal (i != 1, peeps.CurrentState == "Hiding");
            if (i != 1)
                Until (() => hives[i].GetComponent<Animator> ().CurrentState == "Lose" && Played == "bonus:buzz");
        }
        // After the last lost pick the slot returns to Idle about 6.5 s later, with the bonus
        // score added to the bar's starting 50.
        Assert.InRange (Wait (() => slot.slotState == SlotGameState.Idle), 6.4, 6.6);
        Assert.Equal (50 + won, bar.Win);
    }

    /// <summary>A door win takes no more picks and loads the door scene, a server error ends the bonus.</summary>
    [Fact]
    public void SafeBonusDoorGameAndServerError ()
    {
        BonusScene (19);
        var start = Time.time;
        // Hive 1 is touched three seconds later, while the first pick's sequence is still running,
        // to check that it sends no request of its own.
        safe.OnTouch (hives[0]);
        Until (() => Time.time > start + 3);
        safe.OnTouch (hives[1]);
        Until (() => safe.transform.Find ("Door").gameObject.activeSelf);
        // The door shows 8.15..8.3 s after the first touch, and exactly one bonus request was
        // made.
        Assert.InRange (Time.time - start, 8.15, 8.3);
        lock (Server.Lock)
            Assert.Single (Server.Requests, "POST /game/bonus");
        Assert.False (hives[0].transform.parent.gameObject.activeSelf);
        Assert.Equal (50 + GameState.BonusGame.Score, bar.Win);
        // Toggling enabled resets the safe for a new round through its disable and enable
        // handlers.
        safe.enabled = false;
        safe.enabled = true;
        // Clearing cookies drops the session, so the next bonus request fails at the server.
        CookieJar.Clear ();
        safe.OnTouch (hives[1]);
        Until (() => slot.slotState == SlotGameState.Idle);
        // Extra steps let the error path finish; the peeps are back in Hiding afterwards.
        Engine.Run (100);
        Assert.Equal ("Hiding", peeps.CurrentState);
    }

    /// <summary>
    /// Builds six Animators under one root and wires them into a RedBlackAnimator by its private
    /// field names.
    /// </summary>
    void DoubleScene ()
    {
        Scene ("Double", () =>
        {
            var root = Child ("Double");
            arrows = Child ("Arrows", root);
            var a = new[] { "Bear", "Left", "Right", "Leaves", "Tree", "Info" }.Select (n => Add<Animator> (n, root)).ToArray ();
            (bear, left, right, leaves, tree, info) = (a[0], a[1], a[2], a[3], a[4], a[5]);
            rb = root.AddComponent<RedBlackAnimator> ();
            Set (rb, "arrows", arrows, "tree", tree.gameObject.AddComponent<DoubleTreeAnimator> (), "bear", bear, "leftBeehave", left,
                "rightBeehave", right, "Leaves", leaves, "infoBoxDouble", info.gameObject.AddComponent<InfoBoxDouble> ());
        });
        Engine.Run (1);
    }

    /// <summary>A won red round touches left, sounds, moves the tree; arrows blink.</summary>
    [Fact]
    public void DoubleUpWinTouchesRedSideAndBlinksArrowsUntilChoice ()
    {
        DoubleScene ();
        GameState.CurrentGame.IsDoubleWin = true;
        // With a win, a red throw sends the bear to the left side.
        rb.RedThrow ();
        Assert.True (bear.CurrentState == "LeftTouch" && bear.GetBool ("Win"));
        // Each range is measured from the previous event: hit about 0.2 s after the throw, win
        // about 0.8 s after the hit, tree move about 1.5 s after that.
        Assert.InRange (Wait (() => Played == "risk:hit"), 0.19, 0.24);
        Assert.InRange (Wait (() => Played == "risk:win"), 0.78, 0.84);
        Assert.InRange (Wait (() => tree.CurrentState == "Move"), 1.48, 1.54);
        rb.SendMessage ("DoubleNextStepMessage");
        // The arrows go off about 3 s after the next-step message and come back on, so they blink
        // until the player chooses.
        Assert.InRange (Wait (() => !arrows.activeSelf), 2.98, 3.04);
        Until (() => arrows.activeSelf);
        // OnMadeChoice stops the blinking, leaves the arrows off and sends Reset to the info box.
        rb.OnMadeChoice ();
        Engine.Run (90);
        Assert.False (arrows.activeSelf);
        Assert.Contains ("Reset", info.Triggers);
    }

    /// <summary>Sides by colour and result; the lose sequence.</summary>
    [Fact]
    public void DoubleUpSidesAndLoseSequence ()
    {
        DoubleScene ();
        // A win touches the thrown colour's side (red left, black right) and a loss the opposite
        // side; the last row, a black loss, starts the lose sequence checked below.
        foreach (var (win, red, side) in new[] { (true, false, "Right"), (false, true, "Right"), (false, false, "Left") })
        {
            // Toggling the root active resets the animator's state between throws.
            rb.gameObject.SetActive (false);
            rb.gameObject.SetActive (true);
            GameState.CurrentGame.IsDoubleWin = win;
            (red ? (Func<Sprite>) rb.RedThrow : rb.BlackThrow) ();
            Assert.Equal (side + "Touch", bear.CurrentState);
        }
        // The left hive plays Lose and the right stays untouched; the buzz comes about 0.2 s later
        // and the leaves and fall about 2 s after that.
        Assert.InRange (Wait (() => left.CurrentState == "Lose" && right.CurrentState == null && bear.GetBool ("Lose")), 0.48, 0.54);
        Assert.InRange (Wait (() => Played == "risk:buzz"), 0.18, 0.24);
        Assert.InRange (Wait (() => leaves.CurrentState == "Leaves" && bear.transform.position.y < 0), 1.95, 2.05);
        Engine.Run (60);
        // After more steps the bear ends up between -3.2 and -3 on y.
        Assert.InRange (bear.transform.position.y, -3.2, -3);
    }

    /// <summary>PhoneUtils through the device.</summary>
    [Fact]
    public void PhoneUtilsReachTheDevice ()
    {
        // Each call goes through PhoneUtils and is checked on the AndroidDevice record.
        PhoneUtils.ShowToast ("Hello");
        Assert.Equal (new[] { "Hello" }, AndroidDevice.Toasts);
        AndroidDevice.NetworkAvailable = false;
        Assert.False (PhoneUtils.IsNetworkAvailable ());
        Assert.Equal (AndroidDevice.DeviceId, Session.DeviceIdentifier);
        AndroidDevice.Version = "2.5.1";
        // The version string gets a "Version " prefix.
        Assert.Equal ("Version 2.5.1", PhoneUtils.GetApplicationVersion ());
        PhoneUtils.SendEmailMessageTo (Constants.SupportSubject, "Hi", "a@b.example");
        Assert.Equal ("Support request", AndroidDevice.EmailsSent.Single (m => m.Recipient == "a@b.example" && m.Body == "Hi").Subject);
        PhoneUtils.OpenSmsDirectory ();
        Assert.Equal (1, AndroidDevice.SmsDirectoryOpened);
        // Documents live in a "slots" folder beside the persistent data path, not inside it.
        Assert.Equal (Path.GetDirectoryName (Application.persistentDataPath) + "/slots", PhoneUtils.GetPhoneDocumentsPath ());
        Screen.orientation = ScreenOrientation.LandscapeRight;
        // false forces Portrait and turns off upside-down autorotation; true restores the
        // LandscapeRight orientation set before.
        PhoneUtils.ChangeOrientation (false);
        Assert.True (Screen.orientation == ScreenOrientation.Portrait && !Screen.autorotateToPortraitUpsideDown);
        PhoneUtils.ChangeOrientation (true);
        Assert.Equal (ScreenOrientation.LandscapeRight, Screen.orientation);
    }
}
