/*
 * Searches the Board for a swap that would score, trying each cell with its right and its upper
 * neighbour. It stops at the first hit and keeps its two cells in move1 and move2. showHint pulses
 * those two items with endless scale tweens until hideHint resets them. shuffle redeals the plain
 * movable fruits among their own cells. It repeats until no line is already made and findMoves
 * succeeds, or MAX_SHUFFLE_TRIES deals are spent, then slides each item to its new place.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace dortatia
{
    // Finds a possible move on the board, pulses it as a hint, and reshuffles a board with none.
    public class Hint : MonoBehaviour
    {
        private const int MAX_SHUFFLE_TRIES = 100;
        //
        private Board.Vector2Board move1 = Board.Vector2Board.outSide, move2 = Board.Vector2Board.outSide;
        private Item hint1, hint2;
        private Tween pulse1, pulse2;

        public bool findMoves()
        {
            Board board = Board.Instance;
            // Cleared first, so a failed search leaves outSide in both rather than an old move.
            move1 = move2 = Board.Vector2Board.outSide;
            for (int r = 0; r < board.rows; ++r)
            {
                for (int c = 0; c < board.cols; ++c)
                {
                    // Testing only right and up tries each adjacent pair once.
                    if (isMove(board, r, c, r, c + 1) || isMove(board, r, c, r + 1, c))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // A swap of two movable neighbours is a move when isValidMove takes it as a special
        // combination or when it lines up 3 of a colour (or a 2x2 square) through either cell.
        private bool isMove(Board board, int r, int c, int r2, int c2)
        {
            if (!board.canMoveItem(r, c) || !board.canMoveItem(r2, c2))
            {
                return false;
            }
            Item a = board.items[r, c], b = board.items[r2, c2];
            // Two specials, or a bomb or coloured bomb beside a fruit, count without any line
            // check.
            bool found = (a.isSpecial() && b.isSpecial()) || isBombWithFruit(a, b) || isBombWithFruit(b, a);
            if (!found)
            {
                // The two items trade places only in board.items for the test and are put back at
                // once. Their r, c and transforms never change here.
                board.items[r, c] = b;
                board.items[r2, c2] = a;
                found = makesLine(board, r, c) || makesLine(board, r2, c2);
                board.items[r, c] = a;
                board.items[r2, c2] = b;
            }
            if (found)
            {
                move1 = new Board.Vector2Board(r, c);
                move2 = new Board.Vector2Board(r2, c2);
            }
            return found;
        }

        private static bool isBombWithFruit(Item bomb, Item other)
        {
            return (bomb.getSpecial() == Item.Special.COLORED_BOMB || bomb.getSpecial() == Item.Special.BOMB) && other.isFruit();
        }

        // True when (r, c) lies in a run of 3 or more of its colour, in its row or its column, or
        // in a 2x2 square of it (Board matches those too).
        private static bool makesLine(Board board, int r, int c)
        {
            if (!board.itemCanMatch(r, c))
            {
                return false;
            }
            // dr and dc each take -1 and +1, giving the four 2x2 squares that contain (r, c).
            for (int dr = -1; dr <= 1; dr += 2)
            {
                for (int dc = -1; dc <= 1; dc += 2)
                {
                    if (board.itemCanMatch(r, c, r + dr, c) && board.itemCanMatch(r, c, r, c + dc) && board.itemCanMatch(r, c, r + dr, c + dc))
                    {
                        return true;
                    }
                }
            }
            // Runs are counted up to 2 cells each way; 2 or more beyond (r, c) on one axis make a
            // line of 3. For example, one match left and one right gives 1 + 1 = 2.
            return runLength(board, r, c, 0, 1) + runLength(board, r, c, 0, -1) >= 2 ||
                   runLength(board, r, c, 1, 0) + runLength(board, r, c, -1, 0) >= 2;
        }

        private static int runLength(Board board, int r, int c, int dr, int dc)
        {
            int n = 0;
            // Counts consecutive matching cells from (r, c) in direction (dr, dc), stopping at 2,
            // which is all the test needs.
            while (n < 2 && board.itemCanMatch(r, c, r + dr * (n + 1), c + dc * (n + 1)))
            {
                n++;
            }
            return n;
        }

        public void showHint()
        {
            // Any earlier hint is reset first, so at most two items pulse.
            hideHint();
            if (!findMoves())
            {
                return;
            }
            Board board = Board.Instance;
            hint1 = board.items[move1.r, move1.c];
            hint2 = board.items[move2.r, move2.c];
            // A loop count of -1 repeats without end, swinging between scale 1 and 1.15 every 0.4
            // s until hideHint kills it.
            pulse1 = hint1.transform.DOScale(1.15f, 0.4f).SetLoops(-1, LoopType.Yoyo);
            pulse2 = hint2.transform.DOScale(1.15f, 0.4f).SetLoops(-1, LoopType.Yoyo);
        }

        public void hideHint()
        {
            // Only the pulse tweens are killed: a swap may be tweening the same items.
            if (hint1 == null && hint2 == null)
            {
                return;
            }
            if (pulse1 != null) pulse1.Kill();
            if (pulse2 != null) pulse2.Kill();
            // Scale is set back to 1 because a killed tween leaves the item at whatever size it
            // had reached.
            if (hint1 != null) hint1.transform.localScale = Vector3.one;
            if (hint2 != null) hint2.transform.localScale = Vector3.one;
            hint1 = hint2 = null;
            pulse1 = pulse2 = null;
        }

        // Deals the plain movable fruits again, cell by cell, avoiding a line of 3 through each
        // new cell, until no match is left and a move exists (or the tries run out).
        public void shuffle()
        {
            hideHint();
            Board board = Board.Instance;
            List<Board.Vector2Board> cells = new List<Board.Vector2Board>();
            List<Item> pool = new List<Item>();
            for (int r = 0; r < board.rows; ++r)
            {
                for (int c = 0; c < board.cols; ++c)
                {
                    // Only fruits without a special are redealt. Specials, bees and cells that
                    // cannot move keep their places.
                    if (board.canMoveItem(r, c) && board.items[r, c].isFruit() && !board.items[r, c].isSpecial())
                    {
                        cells.Add(new Board.Vector2Board(r, c));
                        pool.Add(board.items[r, c]);
                    }
                }
            }
            // With fewer than two such fruits there is nothing to rearrange.
            if (cells.Count < 2)
            {
                return;
            }
            // If all 100 deals fail both tests, the last deal is kept as it is.
            for (int tries = 0; tries < MAX_SHUFFLE_TRIES; ++tries)
            {
                deal(board, cells, pool);
                if (!hasLine(board) && findMoves())
                {
                    break;
                }
            }
            // deal only rewrote the array. Here each item learns its new cell and slides there in
            // 0.5 s.
            foreach (var p in cells)
            {
                Item item = board.items[p.r, p.c];
                item.setPosition(p.r, p.c);
                item.transform.DOLocalMove(Board.transformBoardPoint(p.r, p.c), 0.5f).SetEase(Ease.OutQuad);
            }
        }

        private void deal(Board board, List<Board.Vector2Board> cells, List<Item> pool)
        {
            // All dealt cells are emptied first, so items of the previous arrangement do not count
            // while lines are checked.
            foreach (var p in cells)
            {
                board.items[p.r, p.c] = null;
            }
            List<Item> left = new List<Item>(pool);
            foreach (var p in cells)
            {
                // Tries each remaining item from a random start, wrapping round; with 5 left and
                // start 3, the order is 3, 4, 0, 1, 2. The first item that makes no line is taken.
                // If every one makes a line, pick stays at start and that item is placed anyway.
                int start = Random.Range(0, left.Count), pick = start;
                for (int i = 0; i < left.Count; ++i)
                {
                    int k = (start + i) % left.Count;
                    board.items[p.r, p.c] = left[k];
                    if (!makesLine(board, p.r, p.c))
                    {
                        pick = k;
                        break;
                    }
                }
                board.items[p.r, p.c] = left[pick];
                // Removing the placed item puts each pooled item on exactly one cell.
                left.RemoveAt(pick);
            }
        }

        private static bool hasLine(Board board)
        {
            for (int r = 0; r < board.rows; ++r)
            {
                for (int c = 0; c < board.cols; ++c)
                {
                    if (makesLine(board, r, c))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
