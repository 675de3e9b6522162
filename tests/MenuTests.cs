// The load screen, the map, lives and the loading scene,
// driven through the host as a player would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using Facebook.Unity;
using Firebase.Auth;
using Rainbow;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the load screen, the map, lives and the loading scene through the host: each test seeds
/// files in the data folder (Facebook account, Firebase user copies, player-data.json) or
/// PlayerPrefs before Start, because the game reads them while starting. ToMap then steps frames
/// until the map opens and fails the test if it never does or if anything threw, so most tests use
/// it as their gate. Results are checked through the printed screen (Line, Show), the captured Log,
/// GameManager state and the scene's LevelUiManager objects.
/// </summary>
public class MenuTests : GameTest
{
    static GameManager Game => GameManager.Instance;
    static string Scene => SceneManager.GetActiveScene().name;
    static LevelUiManager[] Levels => UnityEngine.Object.FindObjectsOfType<LevelUiManager>();
    /// <summary>
    /// Single throws if no level, or more than one, carries number n, so a wrong count of map
    /// levels fails the test here.
    /// </summary>
    static LevelUiManager Level(int n) => Levels.Single(l => l.Level == n);

    // Signed in as 1001 with friends 1002 and 1003; an error text makes every Graph call fail.
    void SignIn(string error = null) => Write("facebook-account.json", "{\"id\":\"1001\",\"name\":\"Ann\",\"friends\":[{\"id\":\"1002\"},{\"id\":\"1003\"}],\"error\":"
        + (error == null ? "null" : "\"" + error + "\"") + "}");

    /// <summary>
    /// Level 1's stars are set to open - 1, so the star count shows which copy was loaded; for
    /// example, Progress(3, "b") gives {"SessionID":"b","OpenLevel":3,"LevelStars":[2]}.
    /// </summary>
    static string Progress(int open, string session = "s") => "{\"SessionID\":\"" + session + "\",\"OpenLevel\":" + open + ",\"LevelStars\":[" + (open - 1) + "]}";

    /// <summary>
    /// Reads back the OpenLevel of a saved copy, with the path taken relative to the test's data
    /// folder.
    /// </summary>
    int Open(string file) => JsonUtility.FromJson<GameManager.PlayerData>(File.ReadAllText(Path.Combine(Data, file))).OpenLevel;

    /// <summary>
    /// First throws when no printed line has the prefix, so a label missing from the screen fails
    /// the test rather than giving an empty string.
    /// </summary>
    static string Line(string start) => Host.Show().Split('\n').First(l => l.StartsWith(start)).Substring(start.Length);

    // Runs frame by frame until the map opens; returns the status texts the load screen showed.
    List<string> ToMap()
    {
        var shown = new List<string>();
        // The 600-frame cap keeps a load that never ends from hanging the test; the loop also
        // stops as soon as the scene changes.
        for (var i = 0; i < 600 && Scene == "Load Scene"; i++)
        {
            Player.Frame();
            var status = Show().Split('\n').FirstOrDefault(l => l.StartsWith("Status Text: "));
            // A status is recorded only when it differs from the last one kept, so a text held
            // over many frames counts once; 13 is the length of "Status Text: ".
            if (status != null && (shown.Count == 0 || shown[^1] != status.Substring(13)))
            {
                shown.Add(status.Substring(13));
            }
        }
        Assert.Equal("Main Scene", Scene);
        Assert.Equal(0, Player.ExceptionCount);
        return shown;
    }

    [Fact]
    public void NoAccount_NotLoggedInThenMap_EscapeQuits()
    {
        Start();
        // Escape on the load screen quits, so the game is started again before checking the
        // not-logged-in path.
        Run("key Escape");
        Assert.True(Player.HasQuit);
        Start();
        Assert.Contains("Facebook Is Not Logged In", ToMap());
    }

    [Fact]
    public void SignedIn_WalksTheChainAndReadsFriends()
    {
        SignIn();
        Write("firebase/users/1002.json", Progress(3, "b"));
        Write("firebase/users/1003.json", Progress(5, "c"));
        Start();
        var shown = ToMap();
        var chain = new[] { "Facebook Is Logged In", "Load Facebook Info Complete", "Load Facebook App Request Complete", "Complete", "Complete Ui Handle" };
        // Filtering with chain.Contains drops other statuses but keeps their order, so this checks
        // that the five chain steps appear in this order, each once.
        Assert.Equal(chain, shown.Where(chain.Contains));
        Assert.Equal("Complete Ui Handle", shown[^1]);
        Assert.Equal(new[] { 3, 5 }, Game.MyFriends.Select(f => f.OpenLevel));
    }

    [Fact]
    public void GraphError_LogsOutOfBothAndOpensTheMap()
    {
        SignIn("Graph is down");
        Start();
        // Signs into Firebase first, so the later null CurrentUser shows that the Graph error also
        // signed out of Firebase.
        FirebaseAuth.DefaultInstance.SignInWithCredentialAsync(FacebookAuthProvider.GetCredential("token"));
        Assert.Contains("Facebook Log In Error", ToMap());
        Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
        Assert.False(FB.IsLoggedIn);
    }

    [Fact]
    public void Map_LevelsStarsAvatars_OneTweenPerAvatarAfterHandleLevelUi()
    {
        SignIn();
        Write("player-data.json", "{\"SessionID\":\"s\",\"OpenLevel\":2,\"LevelStars\":[3,2]}");
        Write("firebase/users/1001.json", "{\"SessionID\":\"s\",\"OpenLevel\":2,\"LevelStars\":[3,2]}");
        Write("firebase/users/1002.json", Progress(5, "b"));
        Start();
        ToMap();
        Assert.Equal("10", Line("Level 10 Text: "));
        Assert.Equal("Order Complete, 3 stars", Line("Level 1: "));
        Assert.Equal("Chocolate Complete, 2 stars", Line("Level 2: "));
        Assert.EndsWith("Active, 0 stars, avatar", Line("Level 3: "));
        Assert.EndsWith("Lock, 0 stars", Line("Level 4: "));
        Assert.EndsWith("Lock, 0 stars, avatar", Line("Level 5: "));
        Assert.Equal("picture of 1001", Level(3).ProfileImage.texture.name);
        Assert.Equal("picture of 1002", Level(5).ProfileImage.texture.name);
        var map = UnityEngine.Object.FindObjectOfType<MapSceneManager>();
        map.HandleLevelUi();
        map.HandleLevelUi();
        var avatars = Levels.Where(l => l.Avatar.activeSelf).ToList();
        Assert.Equal(2, avatars.Count);
        // DOTween.Kill returns how many tweens it stopped; exactly 1 per avatar after two
        // HandleLevelUi calls shows that a repeated call does not stack tweens.
        Assert.All(avatars, l => Assert.Equal(1, DOTween.Kill(l.Avatar.transform)));
    }

    [Fact]
    public void LevelOpensItsTargetPopup_PlayGoesToLoadingScene()
    {
        Write("player-data.json", Progress(1));
        Start();
        ToMap();
        Run("click Level 2");
        Assert.Equal("Level 2", Line("Level Text: "));
        Assert.Equal("LevelTargetPopup", Line("Popups: "));
        Run("click Play Button");
        Assert.Equal("Loading Scene", Scene);
    }

    [Fact]
    public void LoadingSceneLoadsGameplayAndLogsItsTime()
    {
        Start();
        Run("wait 3", "click Level 1", "click Play Button", "wait 3");
        Assert.Equal("Gameplay", Scene);
        Assert.Matches(@"Analytics: Scene Loading Time \{Scene: Gameplay, Time: [0-9.]+\}", Log);
        // The loading scene's manager must be gone once Gameplay is active.
        Assert.Null(UnityEngine.Object.FindObjectOfType<LoadingSceneManager>());
    }

    [Fact]
    public void FirstRun_FullLives_NoAskButton()
    {
        Start();
        ToMap();
        Assert.Equal("5", Line("Life Count: "));
        Assert.Equal("Full", Line("Life Time: "));
        Run("click Ask For Life Button");
        // The host logs this text when asked to click an inactive button, which is how the test
        // shows that the button is hidden at full lives.
        Assert.Contains("no active button Ask For Life Button", Log);
    }

    [Fact]
    public void CountdownEndGivesALife_AskButtonOpensPopup()
    {
        Lives(3, 5, 0);
        Start();
        ToMap();
        Assert.Equal("3", Line("Life Count: "));
        Run("click Ask For Life Button");
        Assert.Equal("AskForLifePopup", Line("Popups: "));
        Run("wait 6");
        Assert.Equal("4", Line("Life Count: "));
        // The 5 s timer ran out during the 6 s wait, adding a life and restarting a 30-minute
        // count, so about 29:5x is left.
        Assert.StartsWith("29:5", Line("Life Time: "));
        // The input ending quits the game, which saves the lives the restart goes on with.
        Host.Run(new StringReader(""), TextWriter.Null);
        Start();
        ToMap();
        Assert.Equal("4", Line("Life Count: "));
        Assert.StartsWith("29:5", Line("Life Time: "));
    }

    [Fact]
    public void UnlimitedLives_ShowHoursMinutesSeconds()
    {
        PlayerPrefs.DeleteAll();
        // 3725 s is 1 h 2 min 5 s; the frames run before the map opens use up a few seconds, hence
        // 1:02:0 followed by any digit.
        PlayerPrefs.SetString(ResourcePrefab.PrefsLifeUnlimitedEndTime, DateTime.Now.AddSeconds(3725).ToString("o"));
        PlayerPrefs.Save();
        Start();
        ToMap();
        Assert.Matches(@"^1:02:0\d$", Line("Life Time: "));
        Assert.DoesNotContain("Life Count", Show());
    }

    // 2 lives saved with `timer` s left, `away` s ago (1800 s a life): then `count` lives, `left` s.
    [Theory]
    [InlineData(100, 3500, 4, 200)] // over a period away, (away - timer) mod period >= timer
    [InlineData(100, 1000, 3, 900)] // past the timer, under a period
    [InlineData(600, 300, 2, 300)] // within the timer
    [InlineData(100, 6000, 5, 0)] // long enough to refill
    public void Lives_CatchUpOnTimeAway(float timer, int away, int count, int left)
    {
        // Worked case timer 100, away 3500: the first life comes after 100 s (3 lives), 1800 of
        // the remaining 3400 s give a fourth, and 1600 s into the next period leave 200.
        Lives(2, timer, away);
        Start();
        ToMap();
        Assert.Equal(count, Game.LifeCount);
        Assert.Equal(count.ToString(), Line("Life Count: "));
        // Up to 2 s may pass while the game starts, so the timer can sit up to 2 below the
        // expected value.
        Assert.InRange(Game.LifeTimer, Math.Max(0, left - 2), left);
        // Builds mm:ss strings one and two seconds under left, so 200 gives "03:19" and "03:18".
        var clock = new[] { left - 1, left - 2 }.Select(s => $"{s / 60:00}:{s % 60:00}");
        Assert.Contains(Line("Life Time: "), count == 5 ? new[] { "Full" } : clock);
    }

    // cloud / local: OpenLevel of each copy before the start (0: none); then the progress and each copy.
    [Theory]
    [InlineData(0, 2, 2, 2, 2)] // no cloud copy: the local one is uploaded
    [InlineData(4, 0, 4, 4, 4)] // no local copy: the cloud one is taken and written here
    [InlineData(4, 2, 2, 4, 2)] // same session: goes on with this device's
    public void Snapshot_Branches(int cloud, int local, int open, int cloudAfter, int localAfter)
    {
        SignIn();
        if (cloud > 0) Write("firebase/users/1001.json", Progress(cloud));
        if (local > 0) Write("player-data.json", Progress(local));
        Start();
        ToMap();
        // GetLevelStar(1) equal to open - 1 confirms that the stars came from the same copy as
        // OpenLevel.
        Assert.Equal(open, Game.OpenLevel);
        Assert.Equal(open - 1, Game.GetLevelStar(1));
        Assert.Equal(cloudAfter, Open("firebase/users/1001.json"));
        Assert.Equal(localAfter, Open("player-data.json"));
    }

    [Theory]
    [InlineData("Keep Cloud Button", 4)]
    [InlineData("Keep Device Button", 2)]
    public void Snapshot_OtherSession_WarnsUntilOneCopyIsKept(string button, int open)
    {
        SignIn();
        Write("firebase/users/1001.json", Progress(4, "cloud"));
        Write("player-data.json", Progress(2, "device"));
        Start();
        // Close is tried while the warning is up; the next asserts show that it stays inactive and
        // the status stays on the warning.
        Run("wait 5", "click Close Button");
        Assert.Equal(LoadStatus.ShowFirebaseSnapshotUiWarning, LoadManager.Instance.Status);
        Assert.Equal("FirebaseSnapshotUiWarningPopup", Line("Popups: "));
        Assert.Contains("no active button Close Button", Log);
        Run("click " + button);
        ToMap();
        // After either choice the warning popup is gone, and the kept OpenLevel is written to both
        // copies.
        Assert.Null(Game.GetPopupObject(PopupObjectType.FirebaseSnapshotUiWarningPopup));
        Assert.Equal(open, Game.OpenLevel);
        Assert.Equal(open, Open("firebase/users/1001.json"));
        Assert.Equal(open, Open("player-data.json"));
    }

    [Fact]
    public void LevelStatus_FromOpenLevel()
    {
        Write("player-data.json", Progress(3));
        Start();
        ToMap();
        foreach (var l in Levels)
        {
            // With OpenLevel 3, levels 1 to 3 are Complete, level 4 is Active and every later
            // level is Lock.
            var status = l.Level <= 3 ? LevelStatus.Complete : l.Level == 4 ? LevelStatus.Active : LevelStatus.Lock;
            Assert.Equal(status, l.Status);
            Assert.Equal(status != LevelStatus.Lock, l.Button.GetComponent<Button>().interactable);
            // Each button's sprite name ends with its status name, so the picture follows the
            // status.
            Assert.EndsWith(status.ToString(), l.Button.GetComponent<Button>().image.sprite.name);
        }
        Run("click Level 5");
        // Clicking a locked level only logs that it is not interactable; no popup opens.
        Assert.Contains("Level 5 is not interactable", Log);
    }
}
