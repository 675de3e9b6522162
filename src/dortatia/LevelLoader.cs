/*
 * Loads the current level's JSON from Resources, named by GameManager's PlayingLevel, through
 * JsonUtility into LevelFile. The plain settings are copied into public fields, and the file is
 * kept for the per-cell queries. load must run before the getters, since they all read the kept
 * file. cell maps a board cell to its grid character. Weights become running totals for a weighted
 * random pick.
 */
using System;
using System.Collections.Generic;
using Rainbow;
using UnityEngine;

namespace dortatia
{
    // Reads Resources/Levels/<level>.json (format: see the README). Grid strings list the
    // top row first; row 0 of the board is the bottom row.
    public class LevelLoader : MonoBehaviour
    {
        public static LevelLoader Instance = null;

        [Serializable]
        public class WeightData
        {
            public int weight;
            public Item.Type type;
            public Item.Special special;
        }

        [Serializable]
        public class ItemData
        {
            public Item.Type type;
            public Item.Special special;

            public ItemData(Item.Type type, Item.Special special)
            {
                this.type = type; this.special = special;
            }
        }

        [Serializable]
        public class HiddenData
        {
            public int hiddenType, r, c;
        }

        public class TileData
        {
            public bool none, throwing, honey;
            public int port;
        }

        // type: an Item.Type name or "HONEY"
        [Serializable]
        public class TargetData
        {
            public string type;
            public int count;
            /// <summary>
            /// NonSerialized keeps done out of the JSON, so it starts at 0 on each load.
            /// </summary>
            [NonSerialized] public int done;
        }

        [Serializable]
        public class WeightEntry
        {
            public string type, special;
            public int weight;
        }

        [Serializable]
        public class LevelFile
        {
            public string type;
            public int rows, cols, moves, score1Star, score2Star, score3Star, tutorialSteps;
            public List<WeightEntry> weights = new List<WeightEntry>();
            public string[] tiles, items;
            public List<HiddenData> hidden = new List<HiddenData>();
            public List<TargetData> targets = new List<TargetData>();
            public int[] swipeSteps = new int[0];
        }

        public bool loaded;
        public string type;
        public int rows, cols, moves, score1Star, score2Star, score3Star, tutorialSteps;
        public int[] swipeSteps = new int[0];
        public List<TargetData> targets = new List<TargetData>();
        LevelFile file;

        void Awake()
        {
            Instance = this;
        }

        public void load()
        {
            // The asset name is the level number with no extension, for example Levels/12 for
            // level 12.
            TextAsset text = Resources.Load<TextAsset>("Levels/" + GameManager.Instance.PlayingLevel);
            file = JsonUtility.FromJson<LevelFile>(text.text);
            type = file.type;
            rows = file.rows; cols = file.cols; moves = file.moves;
            score1Star = file.score1Star; score2Star = file.score2Star; score3Star = file.score3Star;
            tutorialSteps = file.tutorialSteps;
            // The ?? defaults stop later lookups from meeting null when a list is absent from the
            // file.
            swipeSteps = file.swipeSteps ?? new int[0];
            targets = file.targets ?? new List<TargetData>();
            // loaded is set only after every field is copied.
            loaded = true;
        }

        public List<WeightData> getWeightData()
        {
            // Running totals: Board draws Random.Range(0, last.weight) and takes the first entry
            // whose total is above it.
            List<WeightData> list = new List<WeightData>();
            int total = 0;
            foreach (var w in file.weights)
            {
                // Weights 5, 3 and 2 become totals 5, 8 and 10. A draw of 6 is not below 5 but is
                // below 8, so the second entry is picked.
                total += w.weight;
                list.Add(new WeightData {
                    weight = total,
                    type = (Item.Type)Enum.Parse(typeof(Item.Type), w.type),
                    special = string.IsNullOrEmpty(w.special) ? Item.Special.NONE : (Item.Special)Enum.Parse(typeof(Item.Special), w.special) });
            }
            return list;
        }

        char cell(string[] grid, int r, int c)
        {
            // A missing grid, a row beyond the strings, or a short line reads as '.'. With 9 rows,
            // r 0 reads grid[8], the last string.
            if (grid == null || rows - 1 - r >= grid.Length) return '.';
            string line = grid[rows - 1 - r];
            return c < line.Length ? line[c] : '.';
        }

        // '.' normal, '#' no cell, '_' gap (throwing), '~' honey, 'a'..'l' conveyor port 1..12
        public TileData getTileData(int r, int c)
        {
            char ch = cell(file.tiles, r, c);
            return new TileData {
                none = ch == '#',
                throwing = ch == '_',
                honey = ch == '~',
                port = ch >= 'a' && ch <= 'l' ? ch - 'a' + 1 : 0 };
        }

        // '.' random, R G B Y P O fruits, E bee
        public ItemData getItemData(int r, int c)
        {
            // The index in this string plus one is the Type value: 'R' at 0 gives RED, 'E' at 6
            // gives BEE. Any other character, '.' included, gives NONE.
            int idx = "RGBYPOE".IndexOf(cell(file.items, r, c));
            return new ItemData(idx < 0 ? Item.Type.NONE : (Item.Type)(idx + 1), Item.Special.NONE);
        }

        public List<HiddenData> getHiddenList()
        {
            return file.hidden ?? new List<HiddenData>();
        }

        // Cells covered: type 1 is 1x1, type 2 is 2 wide, type 3 is 2x2 (from its cell up and right).
        public static Vector2 getHiddenSize(int hiddenType)
        {
            // x is the width and y the height. Type 1 gives (1,1), 2 gives (2,1), 3 gives (2,2).
            // Values above 3 give (2,1), and values below 2 give (1,1).
            return new Vector2(hiddenType >= 2 ? 2 : 1, hiddenType == 3 ? 2 : 1);
        }

        public Vector2 getHiddenOffset(int hiddenType)
        {
            // Half the extra size centres the piece over its covered cells: type 3 gives (0.5,
            // 0.5), type 1 gives (0, 0).
            return (getHiddenSize(hiddenType) - Vector2.one) * 0.5f;
        }

        public bool isSwipeStep(int step)
        {
            // An empty swipeSteps makes every step false.
            return Array.IndexOf(swipeSteps, step) >= 0;
        }
    }
}
