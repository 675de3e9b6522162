// The board through the host's Gameplay scene: what a player does with it, then the rules
// it rests on. Most run on level 2 (no tutorial) repainted with Lay.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rainbow;
using UnityEngine;
using Xunit;
using dortatia;

/// <summary>
/// Tests drive the game with Run commands (swipe, click, tap, wait). A swipe or tap names cells as
/// row then column, and rows count up from the bottom, as the gravity cases show.
/// </summary>
public class BoardTests : GameTest
{
    // Paints colour (r + 2c) % 5 (no match, no move), then each "RC letters" laid rightward from
    // (R, C); checks that nothing matches yet unless told not to.
    private static Board Lay(Board board, string cells, bool check = true)
    {
        // Board row R is grid line rows-1-R, so the grid is written top row first. Along a row the
        // colour index steps by 2 and down a column by 1 (mod 5), so any three neighbours in a
        // line get three different colours: e.g. (0,0) r, (0,1) b, (0,2) p.
        var g = Enumerable.Range(0, board.rows).Select(i => Enumerable.Range(0, board.cols).Select(c => "rgbyp"[(board.rows - 1 - i + 2 * c) % 5]).ToArray()).ToArray();
        foreach (var t in cells.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            for (var k = 2; k < t.Length; k++)
            {
                // t[0] and t[1] are single digits, so only rows and columns 0 to 9 can be named;
                // e.g. "20oo" sets (2,0) and (2,1).
                g[board.rows - 1 - (t[0] - '0')][t[1] - '0' + k - 2] = t[k];
            }
        }
        Paint(board, g.Select(x => new string(x)).ToArray());
        if (check)
        {
            // The check is skipped where the painted letters already form a run, as in the win
            // test and the colour bomb case.
            Assert.False(board.findMatches());
        }
        return board;
    }

    private Board Level2(string cells, bool check = true) => Lay(Play(2), cells, check);

    /// <summary>
    /// The Type of every active Popup, joined by commas, so an empty string means no popup is
    /// showing.
    /// </summary>
    private static string Popups() => string.Join(",", UnityEngine.Object.FindObjectsOfType<Popup>().Where(p => p.gameObject.activeInHierarchy).Select(p => p.Type));

    /// <summary>
    /// One flag per cell in row-major order (index r * cols + c): true where the tile lets items
    /// move yet holds no item.
    /// </summary>
    private static bool[] Empty(Board b) => Enumerable.Range(0, b.rows * b.cols).Select(i => b.tiles[i / b.cols, i % b.cols].canMove() && b.items[i / b.cols, i % b.cols] == null).ToArray();

    [Fact]
    public void LevelFillsWithoutMatchWithAMoveAndOpensInputAfter3_5s()
    {
        Start(3);
        Run("wait 3", "click Level 1", "click Play Button");
        // Polls for the board every 0.05 s, giving it at most 40 x 0.05 = 2 s to appear.
        for (var i = 0; i < 40 && Board.Instance == null; i++)
        {
            Run("wait 0.05");
        }
        var board = Board.Instance;
        Assert.Equal("TargetMessagePopup", Popups());
        Assert.Equal(("20", "0"), (board.moveText.text, board.scoreText.text));
        Assert.DoesNotContain(true, Empty(board));
        Assert.False(board.findMatches());
        Assert.True(board.hintController.findMoves());
        // 3.4 s is still inside the opening lock and 3.55 s is past it, bracketing the 3.5 s in
        // the name.
        Run("wait 3.4");
        Assert.True(board.isLock());
        Run("wait 0.15");
        Assert.False(board.isLock());
    }

    [Fact]
    public void MatchScoresCostsAMoveAndCascadesWithCombo_NoMatchSwapsBackFree()
    {
        var board = Level2("20oo 12o 30g 40g");
        var a = board.items[5, 5];
        // (5,5) and (5,6) keep their base colours (r and b), so this swap makes no run. The same
        // item is back at (5,5) and the count stays at level 2's 25 moves.
        Run("swipe 5 5 5 6", "wait 0.6");
        Assert.Same(a, board.items[5, 5]);
        Assert.Equal((25, 0, false), (board.moves, board.score, board.isLock()));
        // Row 2 (3 x 20), then column 0 falls into g g g (3 x 20 x combo 2).
        Run("swipe 1 2 2 2", "wait 0.7");
        // The third g is (1,0)'s base colour, index (1 + 0) % 5 = 1, and the g's from (3,0) and
        // (4,0) drop onto it into rows 2 and 3.
        Assert.Equal((24, 180), (board.moves, board.score));
        // Once the cascade settles, no movable cell may be left empty.
        Run("wait 3");
        Assert.DoesNotContain(true, Empty(board));
    }

    [Fact]
    public void SwappingTwoStripedSetsOffBoth()
    {
        var board = Level2("");
        // The two neighbours keep their colours and become striped, one horizontal and one
        // vertical.
        board.items[3, 5].change(board.items[3, 5].type, Item.Special.STRIPED_H, 0);
        board.items[3, 6].change(board.items[3, 6].type, Item.Special.STRIPED_V, 0);
        Run("swipe 3 5 3 6", "wait 0.3");
        Assert.Equal(24, board.moves);
        // Both lines through the swap must be clear: all of row 3 and all of column 5 on the 9 x 9
        // board.
        for (var i = 0; i < 9; i++)
        {
            Assert.Null(board.items[3, i]);
            Assert.Null(board.items[i, 5]);
        }
    }

    [Fact]
    public void TargetsMetGiveWinMessageBonusMovesWinPopupAndOneSuccessLine()
    {
        // Five red triples already, and the swipe makes row 1's, beside both honey cells.
        var board = Level2("12o 13r 15r 24r 30rrr 35rrr 50rrr 54rrr 74rrr", false);
        (board.moves, board.score) = (2, 2500);
        // With 2 moves the swipe leaves one, which the log reports as Move Left: 1. By the time
        // the WinPopup shows, moves read 0 and the score has risen by at least 500.
        Run("swipe 2 4 1 4", "wait 3");
        Assert.True(TargetManager.Instance.isCompleted());
        Assert.Contains("WinMessagePopup", Popups());
        var score = board.score;
        Run("wait 8");
        Assert.Equal("WinPopup", Popups());
        Assert.Equal(0, board.moves);
        Assert.True(board.score >= score + 500);
        // Exactly one log line may mention Game Over, so the result is reported once.
        Assert.Single(Log.Split('\n'), l => l.Contains("Game Over"));
        Assert.Contains("Success: True, Score: ", Log);
        Assert.Contains("Move Left: 1,", Log);
        // The win is kept: level 2 cleared with the two stars the board reached.
        var saved = JsonUtility.FromJson<GameManager.PlayerData>(File.ReadAllText(GameManager.Instance.LocalDataFile()));
        // Level 1 keeps 0 stars and level 2 records 2, the same as board.currentStar. Going by the
        // star scores below, 2 means at least 3000 and under 5000.
        Assert.Equal((2, "0,2", 2), (saved.OpenLevel, string.Join(",", saved.LevelStars), board.currentStar));
    }

    // A loss with a countdown running keeps its exit time (a minute ago here), so the time in the
    // level counts; with unlimited lives it costs none.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OutOfMovesLosesALifeShowsPopupAndAddMovesResumes(bool unlimited)
    {
        Lives(unlimited ? 5 : 4, unlimited ? 0 : 1000, 0);
        if (unlimited)
        {
            // Stores an unlimited-lives end time two hours ahead, in round-trip ("o") format.
            PlayerPrefs.SetString(ResourcePrefab.PrefsLifeUnlimitedEndTime, DateTime.Now.AddHours(2).ToString("o"));
            PlayerPrefs.Save();
        }
        var board = Level2("20oo 12o");
        var game = GameManager.Instance;
        game.LifeExitDateTime = DateTime.Now.AddMinutes(-1).ToString();
        // Read before the loss; afterwards only the life count may change, and only by one when
        // lives are limited.
        var (lives, timer, exit) = (game.LifeCount, game.LifeTimer, game.LifeExitDateTime);
        // With one move left, the matching swipe below uses the last one and the level is lost.
        board.moves = 1;
        Run("swipe 1 2 2 2", "wait 4");
        Assert.Equal((unlimited ? lives : lives - 1, timer, exit), (game.LifeCount, game.LifeTimer, game.LifeExitDateTime));
        Assert.Contains("Life Count: " + game.LifeCount + ",", Log);
        Assert.Equal("OutOfMovePopup", Popups());
        Assert.Contains("Success: False", Log);
        Run("click Add Moves Button", "wait 1");
        // Add Moves leaves 5 moves, unlocks the board and closes every popup.
        Assert.Equal((5, false, ""), (board.moves, board.isLock(), Popups()));
    }

    [Fact]
    public void NoMoveShowsNoMatchesAndShufflesThenIdleHintPulsesAMove()
    {
        var board = Level2("");
        // Adding zero moves leaves the count as it is but, as the next check shows, brings up the
        // popup for the plain Lay pattern, which offers no move.
        board.addMoreMove(0);
        Run("wait 0.1");
        Assert.Equal("NoMatchesPopup", Popups());
        Run("wait 4");
        Assert.False(board.isLock());
        Assert.True(board.hintController.findMoves());
        // After 5.2 s more of idleness, exactly two items are scaled away from 1. They must be
        // orthogonal neighbours, with row and column differences summing to 1.
        Run("wait 5.2");
        var pulsing = board.items.Cast<Item>().Where(i => i != null && Math.Abs(i.transform.localScale.x - 1) > 0.001f).ToList();
        Assert.Equal(2, pulsing.Count);
        Assert.Equal(1, Math.Abs(pulsing[0].r - pulsing[1].r) + Math.Abs(pulsing[0].c - pulsing[1].c));
    }

    [Fact]
    public void HammerCrushesTheTappedCellAndAnalyticsNameIt()
    {
        var board = Play(2);
        Run("click Hammer Button", "tap 3 3");
        Assert.Null(board.items[3, 3]);
        // The hammer costs no move (still 25) and scores the single crushed item at 20.
        Assert.Equal((25, 20), (board.moves, board.score));
        Run("wait 3");
        // Ending the game writes the analytics line checked next.
        board.gameOver();
        Assert.Contains("Used Booster: Hammer", Log);
    }

    [Fact]
    public void Level2PresetsHoneyHiddenItemAndConveyor()
    {
        var board = Play(2);
        Assert.Equal((Item.Type.GREEN, Item.Type.BEE), (board.items[2, 6].type, board.items[4, 1].type));
        // Read before the run below removes it from the list.
        var hidden = board.hiddenItems[1];
        var tile = board.tiles[6, 2];
        Assert.True(board.tiles[0, 3].hasHoney() && board.tiles[0, 4].hasHoney());
        // Row 1's run is beside both honey cells over the hidden item.
        Lay(board, "13o 15o 24o");
        // Moving (2,4)'s o down to (1,4) completes row 1, columns 3 to 5.
        Run("swipe 2 4 1 4", "wait 4");
        Assert.False(board.tiles[0, 3].hasHoney() || board.tiles[0, 4].hasHoney());
        Assert.Empty(board.hiddenItems);
        Assert.True(hidden == null);
        // The conveyor has moved the tile at (6,2) one column right, and its local position
        // matches its new cell.
        Assert.Same(tile, board.tiles[6, 3]);
        Assert.Equal(Board.transformBoardPoint(6, 3), (Vector2)tile.transform.localPosition);
    }

    [Fact]
    public void TutorialLocksSwipesUntilItsScriptedOneAndPauseLocksInput()
    {
        var board = Play(1);
        Run("swipe 2 4 1 4");
        // A swipe before the scripted step does nothing: still step 1, 20 moves, board unlocked.
        Assert.Equal((1, 20, false), (TutorialController.Instance.step, board.moves, board.isLock()));
        Run("click Tutorial", "click Tutorial", "click Tutorial");
        Assert.Equal(3, TutorialController.Instance.step);
        Run("swipe 2 4 1 4", "wait 4");
        Assert.Equal((false, 19), (TutorialController.Instance.showingTutorial, board.moves));
        Lay(board, "20oo 12o");
        // While paused the swipe is ignored and the count stays at 19; after Resume the same swipe
        // costs a move.
        Run("click Pause Button", "swipe 1 2 2 2", "wait 1");
        Assert.Equal((true, 19), (board.isLock(), board.moves));
        Run("click Resume Button", "swipe 1 2 2 2", "wait 1");
        Assert.Equal(18, board.moves);
    }

    [Fact]
    public void TextureMaskIsAPngOfTheBoardSize()
    {
        var board = Play(2);
        board.createTextureMask();
        var path = Application.dataPath + "/../SavedScreen.png";
        var png = File.ReadAllBytes(path);
        File.Delete(path);
        // Bytes 1 to 3 of the PNG signature spell PNG.
        Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
        // Width and height are big-endian 32-bit values at offsets 16 and 20, after the 8-byte
        // signature and the IHDR chunk's length and type. Each cell is 116 pixels, so 9 columns
        // give 1044.
        Func<int, int> be = i => png[i] << 24 | png[i + 1] << 16 | png[i + 2] << 8 | png[i + 3];
        Assert.Equal((board.cols * 116, board.rows * 116), (be(16), be(20)));
    }

    // The special stays at the cell; the rest of the run is crushed.
    [Theory]
    [InlineData("20oo 23o 32o", "3 2 2 2", 2, 2, Item.Special.STRIPED_V)]
    [InlineData("11o 21o 41o 30o", "3 0 3 1", 3, 1, Item.Special.STRIPED_H)]
    [InlineData("20oo 23oo 32o", "3 2 2 2", 2, 2, Item.Special.BOMB)]
    [InlineData("20oo 23ooo 32o", "3 2 2 2", 2, 2, Item.Special.COLORED_BOMB)]
    [InlineData("44o 46o 35o 25o 55o", "5 5 4 5", 4, 5, Item.Special.CROSSWISE)]
    [InlineData("45oo 34o 24o 54o", "5 4 4 4", 4, 4, Item.Special.WRAPPED)]
    [InlineData("24oo 34o 36o", "3 6 3 5", 3, 5, Item.Special.SQUARED)]
    public void MatchShapeMakesItsSpecialAtTheCell(string cells, string swipe, int r, int c, Item.Special special)
    {
        // Two plus one plus three: the three already match before the swipe.
        var board = Level2(cells, special != Item.Special.COLORED_BOMB);
        // In the first case the o at (3,2) drops into (2,2), making four in row 2 (columns 0 to 3)
        // and a vertical striped at (2,2).
        Run("swipe " + swipe, "wait 0.3");
        Assert.Equal(special, board.items[r, c].getSpecial());
        Assert.Equal(Item.Type.ORANGE, board.items[r, c].type);
        // Every painted o is crushed except the one left as the special: e.g. the first case has 4
        // o's, which leave 3 empty cells after 0.3 s.
        Assert.Equal(cells.Count(ch => ch == 'o') - 1, Empty(board).Count(e => e));
    }

    [Fact]
    public void MatchedStripedClearsItsRowIn30msStepsAndOnlyADirectCrushHitsABee()
    {
        // Column 2 rows 2..4 with a horizontal striped at (2,2); bees at (4,1) (beside the run)
        // and (1,6) (beside the striped row only).
        var board = Level2("22o 32o 43o 41e 16e");
        board.items[2, 2].change(Item.Type.ORANGE, Item.Special.STRIPED_H, 0);
        // These items sit two cells left and six cells right of the striped at (2,2).
        Item near = board.items[2, 0], far = board.items[2, 8];
        Run("swipe 4 3 4 2", "wait 0.3");
        Assert.All(Enumerable.Range(0, 9), c => Assert.Null(board.items[2, c]));
        // Four more cells of distance at 30 ms each give the 120 ms gap, with 1 ms slack either
        // way.
        Assert.InRange(far.getEstimateDelay() - near.getEstimateDelay(), 119, 121);
        Assert.Null(board.items[4, 1]);
        // The bee at (1,6) borders only the row the striped cleared, and it stays.
        Assert.Equal(Item.Type.BEE, board.items[1, 6].type);
        Run("wait 0.2");
        // 0.2 s later, the cell at (4,1) where the bee was is expected to carry honey.
        Assert.True(board.tiles[4, 1].hasHoney());
    }

    [Theory]
    [InlineData(Item.Special.BOMB, Item.Type.RED)]
    [InlineData(Item.Special.COLORED_BOMB, Item.Type.ORANGE)]
    public void BombSwappedWithAFruitCrushesEveryFruitOfThatColour(Item.Special bomb, Item.Type repainted)
    {
        var board = Level2("");
        var red = board.items[0, 0];
        board.items[3, 5].change(Item.Type.ORANGE, bomb, 0);
        // The expected holes are every RED item plus the bomb's own cell, index 3 * 9 + 5 = 32.
        var expected = Enumerable.Range(0, 81).Select(i => board.items[i / 9, i % 9]?.type == Item.Type.RED || i == 3 * 9 + 5).ToArray();
        // (3,6) has base colour (3 + 12) % 5 = 0, the same as (0,0), whose item is tracked as red,
        // so the bomb swaps with a red fruit.
        Run("swipe 3 5 3 6", "wait 0.3");
        Assert.Equal(expected, Empty(board));
        // The tracked item reads ORANGE, the bomb's colour, after a colour bomb, and stays RED
        // after a plain bomb.
        Assert.Equal(repainted, red.type);
    }

    [Theory]
    [InlineData("46o 48o 37o", "3 7 4 7", 7, 7, 4, 7)]
    [InlineData("71o 60o 50o", "7 1 7 0", 8, 1, 5, 0)]
    public void GravityFallsThroughTheGapAndSlidesDiagonallyUnderNoCell(string cells, string swipe, int r, int c, int r2, int c2)
    {
        var board = Level2(cells);
        // In the first case row 4, columns 6 to 8, clears and the item from (7,7) must land three
        // rows down at (4,7). In the second, column 0, rows 5 to 7, clears and the item from (8,1)
        // must end at (5,0), one column left.
        var item = board.items[r, c];
        Run("swipe " + swipe, "wait 1");
        Assert.Same(item, board.items[r2, c2]);
    }

    // Level 2's star scores are 1500, 3000, 5000.
    [Theory]
    [InlineData(750, 0.15f)]
    [InlineData(1500, 0.3f)]
    [InlineData(2250, 0.45f)]
    [InlineData(4000, 0.75f)]
    [InlineData(5250, 0.95f)]
    public void StarBarValue(int score, float value)
    {
        var board = Play(2);
        // updateScore is private, so it is called by reflection.
        typeof(Board).GetMethod("updateScore", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(board, new object[] { score });
        Run("wait 0.6");
        // Each star span fills 0.3 of the bar: 750 is half of 0-1500, giving 0.15; 2250 is half of
        // 1500-3000, giving 0.45; 4000 is half of 3000-5000, giving 0.75. Values are compared to 3
        // decimals.
        Assert.Equal(value, board.starBar.value, 3);
        Assert.Equal(score >= 1500, board.star1.sprite == board.activeStar);
        // currentStar counts the thresholds reached, e.g. 4000 gives 2 and 5250 gives 3.
        Assert.Equal(new[] { 1500, 3000, 5000 }.Count(s => score >= s), board.currentStar);
    }

    // At level 1's step 3 only (2,4)-(1,4) passes, either way round; at level 17's step 3 a swipe
    // from (4,4) (no level 17 ships: level 1's board, repainted, stands in).
    [Theory]
    [InlineData(1, "1 4 2 4", true)]
    [InlineData(1, "2 3 1 3", false)]
    [InlineData(1, "2 4 2 5", false)]
    [InlineData(17, "4 4 4 5", true)]
    public void LockSwipeAtTheScriptedStep(int level, string swipe, bool passes)
    {
        var board = Play(1);
        // Two clicks take the tutorial to step 3.
        Run("click Tutorial", "click Tutorial");
        if (level == 17)
        {
            GameManager.Instance.PlayingLevel = 17;
            // The level number is switched after the board is built. Column 5 gets o's at rows 2
            // and 3, so the o moved from (4,4) to (4,5) completes it.
            Lay(board, "44o 35o 25o");
        }
        Run("swipe " + swipe);
        // A passing swipe is expected to lock the board and hide the tutorial; a refused one does
        // neither.
        Assert.Equal((passes, !passes), (board.isLock(), TutorialController.Instance.showingTutorial));
        Run("wait 4");
        // After 4 s, only a passing swipe has cost a move (20 to 19).
        Assert.Equal(passes ? 19 : 20, board.moves);
    }
}
