// The host: what the Unity player does for the game (scenes, prefabs, the frame loop) and typed
// commands in place of a touch screen. See README.md for the commands.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Rainbow;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using dortatia;

/// <summary>
/// Setup must run before Run or Execute. After that, each command moves the game forward through
/// Player's frames and returns its printed text.
/// </summary>
public static class Host
{
    // Starts the game from a clean engine at "Load Scene".
    public static void Setup()
    {
        // Registration order: the engine is reset first, then the common scenes and popups, then
        // the gameplay prefabs. All of this happens before LoadScene, so the "Load Scene" builder
        // exists when it is asked for.
        Player.Reset();
        Scenes.Register();
        GameplayScene.Register();
        SceneManager.LoadScene("Load Scene");
        Player.Frame();
    }

    public static void Run(TextReader input, TextWriter output)
    {
        string line;
        // Stops at the end of the input or as soon as the game has quit, whichever comes first.
        // Each command's output is written as soon as that command finishes.
        while (!Player.HasQuit && (line = input.ReadLine()) != null)
        {
            output.Write(Execute(line));
        }
        // The input ending closes the game: it quits as Application.Quit does.
        Application.Quit();
    }

    // Runs one command and returns what it prints.
    public static string Execute(string line)
    {
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return string.Empty;
        }
        switch (words[0])
        {
            case "wait":
                // The number of seconds is parsed with the invariant culture, so "0.5" reads the
                // same under any locale.
                Player.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                return string.Empty;
            case "click":
                // The button name is taken from the trimmed raw line after its first six
                // characters ("click "), so the name may contain spaces: "click Add Moves Button"
                // looks for "Add Moves Button".
                return Click(line.Trim().Substring(6).Trim());
            case "swipe":
                // swipe r1 c1 r2 c2 drags from the first cell to the second; tap below drags from
                // a cell to that same cell.
                Drag(Cell(words[1], words[2]), Cell(words[3], words[4]));
                return string.Empty;
            case "tap":
                Drag(Cell(words[1], words[2]), Cell(words[1], words[2]));
                return string.Empty;
            case "key":
                // The key name must match a KeyCode member name exactly, for example "Escape",
                // since this Enum.Parse overload is case-sensitive.
                Player.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                Player.Frame();
                return string.Empty;
            case "show":
                return Show();
        }
        return "unknown command: " + words[0] + "\n";
    }

    private static string Click(string name)
    {
        // Only buttons on objects that are active in the hierarchy count, the whole GameObject
        // name must match, and when several share a name the first one returned by
        // FindObjectsOfType wins.
        var button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.gameObject.name == name && b.gameObject.activeInHierarchy);
        if (button == null)
        {
            return "no active button " + name + "\n";
        }
        // A button that is found but not interactable only gets a message; no listener runs and no
        // frame passes.
        if (!button.interactable)
        {
            return name + " is not interactable\n";
        }
        // The listeners are invoked directly, without pointer input, and then one frame runs so
        // their effects appear before the next command.
        button.onClick.Invoke();
        Player.Frame();
        return string.Empty;
    }

    private static Vector3 Cell(string r, string c)
    {
        // The board row and column become a world position through Board.transformBoardWorld, then
        // a screen point through the main camera, because Player.SetMouse takes screen
        // coordinates.
        return Camera.main.WorldToScreenPoint(Board.transformBoardWorld(int.Parse(r), int.Parse(c)));
    }

    // Presses on the first point, moves to the second, and lifts there, a frame each.
    private static void Drag(Vector3 from, Vector3 to)
    {
        Player.SetMouse(from, true);
        Player.Frame();
        Player.SetMouse(to, true);
        Player.Frame();
        Player.SetMouse(to, false);
        Player.Frame();
    }

    /// <summary>
    /// Output order: scene name, every active Text, every active TextMeshProUGUI, the map's level
    /// buttons sorted by level, the active popups, then the board when in Gameplay.
    /// </summary>
    public static string Show()
    {
        var text = new StringBuilder();
        text.AppendLine("Scene: " + SceneManager.GetActiveScene().name);
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.gameObject.activeInHierarchy))
        {
            text.AppendLine(t.gameObject.name + ": " + t.text);
        }
        foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.gameObject.activeInHierarchy))
        {
            text.AppendLine(t.gameObject.name + ": " + t.text);
        }
        foreach (var level in UnityEngine.Object.FindObjectsOfType<LevelUiManager>().OrderBy(l => l.Level))
        {
            // The star count is the index of the first active star image plus one: with images
            // [inactive, active, active] it gives 2, and with none active FindIndex returns -1,
            // which gives 0.
            var stars = level.StarImages.FindIndex(s => s.gameObject.activeSelf) + 1;
            text.AppendLine("Level " + level.Level + ": " + level.Button.GetComponent<Button>().image.sprite.name + ", " + stars + " stars" + (level.Avatar.activeSelf ? ", avatar" : string.Empty));
        }
        // Each active popup is listed by its Type value, joined with commas; with none the line
        // reads "Popups: ".
        var popups = UnityEngine.Object.FindObjectsOfType<Popup>().Where(p => p.gameObject.activeInHierarchy).Select(p => p.Type.ToString());
        text.AppendLine("Popups: " + string.Join(", ", popups));
        // The board is printed only in the Gameplay scene and only while Board.Instance converts
        // to true in Unity's sense.
        if (SceneManager.GetActiveScene().name == "Gameplay" && Board.Instance)
        {
            text.Append(ShowBoard(Board.Instance));
        }
        return text.ToString();
    }

    // Top row first: a letter per item type (upper case when special), '.' empty, '_' a gap,
    // '#' no cell, '~' honey.
    public static string ShowBoard(Board board)
    {
        var text = new StringBuilder();
        // Rows run from rows - 1 down to 0 so that the top row prints first; columns run left to
        // right.
        for (var r = board.rows - 1; r >= 0; r--)
        {
            for (var c = 0; c < board.cols; c++)
            {
                var tile = board.tiles[r, c];
                var item = board.items[r, c];
                // The order of the checks decides the symbol: a none tile prints '#' even if an
                // item sits there, a throwing tile prints '_' before canMove is asked, and an item
                // is shown only on a movable tile.
                if (tile.isNone())
                {
                    text.Append('#');
                }
                else if (tile.isThrowing())
                {
                    text.Append('_');
                }
                else if (!tile.canMove())
                {
                    text.Append('~');
                }
                else if (item == null)
                {
                    text.Append('.');
                }
                else
                {
                    // item.type values 1 to 7 map in order onto "rgbypoe", so type 1 gives 'r' and
                    // type 7 gives 'e'.
                    var letter = "rgbypoe"[(int)item.type - 1];
                    text.Append(item.isSpecial() ? char.ToUpper(letter) : letter);
                }
            }
            text.AppendLine();
        }
        return text.ToString();
    }
}

/// <summary>
/// The entry point sets up the game and then reads commands from standard input until the input
/// ends or the game quits.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Setup();
        Host.Run(Console.In, Console.Out);
    }
}
