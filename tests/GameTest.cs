// Shared set-up: each test starts the game afresh through the host, with its own data folder, and
// reads what the game printed (Debug.Log and analytics lines among it).
using System;
using System.IO;
using Rainbow;
using UnityEngine;
using Xunit;
using dortatia;

public abstract class GameTest : IDisposable
{
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    private readonly StringWriter mLog = new StringWriter();
    private readonly TextWriter mConsole = Console.Out;

    protected GameTest()
    {
        Directory.CreateDirectory(Data);
        Player.PersistentDataPath = Data;
        Board.Instance = null;
        Console.SetOut(mLog);
    }

    protected string Log => mLog.ToString();

    // Starts at "Load Scene" with a seeded Random.
    protected void Start(int seed = 1)
    {
        Host.Setup();
        UnityEngine.Random.InitState(seed);
    }

    protected void Run(params string[] commands)
    {
        foreach (var command in commands)
        {
            mLog.Write(Host.Execute(command));
        }
    }

    protected string Show() => Host.Show();

    protected void Write(string file, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Data, file)));
        File.WriteAllText(Path.Combine(Data, file), text);
    }

    // Saves the lives as the game does: count, seconds left on the timer, exit time `away` s ago.
    protected static void Lives(int count, float timer, double away)
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt(ResourcePrefab.PrefsLifeCount, count);
        PlayerPrefs.SetFloat(ResourcePrefab.PrefsLifeTimer, timer);
        PlayerPrefs.SetString(ResourcePrefab.PrefsExitDateTime, DateTime.Now.AddSeconds(-away).ToString());
        PlayerPrefs.Save();
    }

    // Opens a level from the map and waits until its input opens (levels past 1 need OpenLevel).
    protected Board Play(int level, int seed = 1)
    {
        if (level > 1)
        {
            Write("player-data.json", "{\"SessionID\":\"s\",\"OpenLevel\":" + (level - 1) + ",\"LevelStars\":[]}");
        }
        Start(seed);
        Run("wait 3", "click Level " + level, "click Play Button", "wait 4");
        Assert.Equal("Gameplay", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        return Board.Instance;
    }

    // Repaints the board's items, top row first, with the letters `show` prints (no specials).
    protected static void Paint(Board board, params string[] rows)
    {
        for (var i = 0; i < rows.Length; i++)
        {
            for (var c = 0; c < rows[i].Length; c++)
            {
                var item = board.items[board.rows - 1 - i, c];
                if (item != null && rows[i][c] != '.')
                {
                    item.change((Item.Type)("rgbypoe".IndexOf(rows[i][c]) + 1), Item.Special.NONE, 0);
                }
            }
        }
    }

    public void Dispose()
    {
        Console.SetOut(mConsole);
        Directory.Delete(Data, true);
    }
}
