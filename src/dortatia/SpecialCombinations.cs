/*
 * Turns a swap involving a special item into crush marks on the Board. Two specials just mark
 * their own cells. Otherwise the item at p1 acts as the bomb if it is special, else the one at p2,
 * and the other item's type is the colour. bombOnColor spends the bomb, then for each item of that
 * colour sets a delayed crush mark and starts a flight effect and sound, 50 ms apart.
 */
using System.Collections.Generic;
using UnityEngine;

namespace dortatia
{
    // Resolves a swap of two specials, or of a colour bomb / bomb with a fruit.
    public class SpecialCombinations : MonoBehaviour
    {
        // Board.removeMatched crushes cells whose mark is at least 64 (Board's MAX_MATCHES) with
        // the delay mark - 64, as an indirect hit.
        private const int DELAYED_CRUSH = 64;

        public void doSpecialCombos(Board.Vector2Board p1, Board.Vector2Board p2)
        {
            Board board = Board.Instance;
            board.resetMatches();
            Item item1 = board.items[p1.r, p1.c];
            Item item2 = board.items[p2.r, p2.c];
            //
            if (item1.isSpecial() && item2.isSpecial())
            {
                board.markMatched(p1.r, p1.c);
                board.markMatched(p2.r, p2.c);
            }
            else if (item1.isSpecial())
            {
                bombOnColor(board, p1, item2.getType());
            }
            else
            {
                bombOnColor(board, p2, item1.getType());
            }
        }

        private void bombOnColor(Board board, Board.Vector2Board p, Item.Type color)
        {
            Item bomb = board.items[p.r, p.c];
            Vector2 from = Board.transformBoardWorld(p.r, p.c);
            // Read before change resets the special to NONE; read after it, a colour bomb would
            // take the lightning branch.
            bool colored = bomb.getSpecial() == Item.Special.COLORED_BOMB;
            Item.Type bombType = bomb.getType();
            // The bomb is spent here, so its crush does not set it off a second time.
            bomb.change(bombType, Item.Special.NONE, 0);
            board.markMatched(p.r, p.c);
            //
            List<Board.Vector2Board> targets = board.getItemsByType(color);
            int delay = 0;
            foreach (var t in targets)
            {
                Item item = board.items[t.r, t.c];
                Vector2 to = Board.transformBoardWorld(t.r, t.c);
                if (colored)
                {
                    // Arrival in ms is the start delay plus SpecialColor's travel estimate in
                    // seconds times 1000. The third target (delay 100) with a 0.4 s estimate gives
                    // 500.
                    int arrive = delay + (int)(SpecialColor.getEstimateTime(from, to) * 1000f);
                    item.change(bombType, item.getSpecial(), arrive);
                    board.markMatched(t.r, t.c, DELAYED_CRUSH + arrive + 150);
                    board.StartCoroutine(EffectManager.Instance.showSpecialColor(delay, from, to, bombType));
                    SoundManager.Instance.playColoringCandyIdle(delay * 0.001f);
                }
                else
                {
                    // A fixed 350 ms comes before the bolt's travel, so the first target with a
                    // 0.2 s estimate gives 0 + 350 + 200 = 550 and the mark 614.
                    int arrive = delay + 350 + (int)(LightningBolt.getEstimateTime(from, to) * 1000f);
                    board.markMatched(t.r, t.c, DELAYED_CRUSH + arrive);
                    board.StartCoroutine(EffectManager.Instance.showLightningBolt(delay, from, to));
                    SoundManager.Instance.playColorBombIdle(delay * 0.001f);
                }
                delay += 50;
            }
        }
    }
}
