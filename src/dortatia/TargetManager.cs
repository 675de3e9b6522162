using System.Collections;
using System.Collections.Generic;
using Rainbow;
using TMPro;
using UnityEngine;

namespace dortatia
{
    // The level's targets (from LevelLoader): counts what Item and Tile report as crushed, shows
    // what is left, frees hidden items once no honey covers them, and charges a life on a loss.
    public class TargetManager : MonoBehaviour
    {
        public static TargetManager Instance = null;

        // One text per target, in the file's order (a STAR_1 level: the first shows score / goal).
        public List<TextMeshProUGUI> targetTexts = new List<TextMeshProUGUI>();
        // Where freed hidden items fly to (this object when not set).
        public Transform hiddenTarget;

        const string HONEY = "HONEY";

        void Awake()
        {
            Instance = this;
        }

        List<LevelLoader.TargetData> targets
        {
            get
            {
                if (!LevelLoader.Instance.loaded) LevelLoader.Instance.load();
                return LevelLoader.Instance.targets;
            }
        }

        bool isStarLevel()
        {
            return LevelLoader.Instance.type == LevelType.STAR_1.ToString();
        }

        void collect(string type)
        {
            foreach (var t in targets)
                if (t.type == type) t.done++;
        }

        public void collectItem(Item.Type type) { collect(type.ToString()); }
        public void collectHoney() { collect(HONEY); }

        bool wanted(string type)
        {
            foreach (var t in targets)
                if (t.type == type && t.done < t.count) return true;
            return false;
        }

        public bool isOrdering(Tile tile) { return tile.hasHoney() && wanted(HONEY); }
        public bool isOrdering(Item item) { return wanted(item.type.ToString()); }

        public bool isCompleted()
        {
            if (isStarLevel())
                return Board.Instance.score >= LevelLoader.Instance.score1Star;
            foreach (var t in targets)
                if (t.done < t.count) return false;
            return true;
        }

        public void processTargets(int moves)
        {
            var list = targets;
            for (int i = 0; i < targetTexts.Count; i++)
            {
                if (targetTexts[i] == null) continue;
                if (isStarLevel())
                    targetTexts[i].SetText(Board.Instance.score + "/" + LevelLoader.Instance.score1Star);
                else if (i < list.Count)
                    targetTexts[i].SetText(Mathf.Max(0, list[i].count - list[i].done).ToString());
            }
            freeHiddenItems();
        }

        void freeHiddenItems()
        {
            Board board = Board.Instance;
            var hidden = LevelLoader.Instance.getHiddenList();
            for (int i = 0; i < hidden.Count; i++)
            {
                if (!board.hiddenItems.ContainsKey(i + 1) || isCovered(board, hidden[i]))
                    continue;
                board.crushHiddenItem(i + 1, hiddenTarget ? hiddenTarget.position : transform.position);
            }
        }

        bool isCovered(Board board, LevelLoader.HiddenData h)
        {
            Vector2 size = LevelLoader.getHiddenSize(h.hiddenType);
            for (int r = h.r; r < h.r + size.y; r++)
                for (int c = h.c; c < h.c + size.x; c++)
                    if (board.isInBoard(r, c) && board.tiles[r, c] != null && board.tiles[r, c].hasHoney())
                        return true;
            return false;
        }

        public IEnumerator waitToFinishEffect()
        {
            yield return new WaitForSeconds(0.3f);
        }

        // A lost level costs a life (none while lives are unlimited) and starts its recovery; a
        // recovery already running keeps its exit time, so the time spent in the level counts.
        public void processLose()
        {
            GameManager gm = GameManager.Instance;
            if (Utility.IsLifeUnlimited() || gm.LifeCount <= 0)
                return;
            gm.LifeCount--;
            PlayerPrefs.SetInt(ResourcePrefab.PrefsLifeCount, gm.LifeCount);
            if (gm.LifeTimer == 0)
            {
                gm.LifeTimer = Utility.LifeRecoveryTime();
                gm.LifeExitDateTime = Utility.Now().ToString();
                PlayerPrefs.SetFloat(ResourcePrefab.PrefsLifeTimer, gm.LifeTimer);
                PlayerPrefs.SetString(ResourcePrefab.PrefsExitDateTime, gm.LifeExitDateTime);
            }
            PlayerPrefs.Save();
        }
    }
}
