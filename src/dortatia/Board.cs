using System.Collections;
using System.Collections.Generic;
using System.IO;
using Rainbow;
using UnityEngine;
using TMPro;
using DG.Tweening;
using DarkTonic.PoolBoss;
using UnityEngine.UI;

namespace dortatia
{
    /// <summary>
    /// Only the first Board to wake becomes Instance; any later one destroys its own game object in
    /// Awake, so static helpers such as transformBoardWorld read that first board.
    /// </summary>
    public class Board : MonoBehaviour
    {
        /// <summary>
        /// transformBoardWorld dereferences this, so Awake has to set it before any item is
        /// spawned.
        /// </summary>
        public static Board Instance = null;

        /// <summary>
        /// Cell address in which r counts rows upward from row 0 at the board's local bottom
        /// (transformBoardPoint puts higher rows at higher y) and c counts columns from the left;
        /// equality compares both fields.
        /// </summary>
        public struct Vector2Board
        {
            public int r, c;
            public Vector2Board(int r, int c)
            {
                this.r = r; this.c = c;
            }

            public bool Equals(Vector2Board rhs)
            {
                return this.r == rhs.r && this.c == rhs.c;
            }

            public static bool operator !=(Vector2Board lhs, Vector2Board rhs)
            {
                return !lhs.Equals(rhs);
            }

            public static bool operator ==(Vector2Board lhs, Vector2Board rhs)
            {
                return lhs.Equals(rhs);
            }

            /// <summary>
            /// Sentinel for "no cell": getNeedCrush returns it when no candidate is left,
            /// CONVEYOR_NEXT holds it for a port counter of 0, and findMatchesSquare passes it to
            /// the mark helpers for runs that create no special. isInBoard rejects it because both
            /// fields are negative.
            /// </summary>
            public static Vector2Board outSide = new Vector2Board(-1, -1);
        }

        /// <summary>
        /// Bit flags: every value is a distinct power of two, so several can be set together with |
        /// and cleared with &amp;~, e.g. TOUCH_LOCK | CONVEYORED is 24.
        /// </summary>
        public enum State
        {
            NONE          = 0,
            RUNNING       = 1,
            BUILDING_BOARD= 2,
            PAUSED        = 4,
            TOUCH_LOCK    = 8,
            CONVEYORED    = 16,
            WINNING       = 32,
            LOSSING       = 64,
            /// <summary>
            /// A mask rather than a state: isLock tests state against it, so building, paused or
            /// touch-locked each block input and the hint timer, while RUNNING, CONVEYORED, WINNING
            /// and LOSSING leave input open.
            /// </summary>
            LOCKED        = BUILDING_BOARD | PAUSED | TOUCH_LOCK,
        }

        /// <summary>
        /// Read as running totals: getRandomItemData draws an integer below the last entry's weight
        /// and takes the first entry whose weight is above the draw, so the entries must be in
        /// ascending order and the last one holds the total.
        /// </summary>
        public List<LevelLoader.WeightData> weightList;
        //
        public Item[,] items;
        /// <summary>
        /// Both grids are sized to the configured maximum in Start, but only the first rows x cols
        /// cells are used for the loaded level; a null entry in items means the cell is empty.
        /// </summary>
        public Tile [,] tiles;
        //
        private int[] topIdx;
        //
        public Transform itemPrefab, tilePrefab, cellPrefab;
        public SpecialCombinations combinationsController;
        //
        public Hint hintController;
        public TextMeshProUGUI moveText, scoreText;
        //
        public SpriteMask spriteMask;
        //
        public Image star1, star2, star3;
        public Slider starBar;
        public Sprite[] headerBackground;
        public Sprite activeStar;
        /// <summary>
        /// Stars reached so far, 0 to 3; updateScore only ever raises it and loadLevel resets it,
        /// so each star sprite is switched to activeStar once per level.
        /// </summary>
        public int currentStar;
        //
        public Transform itemLayerMask;
        //
        [HideInInspector] public AnimationCurve conveyorEase;
        //
        private Transform   myTransform;
        private Camera      mainCamera;
        //
        public State        state;
        /// <summary>
        /// Size of the loaded level, copied from LevelLoader in loadLevel; every scan in the class
        /// except resetBoard stops at these bounds rather than the configured maximum.
        /// </summary>
        public int rows, cols;
        int maxWeight;
        /// <summary>
        /// moves is spent by isValidMove and crushBonus; comboCounter goes back to 1 for each
        /// swipe, booster, bonus round or reshuffle and is incremented by fillItems before each
        /// wave, so crush pays comboCounter x 20 points for directly matched items.
        /// </summary>
        public int moves, score, comboCounter;
        /// <summary>
        /// Seconds since the last touch or unlock; Update only advances it while the board is not
        /// locked and shows a hint when it reaches MAX_HINT_TIME.
        /// </summary>
        private float hintTime;
        //
        public string usedBooster;
        /// <summary>
        /// Number of addMoreMove calls this level; while it is zero the win path copies the
        /// remaining moves into moveLeft before the bonus round spends them, and gameOver logs both
        /// values.
        /// </summary>
        private int boughtMove;
        private int moveLeft;
        /// <summary>
        /// Per-level play count read from and written back to PlayerPrefs in loadLevel, then logged
        /// by gameOver.
        /// </summary>
        private int playCounter;
        //
        private const float MAX_HINT_TIME   = 5f;
        private const float MAX_BOARD_HEIGHT = 9.4f;
        //
        private const float ITEM_WIDTH      = 1.16f;
        /// <summary>
        /// One cell is 1.16 board-local units square; transformBoardPoint, transformBoardSpace,
        /// createMeshMask and scaleBoardToFit all share these sizes, so cell (r, c) is centered at
        /// ((c + 0.5) x 1.16, (r + 0.5) x 1.16) before the board transform's scale.
        /// </summary>
        private const float ITEM_HEIGHT     = 1.16f;
        private const float BORDER_WIDTH    = 0.18f;
        //
        private readonly Vector2Board[] CONVEYOR_NEXT = new Vector2Board[]
            { Vector2Board.outSide,
              new Vector2Board(0, 1),
              new Vector2Board(1, 0),
              new Vector2Board(0, -1),
              new Vector2Board(1, 0),
              new Vector2Board(-1, 0),
              new Vector2Board(0, -1),
              new Vector2Board(0, 1),
              new Vector2Board(-1, 0),
              new Vector2Board(0, 1),
              new Vector2Board(-1, 0),
              new Vector2Board(0, -1),
              new Vector2Board(1, 0),
            };
        //
        private const int MAX_MATCHES       = 64;
        //
        private const int DIRECT_CRUSH      = 1;
        /// <summary>
        /// Codes crush writes into matches once it has handled a cell: DIRECT_CRUSH for cells that
        /// held a negative match mark, INDIRECT_CRUSH for cells reached by sweeps, neighbours or
        /// deferred marks. crush returns early on either, which is what stops the mutual recursion
        /// between specials and neighbours.
        /// </summary>
        private const int INDIRECT_CRUSH    = 2;
        //
        private int crushedCount;
        //
        private Vector2Board touchStart, touchEnd;
        //
        private const int UNKNOW_TOUCH_ID   = -1;
        /// <summary>
        /// Finger id used for mouse input; Update routes mouse events only when touch is not
        /// supported, so it never competes with a real finger id, and handleTouch only compares ids
        /// against fingerId and UNKNOW_TOUCH_ID.
        /// </summary>
        private const int MOUSE_FINGER_ID   = 10;
        /// <summary>
        /// UNKNOW_TOUCH_ID while no drag is tracked; otherwise the id of the finger that began on a
        /// movable item.
        /// </summary>
        public int fingerId                 = UNKNOW_TOUCH_ID;
        /// <summary>
        /// Drag distance in world units, tested on each axis separately, that turns a drag into a
        /// swipe; because it is compared in world space it does not change with boardScale.
        /// </summary>
        private const float TOUCH_THRESHOLD = 0.58f;
        Vector2 touchStartPoint;
        /// <summary>
        /// Milliseconds fillItems waits before items fall; crush, crushSpecial, removeMatched and
        /// setCrushingTime only raise it to the latest pending delay, moveConveyor adds to it, and
        /// fillItems resets it after waiting.
        /// </summary>
        int maxCrushingTime;
        //
        Rect maxRect;
        /// <summary>
        /// Uniform scale set on the board transform by scaleBoardToFit.
        /// </summary>
        float boardScale;
        //
        private int[,] matches;
        //
        public Dictionary<int, GameObject> hiddenItems = new Dictionary<int, GameObject>();
        //
        private List<Vector2Board> needCrushList = new List<Vector2Board>();      // Crush vat pham can thiet
        private List<Vector2Board> normalCrushList = new List<Vector2Board>();    // Crush vat pham binh thuong
        //
        private List<List<Vector2Board>> conveyorList = new List<List<Vector2Board>>();
        
        /// <summary>
        /// -1 is passed to setSpecial, and as markMatched's default delay it writes a negative
        /// mark, which removeMatched treats as a direct crush with a delay of 1.
        /// </summary>
        private const int INFINITE_TIME     = -1;
        private const int BONUS_PACKAGE     = 10;
        /// <summary>
        /// Points per crushed item or scheduled tile crush; crush multiplies it by comboCounter for
        /// directly matched items.
        /// </summary>
        private const int POINT_PER_COMBO   = 20;

        /// <summary>
        /// The first instance claims Instance; a second Board destroys its own game object and
        /// leaves the first one in place.
        /// </summary>
        void Awake()
        {
            //Check if instance already exists
            if (Instance == null)
            {
                //if not, set instance to this
                Instance = this;
            }
            else if (Instance != null)
            {    //Destroy this gameObject

                Destroy(gameObject);
            }

        }

        // Use this for initialization
        void Start ()
        {
            QualitySettings.vSyncCount = 0;    // VSync must be disabled
            Application.targetFrameRate = 60;   // You may already have targetFrameRate

            // Input is locked before anything is built; loadLevel schedules the unlock 3.5 seconds
            // after loading.
            lockTouch();
            myTransform     = transform;
		    mainCamera      = Camera.main;
            //
            items   = new Item[Configuration.Instance.maxRows, Configuration.Instance.maxCols];
            tiles   = new Tile[Configuration.Instance.maxRows, Configuration.Instance.maxCols];
            // topIdx holds, per column, the highest row whose tile is not throwing (row 0 if every
            // tile is); loadLevel computes it and fillItems spawns new items only at that row.
            topIdx  = new int[Configuration.Instance.maxCols];
            // matches codes per cell: 0 means untouched, 3 or more is a run length during
            // findMatches, values above MAX_MATCHES are deferred horizontal triples or delayed
            // crushes, negative values are crush marks, and DIRECT_CRUSH or INDIRECT_CRUSH means
            // crush has already handled the cell. loadConveyorList also uses it as a visited set.
            matches = new int[Configuration.Instance.maxRows, Configuration.Instance.maxCols];
            //
            DOTween.defaultEaseType = Ease.Linear;
            hintTime = 0f;

            SpriteRenderer boardLocation = GameObject.Find("Backdrop/Board").GetComponent<SpriteRenderer>();
            // Width of the camera's view in world units minus 0.8, e.g. an orthographic size of
            // 9.6 on a 1080x1920 screen gives 9.6 x 0.5625 x 2 - 0.8 = 10.0.
            float width  = Camera.main.orthographicSize * Screen.width / Screen.height * 2f - 0.8f; //Define Width
            float height = boardLocation.bounds.size.y - 4.42f; //Define
            // The rectangle the board must fit in, centered on the backdrop sprite;
            // scaleBoardToFit replaces it for levels up to 17.
            maxRect      = new Rect(boardLocation.bounds.center - new Vector3(width * 0.5f, height * 0.5f), new Vector2(width, height));

            // The header sprite is picked by the level type's enum value used as an index, so
            // headerBackground needs an entry for every level type value in use.
            GameObject.Find("Backdrop/Header").GetComponent<SpriteRenderer>().sprite = headerBackground[(int)GameManager.Instance.PlayingLevelType];

            onWindowsResize();
            //
            loadLevel();

            // The target popup is requested right after loading, while the delayed unlock is still
            // pending.
            ShowTargetMessagePopup();
        }

        private void onWindowsResize()
        {
            // Reference canvas width is 1920 scaled by the screen's aspect and capped at 1440,
            // e.g. 1080x1920 gives 1080 and 1920x1080 gives 3413, capped to 1440; the height stays
            // 1920.
            float windowsWidth = Mathf.Min(1440f, 1920f * Screen.width / Screen.height);  // Width of block can scale
            //
            var gameUIPanel = GameObject.Find("Game UI/Screen Overlay");
            if (gameUIPanel)
            {
                gameUIPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(windowsWidth, 1920);
            }
        }

        void handleTouch(int touchId, Vector2 touchPoint, TouchPhase touchPhase)
        {
            // Any touch restarts the hint timer and hides the hint, even while the board is locked
            // and the touch is then ignored.
            hintTime = 0f;
            hintController.hideHint();
            //
            if (isLock())
            {
                return;
            }

            // A new drag starts on Began or Moved, so a finger that starts outside the board or on
            // an immovable item and then slides onto a movable one still begins a swipe there.
            if (fingerId == UNKNOW_TOUCH_ID && (touchPhase == TouchPhase.Began || touchPhase == TouchPhase.Moved))
            {
                Vector2 touchPosition = mainCamera.ScreenToWorldPoint(touchPoint);
                // Screen point to world, then to board-local coordinates, then to a cell; points
                // outside the board give indices that isInBoard rejects.
                Vector2Board position = transformBoardSpace(myTransform.InverseTransformPoint(touchPosition));
                // With a booster armed, a tap on any board cell spends the booster instead of
                // starting a drag: matches is cleared, doBooster fills it with marks, and
                // removeMatched starts the same crush and fill cascade a swipe would.
                if (isInBoard(position.r, position.c) && BoosterManager.Instance.isActiveBooster())
                {
                    lockTouch();
                    resetMatches();
                    BoosterManager.Instance.doBooster(position.r, position.c);
                    comboCounter = 1;
                    removeMatched();
                }
                else if (canMoveItem(position.r, position.c))
                {
                    fingerId    = touchId;
                    touchStart  = position;
                    touchStartPoint = touchPosition;
                }
            }
            else if (fingerId == touchId)
            {
                // Start minus current, so a finger moving right gives a negative x and targets
                // column c + 1; the larger axis decides the direction, e.g. delta (-0.7, 0.3)
                // swipes right.
                Vector2 deltaPosition = touchStartPoint - (Vector2)mainCamera.ScreenToWorldPoint(touchPoint);
                if (Mathf.Abs(deltaPosition.x) > TOUCH_THRESHOLD || Mathf.Abs(deltaPosition.y) > TOUCH_THRESHOLD)
                {
                    touchEnd = touchStart;
                    if (Mathf.Abs(deltaPosition.x) > Mathf.Abs(deltaPosition.y))
                        touchEnd.c = deltaPosition.x > 0 ? touchStart.c - 1 : touchStart.c + 1;
                    else
                        touchEnd.r = deltaPosition.y > 0 ? touchStart.r - 1 : touchStart.r + 1;
                    //
                    if (canMoveItem(touchEnd.r, touchEnd.c))
                    {
                        // Tracking ends before the swipe; if the target cell is not movable the
                        // finger stays tracked and later moves are tried again from the same start
                        // cell.
                        fingerId = UNKNOW_TOUCH_ID;
                        swipeItem(touchStart, touchEnd);
                    }
                }
                // Lifting or cancelling the tracked finger ends tracking whether or not a swipe
                // happened.
                if (touchPhase == TouchPhase.Ended || touchPhase == TouchPhase.Canceled)
                {
                    fingerId = UNKNOW_TOUCH_ID;
                }
            }
        }

        void Update()
        {
            // Touch devices report every active finger each frame; once a drag is tracked, fingers
            // with other ids only reset the hint timer.
            if (Input.touchSupported)
            {
                if (Input.touchCount > 0)
                {
                    for (int i = 0; i < Input.touchCount; ++i)
                    {
                        var touch = Input.GetTouch(i);
                        handleTouch(touch.fingerId, touch.position, touch.phase);
                    }
                }
            }
            else
            {
                // Mouse input is mapped onto touch phases under one fixed id, so one handler
                // covers both kinds of input.
                if (Input.GetMouseButtonDown(0))
                {
                    handleTouch(MOUSE_FINGER_ID, Input.mousePosition, TouchPhase.Began);
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    handleTouch(MOUSE_FINGER_ID, Input.mousePosition, TouchPhase.Ended);
                }
                else if (Input.GetMouseButton(0))
                {
                    handleTouch(MOUSE_FINGER_ID, Input.mousePosition, TouchPhase.Moved);
                }
            }

            // Show hint
            if (!isLock())
            {
                // The hint countdown only runs while input is open and restarts after showing, so
                // the hint comes back after every further 5 seconds without a touch.
                hintTime += Time.deltaTime;
                if (hintTime >= MAX_HINT_TIME)
                {
                    hintTime = 0;
                    hintController.showHint();
                }
            }
        }
        //

        //
        public static Vector2 transformBoardPoint(int r, int c)
        {
            // Board-local center of cell (r, c), e.g. (2, 3) gives (4.06, 2.90); with row 0 at the
            // bottom, higher rows sit higher on screen.
            return new Vector2(ITEM_WIDTH * (c + 0.5f), ITEM_HEIGHT * (r + 0.5f));
        }

        public static Vector2 transformBoardWorld(int r, int c)
        {
            // World position of a cell center through the board transform, so it includes
            // boardScale and the board's placement.
            return Instance.myTransform.TransformPoint(transformBoardPoint(r, c));
        }

        public static Vector2Board transformBoardSpace(Vector2 p)
        {
            // Subtracting 1 for negative coordinates makes the int cast send points just below or
            // left of the board to -1 instead of 0, e.g. y = -0.5 gives (int)(-1.43) = -1, which
            // isInBoard rejects; y = 2.5 gives (int)2.16 = 2.
            float toaDoR = p.y >= 0 ? p.y / ITEM_WIDTH : p.y / ITEM_WIDTH - 1;
            float toaDoC = p.x >= 0 ? p.x / ITEM_HEIGHT : p.x / ITEM_HEIGHT - 1;
            return new Vector2Board((int)toaDoR, (int)toaDoC);
        }

        public bool isInBoard(int r, int c)
        {
            return r >= 0 && r < rows && c >= 0 && c < cols;
        }

        private bool isInCol(int c)
        {
            return c >= 0 && c < cols;
        }

        private bool isInRow(int r)
        {
            return r >= 0 && r < rows;
        }

        private void updateMove(int number)
        {
            // A negative number spends moves; updateMove(0) only redraws the label.
            moves += number;
            moveText.SetText(moves.ToString());
        }

        private void updateScore(int number)
        {
            score += number;
            scoreText.SetText(score.ToString());

            // Maps score to the bar piecewise: 0 to star1 fills 0-0.3, star1 to star2 fills
            // 0.3-0.6, star2 to star3 fills 0.6-0.9, and past star3 the overflow divided by star3
            // is added to 0.9. With thresholds 1000/2000/3000, a score of 1500 gives 500/1000 x
            // 0.3 + 0.3 = 0.45, and exactly 2000 gives 0.6 from the lower branch, so the pieces
            // meet.
            float barValue = 0;
            int star1Score = LevelLoader.Instance.score1Star;
            int star2Score = LevelLoader.Instance.score2Star;
            int star3Score = LevelLoader.Instance.score3Star;
            if(score > star3Score)
            {
                barValue = (float)(score - star3Score) / star3Score + 0.9f;
            }
            else if(score > star2Score)
            {
                barValue = (float)(score - star2Score) / (star3Score - star2Score) * 0.3f + 0.6f;                
            }
            else if(score >= star1Score)
            {
                barValue = (float)(score - star1Score) / (star2Score - star1Score) * 0.3f + 0.3f;
            }

            // Below the first threshold this replaces whatever the chain above left, e.g. 250 of
            // 1000 gives 0.075.
            if(score < star1Score)
            {
                barValue = (float)score / star1Score * 0.3f;
            }

            // Three separate checks rather than else-if, so one large gain that crosses several
            // thresholds lights every star it passes.
            if (score >= star1Score && currentStar < 1)
            {
                currentStar = 1;
                star1.sprite = activeStar;
            }
            if (score >= star2Score && currentStar < 2)
            {
                currentStar = 2;
                star2.sprite = activeStar;
            }
            if (score >= star3Score && currentStar < 3)
            {
                currentStar = 3;
                star3.sprite = activeStar;
            }

            // A running bar tween is killed first so quick successive updates don't animate
            // against each other; the new tween takes half a second.
            if (DOTween.IsTweening(starBar))
            {
                starBar.DOKill();
            }
            starBar.DOValue(barValue, 0.5f);
        }

        private void loadLevel()
        {
            // Order matters: the old level's objects go first, tiles and items must exist before
            // conveyors, borders, topIdx and the mesh mask read them, and the fill flags from
            // rebuildTile must be set before fillBoard uses them.
            resetBoard();
            //
            state = State.NONE;
            // state becomes NONE plus TOUCH_LOCK, so flags left by the previous level such as
            // WINNING, CONVEYORED or PAUSED are dropped.
            lockTouch();
            //
            LevelLoader levelLoad;
            levelLoad = LevelLoader.Instance;
            levelLoad.load();
            //
            rows = levelLoad.rows;
            cols = levelLoad.cols;
            //
            weightList = levelLoad.getWeightData();
            //
            moves           = levelLoad.moves;
            score           = 0;
            currentStar = 0;
            starBar.value = 0;
            comboCounter    = 1;
            usedBooster = string.Empty;
            boughtMove = 0;
            moveLeft = 0;
            // Init
            updateMove(0);
            // Zero-change calls that redraw the move label and reset the score bar for the new
            // level.
            updateScore(0);
            //
            loadTilesAndItems();

            loadHiddenItem();

            loadConveyorList();
            //
            drawBorder();
            //
            for (int c = 0; c < cols; c++)
            {
                int r;
                // Walks down from the top row past throwing tiles, e.g. with 9 rows where rows 8
                // and 7 are throwing in a column, topIdx is 6; the loop stops at row 0 even if
                // that tile is throwing.
                for (r = rows - 1; r > 0 && tiles[r, c].isThrowing(); r--);
                topIdx[c] = r;
            }
            // Build mask for board
            createMeshMask();
            // Scale board to fit
            scaleBoardToFit();
            //
            rebuildTile();
            //
            fillBoard();

            // Targets are processed once with the starting move count after the initial board is
            // in place.
            TargetManager.Instance.processTargets(moves);

            // One PlayerPrefs key per level; the stored count defaults to 0, so the first load
            // records 1.
            playCounter = PlayerPrefs.GetInt("WM.PlayCounter.Level." + GameManager.Instance.PlayingLevel, 0) + 1;
            PlayerPrefs.SetInt("WM.PlayCounter.Level." + GameManager.Instance.PlayingLevel, playCounter);

            // Invoked by method name, so renaming unlockTouch breaks the unlock after loading.
            Invoke("unlockTouch", 3.5f);
        }

        // Load va khoi tao bang.
        private void loadTilesAndItems ()
        {
            // Every tile of the level is created, but items are created here only for cells the
            // level presets; those tiles get setFixedOption, which fillBoard checks so that its
            // rerolls never remove the preset items.
            Transform tileObject;
            LevelLoader.ItemData itemData;
            LevelLoader levelLoad = LevelLoader.Instance;
            // Load va khoi tao bang.
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    tileObject = Instantiate(tilePrefab, transformBoardPoint(r, c), Quaternion.identity, myTransform);
                    tiles[r, c] = tileObject.GetComponent<Tile>();
                    tiles[r, c].initWithOptions(levelLoad.getTileData(r, c));

                    itemData = levelLoad.getItemData(r, c);
                    if (itemData.type != Item.Type.NONE)
                    {
                        randomItem(r, c, itemData);
                        tiles[r, c].setFixedOption();
                    }
                }
            }
        }

        /// <summary>
        /// Each hidden object is placed at its cell center plus a per-type offset given in cells
        /// and converted to units; prefabs are indexed by hiddenType - 1, so types start at 1, and
        /// dictionary keys are 1-based list positions that crushHiddenItem later looks up.
        /// </summary>
        private void loadHiddenItem()  // Load hidden item (Hamster, Sloth, Monkey)
        {
            List<LevelLoader.HiddenData> hiddenList = LevelLoader.Instance.getHiddenList();
            if (hiddenList.Count > 0)
            {
                for (int i = 0; i < hiddenList.Count; i++)
                {
                    Vector2 offset = LevelLoader.Instance.getHiddenOffset(hiddenList[i].hiddenType);
                    offset.x *= ITEM_WIDTH;
                    offset.y *= ITEM_HEIGHT;
                    GameObject hiddenObject = Instantiate(Configuration.Instance.hiddenItems[hiddenList[i].hiddenType - 1],
                        transformBoardPoint(hiddenList[i].r, hiddenList[i].c) + offset,
                        Quaternion.identity,
                        myTransform);
                    hiddenItems.Add(i + 1, hiddenObject);
                }
            }
        }
        //
        public void spawnTopItem(int c)
        {
            // The new item is placed one row above topIdx but stored at topIdx, so fillItems' move
            // points make it drop visibly into the top playable cell; setPosition is left to the
            // caller.
            int r = topIdx[c];
            Transform itemObject = PoolBoss.Spawn(itemPrefab, transformBoardWorld(r + 1, c), Quaternion.identity, itemLayerMask);
            items[r, c] = itemObject.GetComponent<Item>();
            items[r, c].initWithData(getRandomItemData());
        }
        //
        // Load danh sách các conveyor.
        //
        private void loadConveyorList()
        {
            // matches is cleared and reused as the visited set, so no cell is added to two chains;
            // the marks stay until the next resetMatches, which findMatches runs first.
            resetMatches();

            conveyorList.Clear();
            for (int r = 0; r < rows; ++r)
            {
                for (int c = 0; c < cols; ++c)
                {
                    // Each still-unvisited tile with a nonzero port counter starts a new chain.
                    if (matches[r, c] == 0 && tiles[r, c].getPortCounter() > 0)
                    {
                        List<Vector2Board>  conveyor = new List<Vector2Board>();
                        buildConveyor(r, c, conveyor);
                        conveyorList.Add(conveyor);
                    }
                }
            }
        }

        private void buildConveyor(int r, int c, List<Vector2Board> conveyor)
        {
            // The cell is marked visited before recursing, which ends the walk when it comes back
            // to a visited cell, e.g. around a closed ring.
            matches[r, c] = MAX_MATCHES;
            // Load

            conveyor.Add(new Vector2Board(r, c));
            //
            var v = CONVEYOR_NEXT[tiles[r, c].getPortCounter()];
            // The tile's port counter selects the step, e.g. counter 1 moves to (r, c + 1) and
            // counter 2 to (r + 1, c); the chain keeps the walk order, which moveConveyor uses to
            // shift contents forward.
            if (v != Vector2Board.outSide)
            {
                r += v.r;
                c += v.c;
                if (matches[r, c] == 0)
                {
                    buildConveyor(r, c, conveyor);
                }
            }
            else
            {
                // A counter of 0 ends the chain with an error log.
                Debug.LogError("You build error level!!!");
            }
        }

        //
        // Draw border
        //
        private void drawBorder()
        {
            Transform   cellObject;
            Border      borderScrip;

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // Cells are drawn for every tile that is neither throwing nor none; (r + c) %
                    // 2 gives a checkerboard, e.g. (0, 0) gets 0 and (0, 1) gets 1.
                    if (!tiles[r, c].isThrowing() && !tiles[r, c].isNone())
                    {
                        cellObject      = Instantiate(cellPrefab, transformBoardPoint(r, c), Quaternion.identity, myTransform);
                        borderScrip     = cellObject.GetComponent<Border>();
                        borderScrip.draw(r, c, (r + c) % 2);
                    }
                }
            }
        }

        //
        // Scale board to fit screen
        //
        private void scaleBoardToFit()
        {
            // Board size in local units before scaling, e.g. 9 columns and 8 rows give 10.44 by
            // 9.28.
            float width     = cols * ITEM_WIDTH;
            float height    = rows * ITEM_HEIGHT;

            // Levels up to 17 ignore the real screen aspect and fit into a rectangle computed as
            // for a 9:18 screen, with the same margins as in Start.
            if (GameManager.Instance.PlayingLevel <= 17)
            {
                SpriteRenderer boardLocation = GameObject.Find("Backdrop/Board").GetComponent<SpriteRenderer>();
                float newWidth = Camera.main.orthographicSize * 9 / 18 * 2f - 0.8f; //Define Width
                float newHeight = boardLocation.bounds.size.y - 4.42f; //Define
                maxRect = new Rect(boardLocation.bounds.center - new Vector3(newWidth * 0.5f, newHeight * 0.5f), new Vector2(newWidth, newHeight));
            }
            //
            if (width / height > maxRect.width / maxRect.height)
            {
                // When the board is relatively wider than the rectangle, width limits the scale;
                // e.g. 10.44 x 9.28 into 10.0 x 12.0 compares 1.125 > 0.833 and gives 10.0 / 10.44
                // = 0.958.
                boardScale = maxRect.width / width;
            }
            else
            {
                boardScale = maxRect.height / height;
            }

            width   *= boardScale;
            height  *= boardScale;
            myTransform.localScale      = new Vector3(boardScale, boardScale, boardScale);
            // The board origin is the outer corner of cell (0, 0), so adding half the leftover
            // space centers the scaled board, e.g. the 8.89-high board in a 12.0-high rectangle
            // starts 1.56 above its bottom edge.
            myTransform.position        = maxRect.position + new Vector2(maxRect.width - width, maxRect.height - height) * 0.5f;
        }

        public void createTextureMask()
        {
            // Builds the board mask as a texture with 116 pixels per cell: playable cells become
            // fully transparent and throwing cells opaque white, then the texture is saved as a
            // PNG beside the data folder and handed to spriteMask; loadLevel uses createMeshMask
            // instead.
            var blockWidth      = 116;
            var blockHeight     = 116;
            int width           = cols * blockWidth;
            int height          = rows * blockHeight;
            var texture         = new Texture2D(width, height, TextureFormat.ARGB32, false);
            var pixels          = texture.GetPixels();
            //
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    if (!tiles[i, j].isThrowing())
                    {
                        for (int k = 0; k < blockHeight; ++k)
                        {
                            for (int q = 0; q < blockWidth; ++q)
                            {
                                // Texture rows run from the bottom like board rows, so pixel (k,
                                // q) of cell (i, j) sits at width x (i x 116 + k) + j x 116 + q;
                                // with 3 columns, cell (1, 2) starts at 348 x 116 + 232 = 40600.
                                pixels[width * (i * blockHeight + k) + j * blockWidth + q] = new Color32(255, 255, 255, 0);
                            }
                        }
                    }
                    else
                    {
                        for (int k = 0; k < blockHeight; ++k)
                        {
                            for (int q = 0; q < blockWidth; ++q)
                            {
                                pixels[width * (i * blockHeight + k) + j * blockWidth + q] = Color.white;
                            }
                        }
                    }
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();

            //Create and Write the PNG encoded Texture to a new PNG image
            var bytes = texture.EncodeToPNG();
            File.WriteAllBytes(Application.dataPath + "/../SavedScreen.png", bytes);
            //Set the Texture to the mask
            spriteMask.texture = texture;
            spriteMask.updateMask();
        }

        //
        public void createMeshMask()
        {
            // Covers every cell that is neither throwing nor none with a quad, so the mask matches
            // the cells drawBorder draws.
            var mask            = new Mesh();
            //
            mask.name           = "Item Mesh Mask";
            //
            Vector3[] vertices  = new Vector3[(cols + 1) * (rows + 1)];
            //
            for (int i = 0, idx = 0; i <= rows; ++i)
            {
                for (int j = 0; j <= cols; ++j, ++idx)
                {
                    // Vertices form a (rows + 1) x (cols + 1) grid of cell corners stored row by
                    // row, so corner (i, j) has index i x (cols + 1) + j.
                    vertices[idx] = new Vector3(j * ITEM_WIDTH, i * ITEM_HEIGHT);
                }
            }
            //
            mask.vertices = vertices;
            //
            int[] triangles = new int[cols * rows * 6];
            //
            for (int i = 0, vi = 0, ti = 0; i < rows; ++i, ++vi)
            {
                // vi skips one extra vertex at the end of each row, so it always equals the
                // bottom-left corner of cell (i, j); with 3 columns, cell (1, 2) has vi = 6 and
                // corners 6, 7, 10 and 11.
                for (int j = 0; j < cols; ++j, ti += 6, ++vi)
                {
                    if (!tiles[i, j].isThrowing() && !tiles[i, j].isNone())
                    {
                        // Two triangles (vi, vi + cols + 1, vi + 1) and (vi + 1, vi + cols + 1, vi
                        // + cols + 2) with the same winding; skipped cells keep six zeros, a
                        // degenerate triangle that covers nothing.
                        triangles[ti]       = vi;
                        triangles[ti + 3]   = triangles[ti + 2] = vi + 1;
                        triangles[ti + 4]   = triangles[ti + 1] = vi + cols + 1;
                        triangles[ti + 5]   = vi + cols + 2;
                    }
                }
            }
            //
            mask.triangles = triangles;
            spriteMask.GetComponent<MeshFilter>().mesh = mask;
            spriteMask.updateMask();
        }

        #region Fill Board 
        //
        // Fill board su dung phan bo phan tram goi y tu server
        //
        private void fillBoard()
        {
            // Random fill
            for(int r = 0; r < rows; ++r)
            {
                for (int c = 0; c < cols; ++c)
                {
                    // Only empty, non-throwing cells whose tile allows filling or random items get
                    // a weighted random item; preset items from loadTilesAndItems stay.
                    if (items[r, c] == null && !tiles[r, c].isThrowing())
                    {
                        if (tiles[r, c].canFill() || tiles[r, c].isRandom())
                        {
                            randomItem(r, c);
                        }
                    }
                }
            }

            // Rerolls until the starting board has no ready-made match: matched items are removed
            // and refilled, except preset ones, which keep their item but lose the special
            // findMatches just gave them.
            if (findMatches())
            {
                //
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        if (matches[r, c] < 0)
                        {
                            if (!tiles[r, c].isFixed())
                            {
                                removeItem(r, c);
                            }
                            else
                            {
                                items[r, c].cancelSpecial();
                            }
                        }
                    }
                }
                //
                fillBoard();                
            }
            else
            {
                // A match-free board with no possible move is cleared of every non-preset item and
                // filled again; the recursion ends only when a board has no match and at least one
                // move.
                if (!hintController.findMoves())
                {
                    for (int r = 0; r < rows; ++r)
                    {
                        for (int c = 0; c < cols; ++c)
                        {
                            if (!tiles[r, c].isFixed() && items[r, c] != null)
                            {
                                removeItem(r, c);
                            }
                        }
                    }
                    fillBoard();
                }
            }
        }

        //
        // Reset
        //
        private void resetBoard()
        {
            // Clears the whole configured grid rather than rows x cols, because loadLevel calls it
            // before rows and cols are updated for the new level; items return to the pool through
            // removeItem.
            maxCrushingTime = 0;
            //
            for (int r = 0; r < Configuration.Instance.maxRows; r++)
            {
                for (int c = 0; c < Configuration.Instance.maxCols; c++)
                {
                    if (items[r, c] != null)
                    {
                        removeItem(r, c);
                    }
                    if (tiles[r, c] != null)
                    {
                        Destroy(tiles[r, c]);
                        tiles[r, c] = null;
                    }
                }
            }
        }

        private void rebuildTile()
        {
            //
            for (int c = 0; c < cols; c++)
            {
                // The top row's fill is always unblocked.
                tiles[rows - 1, c].unblockFill();
            }
            //
            for (int r = rows - 2; r >= 0; r--)
            {
                // Rows are processed from the top down so each row's test reads the already
                // updated row above, which lets a blockage propagate down a column in a single
                // pass.
                for (int c = 0; c < cols; c++)
                {
                    // Only flags that disagree with the computed supply change: a fillable tile
                    // with no supply is blocked, and a blocked one that has regained supply is
                    // unblocked.
                    if (tiles[r, c].canFill())
                    {
                        if (!canFill(r, c))
                        {
                            tiles[r, c].blockFill();
                        }
                    }
                    else if (canFill(r, c))
                    {
                        tiles[r, c].unblockFill();
                    }
                    
                }
            }
        }

        //
        // Kiem tra o [r,c] co duoc sinh. (Co vat pham tu pham vi roi xuong).
        //
        private bool canFill(int r, int c)
        {
            //
            bool result;
            // A cell is supplied when the cell above is fillable or holds an item that can move,
            // e.g. an empty blocked cell above with no diagonal supply stops filling below it. r +
            // 1 must be in range, which rebuildTile ensures by starting at rows - 2.
            result =    tiles[r + 1, c].canFill() || (tiles[r + 1, c].canMove() && items[r + 1, c] != null);
            if (!tiles[r, c].isThrowing())
            {
                // Diagonal supply applies only to non-throwing cells, from neighbours above that
                // allow cross fill or hold a movable item; isInCol short-circuits before an
                // out-of-range column is read.
                result  |= isInCol(c - 1) && (tiles[r + 1, c - 1].canFillCross() | (tiles[r + 1, c - 1].canMove() && items[r + 1, c - 1] != null));
                result  |= isInCol(c + 1) && (tiles[r + 1, c + 1].canFillCross() | (tiles[r + 1, c + 1].canMove() && items[r + 1, c + 1] != null));
            }
            return result;
        }
        #endregion

        public bool canMoveItem(int r, int c)
        {
            // The cell must be on the board, its tile must allow movement and it must hold an item
            // that can move; off-board indices return false before any array access.
            return isInBoard(r, c) && tiles[r, c].canMove() && items[r, c] != null && items[r, c].canMove();
        }
        
        public void lockTouch()
        {
            state |= State.TOUCH_LOCK;
        }

        public void unlockTouch()
        {
            // Also restarts the hint timer, so the hint appears MAX_HINT_TIME seconds after
            // control returns rather than at once.
            state &= ~State.TOUCH_LOCK;
            //
            hintTime = 0f;
        }

        public bool isLock()
        {
            return (state & State.LOCKED) != 0;
        }

        private void swipeItem(Vector2Board p1, Vector2Board p2, bool revert = false)
        {
            // A swipe blocked by the tutorial returns before locking input, so the player can try
            // again right away.
            if (LockSwipe(p1, p2))
                return;

            float delay;

            // Forward swaps take 0.25 s; swaps back after an invalid move take 0.1 s.
            delay = revert ? 0.1f : 0.25f;
            Vector2 pos1 = transformBoardPoint(p1.r, p1.c);
            Vector2 pos2 = transformBoardPoint(p2.r, p2.c);
            //
            items[p1.r, p1.c].spriteRenderer.sortingOrder = 1;
            // The dragged item draws above the other one while they cross.
            items[p2.r, p2.c].spriteRenderer.sortingOrder = 0;
            //
            Sequence joinSequence;
            joinSequence    = DOTween.Sequence();
            // Both items tween to each other's cell at once; the grid arrays keep the old layout
            // until the callback.
            joinSequence.Append(items[p1.r, p1.c].transform.DOLocalMove(pos2, delay)).Join(items[p2.r, p2.c].transform.DOLocalMove(pos1, delay));
            //
            if (!revert)
            {
                // Input stays locked from here until the cascade or the swap back has finished.
                lockTouch();
                //
                joinSequence.Join(items[p1.r, p1.c].transform.DOScale(1.25f, delay));
                SoundManager.Instance.playSwipe();
            }
            else
            {
                SoundManager.Instance.playWrongMove();
            }
            
            // Runs once both moves end: the arrays are swapped to match the new positions, then a
            // revert unlocks input, while a forward swipe either starts removeMatched or swipes
            // straight back with revert set. The final Join reads items[p1.r, p1.c] while the
            // sequence is built, before the swap, so it shrinks the same item that was scaled to
            // 1.25.
            joinSequence.AppendCallback(() =>
            {
                swapItem(p1, p2);
                //
                if (revert)
                {
                    //
                    unlockTouch();
                }
                else
                {
                    //
                    if (isValidMove(p1, p2))
                    {
                        removeMatched();
                    }
                    else
                    {
                        // The swap back swaps the arrays again, restoring the layout, and unlocks
                        // input when done; no move is spent.
                        swipeItem(p2, p1, true);
                    }

                }
            })
                .Join(items[p1.r, p1.c].transform.DOScale(1f, 0.1f));
        }

        /// <summary>
        /// Swaps only the grid entries; callers move the transforms themselves.
        /// </summary>
        public void swapItem(Vector2Board p1, Vector2Board p2)
        {
            Item tmp;
            //
            tmp                 = items[p1.r, p1.c];
            items[p1.r, p1.c]   = items[p2.r, p2.c];
            items[p2.r, p2.c]   = tmp;
        }

        /// <summary>
        /// Resets comboCounter and clears CONVEYORED, so every player swipe lets the conveyors step
        /// once more after its cascade; it runs after the arrays have been swapped.
        /// </summary>
        private bool isValidMove(Vector2Board p1, Vector2Board p2)
        {
            //
            bool hasMatches = true;
            //
            comboCounter = 1;
            //
            state &= ~State.CONVEYORED;
            //
            if ((items[p1.r, p1.c].isSpecial() && items[p2.r, p2.c].isSpecial()) ||
                (items[p1.r, p1.c].getSpecial() == Item.Special.COLORED_BOMB && items[p2.r, p2.c].isFruit()) ||
                (items[p1.r, p1.c].getSpecial() == Item.Special.BOMB && items[p2.r, p2.c].isFruit()) ||
                (items[p2.r, p2.c].getSpecial() == Item.Special.COLORED_BOMB && items[p1.r, p1.c].isFruit()) ||
                (items[p2.r, p2.c].getSpecial() == Item.Special.BOMB && items[p1.r, p1.c].isFruit()))
            {
                // Two specials, or a BOMB or COLORED_BOMB next to a fruit in either order, go to
                // the combination controller and always count as a valid move; the test is
                // symmetric, so the swap already applied does not change it.
                combinationsController.doSpecialCombos(p1, p2);
            }
            else
            {
                // Otherwise the move is valid only if findMatches finds a run, which also leaves
                // the crush marks removeMatched uses.
                hasMatches           = findMatches();
            }
            
            if (hasMatches)
            {
                // A valid move costs one move; an invalid one is swapped back for free.
                updateMove(-1);
            }
            //
            return hasMatches;
        }

        //
        //
        // Item
        //
        //
        //
        // Lay 1 vat pham ngau nhien va pham vi cua no
        //
        private LevelLoader.ItemData getRandomItemData()
        {
            //
            int ran;
            // Weighted pick: with running weights 30, 70, 100, Random.Range(0, 100) yields 0 to
            // 99; a draw of 45 stops at the second entry because 30 <= 45 < 70, so each entry's
            // chance is its step over the previous total (30%, 40%, 30%).
            int i;
            //
            ran = UnityEngine.Random.Range(0, weightList[weightList.Count - 1].weight);
            //
            for (i = 0; weightList[i].weight <= ran; i++);
            return new LevelLoader.ItemData(weightList[i].type, weightList[i].special);
        }
        //
        // Lay 1 vat pham ngau nhien xuat hien tren bang (Dung cho colored bomb neu khong qua it vat pham).
        //
        private Item.Type getRandomItemType(Item.Type otherType = Item.Type.NONE)
        {
            //
            List<Item.Type> lists   = new List<Item.Type>();
            //
            for (int r = 0; r < rows; ++r)
            {
                // Collects the distinct fruit types on matchable cells, skipping otherType; the
                // lambda reads r and c while they still hold the current cell.
                for (int c = 0; c < cols; ++c)
                {
                    if (tiles[r, c].canMatch() && items[r, c] != null && items[r, c].isFruit() && items[r, c].type != otherType &&
                        !lists.Exists(x => x == items[r, c].type))
                    {
                        lists.Add(items[r, c].type);
                    }
                }
            }
            
            if (lists.Count > 0)
            {
                // Each type is equally likely however many items of it are on the board; NONE
                // comes back when no other fruit type is present.
                return lists[UnityEngine.Random.Range(0, lists.Count)];
            }

            return Item.Type.NONE;
        }
        //
        // Sinh ra 1 vat pham ngau nhien theo ty le
        //
        public void randomItem(int r, int c, LevelLoader.ItemData itemData = null)
        {
            //
            Transform itemObject = PoolBoss.Spawn(itemPrefab, transformBoardWorld(r, c), Quaternion.identity, itemLayerMask);
            items[r, c] = itemObject.GetComponent<Item>();
            //
            if (itemData == null || itemData.type == Item.Type.NONE)
            {
                // Null or NONE item data falls back to a weighted random item, so
                // loadTilesAndItems and fillBoard share this path.
                itemData = getRandomItemData();
            }
            //
            items[r, c].initWithData(itemData);
            // setPosition stores the cell in the item; LockSwipe later compares those stored
            // coordinates.
            items[r, c].setPosition(r, c);
        }

        public void spawnItem(int r, int c)
        {
        }
        //
        // Clone item
        //
        public Item cloneItem(Item item, Vector2 p)
        {
            Transform itemObject;
            Item itemScript;
            //
            itemObject          = PoolBoss.Spawn(itemPrefab, myTransform.TransformPoint(p), Quaternion.identity, itemLayerMask);
            // A pooled copy with the same type and special at board-local point p; it is not put
            // into items, so the caller keeps and despawns it.
            itemScript          = itemObject.GetComponent<Item>();
            itemScript.initWithData(new LevelLoader.ItemData(item.type, item.getSpecial()));

            return itemScript;
        }

        /// <summary>
        /// Returns the item's transform to the pool and empties the cell; the cell must hold an
        /// item.
        /// </summary>
        public void removeItem(int r, int c)
        {
            //
            PoolBoss.Despawn(items[r, c].transform);
            items[r, c] = null;
            //
            crushedCount--;
        }
        //
        //
        //
        public void buildCrushList()
        {
            //
            TargetManager targetManager = TargetManager.Instance;
            //
            // Tim item bi crush.
            for (int r = 0; r < rows; ++r)
            {
                // Splits every crushable, still-unmatched cell into cells a target wants (its
                // tile, or a matchable item on it, is ordered by TargetManager) and all others;
                // getNeedCrush draws rocket targets from these lists, which are only appended to,
                // so resetMatches clears them first.
                for (int c = 0; c < cols; ++c)
                {
                    //
                    if (tiles[r, c].canCrush() && matches[r, c] == 0)
                    {
                        //
                        if (targetManager.isOrdering(tiles[r, c]) || (itemCanMatch(r, c) && targetManager.isOrdering(items[r, c])))
                        {
                            needCrushList.Add(new Vector2Board(r, c));
                        }
                        else
                        {
                            normalCrushList.Add(new Vector2Board(r, c));
                        }
                    }
                }
            }
        }

        //
        // Tim kiem tat ca cac vat pham giong nhau.
        //
        public bool findMatches()
        {
            // Every findMatches call starts from a zeroed matches grid and fresh crush lists.
            resetMatches();

            bool found = false;

            //
            for (int c = 0; c < cols; ++c)
            {
                // First pass, vertical runs from bottom to top: each run of 3 or more stores its
                // length in all its cells for the later passes, e.g. A, A, A, B up a column gives
                // 3, 3, 3, 0.
                for (int r = 0; r < rows;)
                {
                    if (itemCanMatch(r, c))
                    {
                        int j;
                        // The inner loop compares each cell with the run's first cell (r, c),
                        // which is why itemCanMatch takes two positions.
                        for (j = r + 1; j < rows && itemCanMatch(r, c, j, c); j++) ;
                        //
                        int len = j - r;
                        if (len >= 3)
                        {
                            found = true;
                            //
                            for (; r < j; ++r)
                            {
                                matches[r, c] = len;
                            }
                        }
                        else
                        {
                            // A run shorter than 3 is skipped whole; j is the first cell of
                            // another type, so it is tested next as the start of a new run.
                            r = j;
                        }
                    }
                    else
                    {
                        r++;
                    }
                }
            }
            
            //
            found = findMatchesHorz() || found;
            // Each pass sits on the left of ||, so it runs even when found is already true; the
            // horizontal pass reads the lengths the first pass left, and the vertical and square
            // passes read what it leaves.
            found = findMatchesVert() || found;
            found = findMatchesSquare() || found;
            
            return found;
        }
        //
        // Tim cac hang cot 


        //
        private bool findMatchesHorz()
        {
            //
            bool found = false;
            //
            for (int r = 0; r < rows; ++r)
            {
                // Scans each row from right to left; c is the rightmost cell of a candidate run
                // and j ends one past its left end.
                for (int c = cols - 1; c >= 0;)
                {
                    //
                    if (itemCanMatch(r, c))
                    {
                        int j;
                        // maxIdx tracks the run cell with the largest value in matches, which is
                        // where a vertical run crosses this one, if any does.
                        int maxIdx = c;
                        //
                        for (j = c - 1; j >= 0 && itemCanMatch(r, c, r, j); j--)
                        {
                            if (matches[r, j] > matches[r, maxIdx])
                            {
                                maxIdx = j;
                            }
                        }
                        //
                        int matchesLen = c - j;
                        // matchesLen = c - j, e.g. c = 7 and j = 3 means cells 7 to 4, a run of 4.
                        if (matchesLen >= 3)
                        {
                            found = true;

                            // Gioi han vat pham va vi tri dac biet.
                            if (matchesLen >= 6 || (matches[r, maxIdx] >= 3 && matchesLen + matches[r, maxIdx] > 6))
                            {
                                // A run of 6 or more, or a crossing whose two lengths add up to
                                // more than 6 (a 4-run crossed by a vertical 3 gives 4 + 3 = 7),
                                // makes a COLORED_BOMB on the crossing cell; with no crossing it
                                // goes in the middle, e.g. c = 8 with length 6 gives column 5.
                                if (matches[r, maxIdx] < 3)
                                {
                                    maxIdx = c - matchesLen / 2;
                                }
                                items[r, maxIdx].setSpecial(Item.Special.COLORED_BOMB);
                            }
                            //
                            else if (matchesLen == 5)
                            {
                                // Five in a row places a BOMB on the middle cell c - 2.
                                maxIdx = c - 2;
                                //
                                items[r, maxIdx].setSpecial(Item.Special.BOMB);
                            }
                            //
                            else if (matches[r, maxIdx] >= 3)
                            {
                                // An L or T crossing of at most 6 cells: CROSSWISE when the
                                // crossing cell has same-type items on both sides in a row or a
                                // column, e.g. a vertical run through the middle of a horizontal
                                // 3, otherwise WRAPPED, e.g. two runs meeting at their ends.
                                if (isMatchT(r, maxIdx))
                                {
                                    items[r, maxIdx].setSpecial(Item.Special.CROSSWISE);
                                }
                                else
                                {
                                    items[r, maxIdx].setSpecial(Item.Special.WRAPPED);
                                }
                            }
                            //
                            else if (matchesLen == 4)
                            {
                                // Four in a row puts STRIPED_V on one of the two middle cells: c -
                                // 1 when it is one of the swiped cells, otherwise c - 2.
                                if (isTouchBoard(r, c - 1))
                                {
                                    maxIdx = c - 1;
                                }
                                else
                                {
                                    maxIdx = c - 2;
                                }
                                items[r, maxIdx].setSpecial(Item.Special.STRIPED_V, INFINITE_TIME);
                            }
                            else
                            {
                                // A plain triple makes no special; its cells get 3 + MAX_MATCHES =
                                // 67 and become crush marks later in findMatchesSquare.
                                maxIdx = -1;
                                for (; c > j; --c)
                                {
                                    matches[r, c] = matchesLen + MAX_MATCHES;
                                }
                            }
                            //
                            if (maxIdx >= 0)
                            {
                                for (; c > j; --c)
                                {
                                    // Cells outside any vertical run get negative marks j - c,
                                    // e.g. -4, -3, -2, -1 for the run from 7 down to 4, and point
                                    // their makeSpecial at maxIdx; a cell inside a vertical run
                                    // marks that whole column run instead.
                                    if (matches[r, c] == 0)
                                    {
                                        matches[r, c] = j - c;
                                        items[r, c].makeSpecial(new Vector2Board(r, maxIdx));
                                    }
                                    else if (matches[r, c] > 0)
                                    {
                                        markMatchedVert(r, c, new Vector2Board(r, maxIdx));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Too short: continue from j, the first cell that did not match.
                            c = j;
                        }
                    }
                    else
                    {
                        --c;
                    }
                }
            }
            return found;
        }
        //
        // Danh sau hang cot theo chieu doc
        //
        private bool findMatchesVert()
        {
            //
            bool found  = false;
            //
            for (int c = 0; c < cols; ++c)
            {
                // Walks each column reading what the first pass and the horizontal pass left;
                // found is never set, so this pass returns false in every case and vertical runs
                // are counted by the first pass.
                for (int r = 0; r < rows;)
                {
                    int maxIdx      = -1;
                    int matchesLen  = matches[r, c];
                    // Deferred horizontal triples hold length + 64; subtracting reads them as 3,
                    // which no branch below handles, so they pass through.
                    if (matchesLen > MAX_MATCHES)
                    {
                        matchesLen -= MAX_MATCHES;
                    }

                    // Six or more in a column give a COLORED_BOMB at r + len / 2, e.g. rows 2 to 7
                    // put it at row 5; five give a BOMB on the middle row r + 2.
                    if (matchesLen >= 6)
                    {
                        maxIdx = r + matchesLen / 2;
                        items[maxIdx, c].setSpecial(Item.Special.COLORED_BOMB);
                    }
                    else if (matchesLen == 5)
                    {
                        maxIdx = r + matchesLen / 2;
                        items[maxIdx, c].setSpecial(Item.Special.BOMB);
                    }
                    else if (matchesLen == 4)
                    {
                        // Four in a column put STRIPED_H at r + 2 when that is a swiped cell,
                        // otherwise at r + 1.
                        if (isTouchBoard(r + 2, c))
                        {
                            maxIdx = r + 2;
                        }
                        else
                        {
                            maxIdx = r + 1;
                        }
                        items[maxIdx, c].setSpecial(Item.Special.STRIPED_H, INFINITE_TIME);
                    }

                    if (maxIdx >= 0)
                    {
                        // Marks from the run's top cell; markMatchedVert spreads through every
                        // same-type item above and below, and the scan then jumps past the run.
                        markMatchedVert(r + matchesLen - 1, c, new Vector2Board(maxIdx, c));
                        r += matchesLen;
                    }
                    else
                    {
                        // Zero, negative marks and triples move on one row at a time.
                        ++r;
                    }
                }
            }
            return found;
        }
        //

        private bool isTouchBoard(int r, int c)
        {
            // touchStart and touchEnd keep the last swipe's cells through the whole cascade, so
            // specials made in later waves also prefer those cells when they lie in a run.
            return (touchStart.r == r && touchStart.c == c) || (touchEnd.r == r && touchEnd.c == c);
        }

        //
        //
        private bool findMatchesSquare()
        {
            //
            bool found = false;
            //
            int matchVert;
            int matchHorz;
            //
            Vector2Board idx;
            //
            for (int r = 0; r < rows - 1; r++)
            {
                for (int c = 0; c < cols - 1; c++)
                {
                    // For each 2 x 2 block with bottom-left (r, c), all four items share a type
                    // and the other three cells are not crush marks yet, so a block already
                    // consumed by a crossing run does not make a second square.
                    if (itemCanMatch(r, c) && itemCanMatch(r, c, r + 1, c) && matches[r + 1, c] >= 0 &&
                        itemCanMatch(r, c, r + 1, c + 1) && matches[r + 1, c + 1] >= 0 &&
                        itemCanMatch(r, c, r, c + 1) && matches[r, c + 1] >= 0)
                    {
                        matchVert   = r;
                        matchHorz   = c;
                        // The SQUARED item goes on the swiped cell of the block if there is one,
                        // checked top-left, bottom-right, then top-right, else on the bottom-left
                        // cell.
                        if (isTouchBoard(r + 1, c))
                        {
                            matchVert   = r + 1;
                        }
                        else if (isTouchBoard(r, c + 1))
                        {
                            matchHorz   = c + 1;
                        }
                        else if (isTouchBoard(r + 1, c + 1))
                        {
                            matchVert   = r + 1;
                            matchHorz   = c + 1;
                        }

                        items[matchVert, matchHorz].setSpecial(Item.Special.SQUARED, INFINITE_TIME);
                        //
                        idx = new Vector2Board(matchVert, matchHorz);
                        // Marking the row and column through the bottom-left and through the
                        // top-right cell covers all four block cells and any same-type line
                        // extending from them.
                        markMatchedHorz(r, c, idx);
                        markMatchedVert(r, c, idx);
                        markMatchedHorz(r + 1, c + 1, idx);
                        markMatchedVert(r + 1, c + 1, idx);
                        //
                        found = true;
                    }
                }
            }
            //
            for (int r = 0; r < rows; r++)
            {
                // Leftover vertical triples (still 3) and deferred horizontal triples (above
                // MAX_MATCHES) become crush marks with no special target, and other positive
                // lengths are cleared, so matched cells end negative and the rest 0.
                for (int c = cols - 1; c >= 0; --c)
                {
                    if (matches[r, c] == 3)
                    {
                        markMatchedVert(r, c, Vector2Board.outSide);
                    }
                    else if (matches[r, c] > MAX_MATCHES)
                    {
                        markMatchedHorz(r, c, Vector2Board.outSide);
                    }
                    else if (matches[r, c] > 0)
                    {
                        matches[r, c] = 0;
                    }
                }
            }
            
            return found;
        }

        
        public bool itemCanMatch(int r, int c)
        {
            // The cell is on the board and both its tile and its item allow matching.
            return isInBoard(r, c) && tiles[r, c].canMatch() && items[r, c] != null && items[r, c].canMatch();
        }

        public bool itemCanMatch(int r, int c, int r2, int c2)
        {
            // Checks only the second cell and compares its type with the first; callers have
            // already checked the first cell, whose item must not be null.
            return isInBoard(r2, c2) &&  
                    (tiles[r2, c2].canMatch() && items[r2, c2] != null && 
                     items[r2, c2].canMatch() && items[r2, c2].type == items[r, c].type);
        }

        private bool isMatchT(int r, int c)
        {
            // True when the cell has same-type neighbours on both sides vertically or on both
            // sides horizontally, so it sits inside a run rather than at an end.
            return (isInBoard(r - 1, c) && itemCanMatch(r, c, r - 1, c) && isInBoard(r + 1, c) && itemCanMatch(r, c, r + 1, c)) ||
                   (isInBoard(r, c - 1) && itemCanMatch(r, c, r, c - 1) && isInBoard(r, c + 1) && itemCanMatch(r, c, r, c + 1));
        }

        //
        // Danh dau 1 item bi match.
        //
        private void markMatchedVert(int r, int c, Vector2Board specialPos)
        {
            // Marks the cell -1 and spreads both ways through every same-type matchable item in
            // the column, not only the original run; each marked item is told which cell gets the
            // special.
            matches[r, c] = -1;
            
            items[r, c].makeSpecial(specialPos);
            //
            int i = r - 1;
            for (; i >=0 && itemCanMatch(r, c, i, c); --i)
            {
                matches[i, c] = -1;
                //
                items[i, c].makeSpecial(specialPos);
            }
            //
            i = r + 1;
            for (; i < rows && itemCanMatch(r, c, i, c); ++i)
            {
                matches[i, c] = -1;
                //
                items[i, c].makeSpecial(specialPos);
            }
        }
        //
        private void markMatchedHorz(int r, int c, Vector2Board specialPos)
        {
            // The row counterpart of markMatchedVert, spreading left and right.
            matches[r, c] = -1;
            items[r, c].makeSpecial(specialPos);
            //
            int i = c - 1;
            for (; i >= 0 && itemCanMatch(r, c, r, i); --i)
            {
                matches[r, i] = -1;
                items[r, i].makeSpecial(specialPos);
            }
            //
            i = c + 1;
            for (; i < cols && itemCanMatch(r, c, r, i); ++i)
            {
                matches[r, i] = -1;
                items[r, i].makeSpecial(specialPos);
            }
        }
        //
        //
        public void markMatched(int r, int c, int delay = INFINITE_TIME)
        {
            // Only non-negative cells are overwritten, so a cell already holding a crush mark
            // keeps it; the default -1 makes a direct crush, and MAX_MATCHES + d makes
            // removeMatched crush it with delay d.
            if (isInBoard(r, c) && matches[r, c] >= 0)
            {
                matches[r, c] = delay;
            }
        }

        public void resetMatches()
        {
            //
            for (int r = 0; r < rows; ++r)
            {
                for (int c = 0; c < cols; ++c)
                {
                    matches[r, c] = 0;
                }
            }
            //
            needCrushList.Clear();
            normalCrushList.Clear();
            // Must follow the zeroing, since buildCrushList only takes cells whose matches entry
            // is 0.
            buildCrushList();
        }
        //
        // Xoa bo tat ca vat pham bi match.
        //
        public void removeMatched()
        {
            int delayTime;
            bool special    = false;
            //
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // Negative marks are direct crushes with a delay of minus the mark, e.g. -4
                    // waits 4 ms; values at or above MAX_MATCHES are crushes with the excess as
                    // delay, e.g. 564 waits 500 ms.
                    if (matches[r, c] < 0)
                    {
                        // special is set by any negative mark, meaning at least one directly
                        // matched cell, and gates the combo sound.
                        special = true;
                        crush(r, c, -matches[r, c]);
                    }
                    else if (matches[r, c] >= MAX_MATCHES)
                    {
                        crush(r, c, matches[r, c] - MAX_MATCHES);
                    }
                }
            }
            //
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    //
                    delayTime = tiles[r, c].scheduleCrush();
                    // Each tile reports the delay of the crush prepared on it, or a negative value
                    // when none is scheduled; every scheduled tile crush adds 20 points and can
                    // extend the wait before items fall.
                    if (maxCrushingTime < delayTime)
                    {
                        maxCrushingTime = delayTime;
                    }
                    //
                    if (delayTime >= 0)
                    {
                        updateScore(POINT_PER_COMBO);
                    }
                }
            }
            //
            rebuildTile();
            //
            TargetManager.Instance.processTargets(moves);
            //
            if (special)
            {
                // The first wave plays combo sound 0, since comboCounter is 1 until fillItems
                // increments it.
                SoundManager.Instance.playComboSound(comboCounter - 1);
            }
            // Items fall only after the longest pending crush, which fillItems waits for;
            // removeMatched itself returns at once.
            StartCoroutine(fillItems());
        }
        //
        // Xoa item trong match. Neu item la mot day thi xoa luon vat pham lan can.
        // Delay de tao hien thi thong minh.
        //
        private void crush(int r, int c, int delay)
        {
            // Each cell is handled once per wave: off-board cells (CROSSWISE diagonals, neighbours
            // at the edges) and cells already marked DIRECT_CRUSH or INDIRECT_CRUSH return here,
            // which ends the recursion through specials and neighbours.
            if (!isInBoard(r, c) || matches[r, c] == DIRECT_CRUSH || matches[r, c] == INDIRECT_CRUSH)
            {
                return;
            }
            //
            if (matches[r, c] < 0)
            {
                // The cell is marked before any recursion; one that came in with a negative match
                // mark is a direct crush, anything else (0, a deferred mark, a delayed bonus mark)
                // is indirect.
                matches[r, c] = DIRECT_CRUSH;
            }
            else
            {
                matches[r, c] = INDIRECT_CRUSH;
            }
            //
            int delayTime           = -1;
            Item.Type type          = Item.Type.NONE;

            int scoreBonus          = 0;
            // Cap nhat trang thai tile.
            if (items[r, c] == null || !items[r, c].canMatchNeighbour())
            {
                // With no item, or an item that does not react to neighbours, the tile layer
                // itself takes the hit.
                tiles[r, c].prepareCrush(delay);
            }
            //
            if (tiles[r, c].canMove() && items[r, c] != null)
            {
                // Crush item
                type        = items[r, c].getType();
                //
                if (items[r, c].isSpecial())
                {
                    // The special fires before the item's own crush is scheduled, so the cells it
                    // reaches are marked and crushed inside this same call.
                    crushSpecial(r, c, delay);
                }
                //
                delayTime   = items[r, c].prepareCrush(delay);
                //
                if (matches[r, c] == DIRECT_CRUSH)
                {
                    // Direct crushes earn 20 x comboCounter, e.g. 60 in the third wave; indirect
                    // ones a flat 20.
                    scoreBonus = comboCounter * POINT_PER_COMBO;
                }
                else
                {
                    scoreBonus = POINT_PER_COMBO;
                }
                // Crush bee
                if (type == Item.Type.BEE)
                {
                    // A crushed bee makes honey on its tile once its crush delay has passed.
                    StartCoroutine(tiles[r, c].makeHoney(delayTime));
                }
            }
            // Crush neighbour
            if (matches[r, c] == DIRECT_CRUSH)
            {
                // Only direct crushes hit the four orthogonal neighbours: each neighbour tile is
                // prepared with the same delay, and neighbour items that react to neighbours are
                // crushed in turn.
                foreach(var v in neighbour)
                {
                    if (isInBoard(r + v.r, c + v.c))
                    {
                        tiles[r + v.r, c + v.c].prepareCrush(delay, false);
                        if (items[r + v.r, c + v.c] != null && items[r + v.r, c + v.c].canMatchNeighbour())
                        {
                            crush(r + v.r, c + v.c, delay);
                        }
                    }
                }
            }

            //
            if (delayTime >= 0)
            {
                // An item with a scheduled crush leaves the grid now while its own animation
                // plays, so fillItems treats the cell as empty.
                items[r, c] = null;

                if (maxCrushingTime < delayTime)
                {
                    maxCrushingTime = delayTime;
                }
            }

            if (scoreBonus > 0)
            {
                updateScore(scoreBonus);
            }
        }

        public void makeHoney(int r, int c)
        {
        }
        //
        // Chon 1 vat pham trong danh sach can crush.
        //
        public Vector2Board getNeedCrush()
        {
            //
            for (int i = 0; i < needCrushList.Count;)
            {
                // Entries whose cell has been matched or crushed since the lists were built are
                // dropped, so a rocket does not pick a cell that is already going.
                if (matches[needCrushList[i].r, needCrushList[i].c] != 0)
                {
                    needCrushList.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
            //
            for (int i = 0; i < normalCrushList.Count;)
            {
                if (matches[normalCrushList[i].r, normalCrushList[i].c] != 0)
                {
                    normalCrushList.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
            //
            if (needCrushList.Count > 0)
            {
                // Cells wanted by targets come first: a random one of them if any remain,
                // otherwise a random ordinary cell, otherwise outSide.
                return needCrushList[UnityEngine.Random.Range(0, needCrushList.Count)];
            }
            else if (normalCrushList.Count > 0)
            {
                return normalCrushList[UnityEngine.Random.Range(0, normalCrushList.Count)];
            }
            //
            return Vector2Board.outSide;
        }

        /// <summary>
        /// Orders items by ascending estimated delay; the subtraction is negative when item1 is due
        /// first.
        /// </summary>
        private class ReverseComparer : IComparer<Item>
        {
            public int Compare(Item item1, Item item2)
            {
                return item1.getEstimateDelay() - item2.getEstimateDelay();
            }
        }
        //
        // Lay ra tat ls cac item voi chinh xac 1 loai
        //
        public List<Vector2Board> getItemsByType(Item.Type type)
        {
            //
            List<Vector2Board>  lists;
            //
            //
            lists = new List<Vector2Board>();
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // Collects matchable, still-unmatched cells that hold the requested type.
                    if (itemCanMatch(r, c) && items[r, c].type == type && matches[r, c] == 0)
                    {
                        lists.Add(new Vector2Board(r, c));
                    }
                }
            }
            // Shuffle
            Vector2Board tmp;
            int idx;
            // Fisher-Yates shuffle: Random.Range with integer bounds excludes the upper bound, so
            // idx lies in [i, Count - 1] and every order is equally likely.
            for (var i = 0; i < lists.Count; ++i)
            {
                idx     = UnityEngine.Random.Range(i, lists.Count);
                if (i != idx)
                {
                    tmp             = lists[i];
                    lists[i]        = lists[idx];
                    lists[idx]      = tmp;
                }
            }
            //
            return lists;
        }
        //
        public int getMove()
        {
            return moves;
        }
        //
        // Cap nhat crushing time
        //
        public void setCrushingTime(int crushingTime)
        {
            // Like the other updates of maxCrushingTime, it only lengthens the wait.
            if (maxCrushingTime < crushingTime)
            {
                maxCrushingTime = crushingTime;
            }
        }

        //
        //
        //
        private void crushSpecial(int r, int c, int delay)
        {
            //
            float timeDelay;
            //
            switch (items[r, c].getSpecial())
            {
            //
            // Crush horz 
            //
            case Item.Special.STRIPED_H:
                
                // STRIPED_H crushes the whole row, 30 ms later per column of distance, e.g. from
                // column 3, column 0 waits delay + 90; the item's own cell is already marked and
                // skipped.
                for (var i = 0; i < cols; ++i)
                {
                    crush(r, i, delay + Mathf.Abs(i - c) * 30);
                }

                StartCoroutine(EffectManager.Instance.showStripedHorz(delay, transformBoardWorld(r, c)));
                // Sound calls take seconds while delays here are milliseconds.
                SoundManager.Instance.playStriped(delay * 0.001f);
                break;
            //
            // Crush vert 
            //
            case Item.Special.STRIPED_V:
                //
                for (var i = 0; i < rows; ++i)
                {
                    // STRIPED_V does the same along the column, 30 ms per row of distance.
                    crush(i, c, delay + Mathf.Abs(i - r) * 30);
                }
                //
                StartCoroutine(EffectManager.Instance.showStripedVert(delay, transformBoardWorld(r, c)));
                SoundManager.Instance.playStriped(delay * 0.001f);
                break;
            //
            // Crush 9 o xung quanh
            //
            case Item.Special.WRAPPED:
                //
                for (int i = r - 1; i <= r + 1; ++i)
                {
                    // WRAPPED crushes the 3 x 3 block around the item, all at delay + 30; cells
                    // off the board are rejected by crush.
                    for (int j = c - 1; j <= c + 1; ++j)
                    {
                        crush(i, j, delay + 30);
                    }
                }
                //
                StartCoroutine(EffectManager.Instance.showWrappedExplosion(delay, transformBoardWorld(r, c)));
                SoundManager.Instance.playExplosion(delay * 0.001f);
                break;
            //
            // Crush hinh chu thap
            //
            case Item.Special.CROSSWISE:
                //
                for (int i = 0; i < rows; ++i)
                {
                    // CROSSWISE crushes both diagonals through (r, c), since row i pairs with
                    // columns c + (i - r) and c - (i - r); e.g. from (2, 3) row 0 gets columns 1
                    // and 5, and columns outside the board are rejected by crush.
                    crush(i, i - r + c, delay + Mathf.Abs(r - i) * 30);
                    crush(i, r + c - i, delay + Mathf.Abs(r - i) * 30);
                }
                //
                StartCoroutine(EffectManager.Instance.showCrossWiseExplosion(delay, transformBoardWorld(r, c)));
                SoundManager.Instance.playStriped(delay * 0.001f);
                SoundManager.Instance.playStriped(delay * 0.001f);
                break;
            //
            // Ban ten lua
            //
            case Item.Special.SQUARED:
                //
                Vector2Board idx;
                // SQUARED fires one rocket at a cell from getNeedCrush, crushed after delay plus
                // the estimated flight time in ms minus 100; nothing fires when no candidate
                // remains.
                idx             = getNeedCrush();
                if (idx != Vector2Board.outSide)
                {
                    //
                    crush(idx.r, idx.c, delay + (int) (Rocket.getEstimateTime(transformBoardWorld(r, c), transformBoardWorld(idx.r, idx.c)) * 1000f) - 100);
                    //
                    StartCoroutine(EffectManager.Instance.showRocket(delay, transformBoardWorld(r, c), transformBoardWorld(idx.r, idx.c), items[r, c].type));
                    SoundManager.Instance.playSquareIdle(delay * 0.001f);
                }
                break;
            //
            // Ban trung mau
            //
            case Item.Special.COLORED_BOMB:
                //
                Item.Type   type;
                // COLORED_BOMB picks a random other fruit type on the board; each unmatched item
                // of that type is recoloured to the bomb's type, keeping its own special, once its
                // flight time has passed. These items change, they are not crushed.
                type                = getRandomItemType(items[r, c].getType());
                //
                if (type != Item.Type.NONE)
                {
                    //
                    List<Vector2Board> lists;
                    lists = getItemsByType(type);
                    //
                    for (var i = 0; i < lists.Count; ++i)
                    {
                        //
                        timeDelay = delay + (int) (SpecialColor.getEstimateTime(transformBoardWorld(r, c), transformBoardWorld(lists[i].r, lists[i].c)) * 1000f);
                        //
                        items[lists[i].r, lists[i].c].change(items[r, c].getType(), items[lists[i].r, lists[i].c].getSpecial(), (int) timeDelay);
                        // Each next target's effect starts 50 ms later, and maxCrushingTime is
                        // raised to the last change so fillItems waits for it before items fall.
                        StartCoroutine(EffectManager.Instance.showSpecialColor(delay, transformBoardWorld(r, c), transformBoardWorld(lists[i].r, lists[i].c), items[r, c].type));
                        //
                        // Play sound
                        SoundManager.Instance.playColoringCandyIdle(delay * 0.001f);
                        //
                        // Tang thoi gian fly
                        delay += 50;
                        //
                        if (maxCrushingTime < timeDelay)
                        {
                            maxCrushingTime = (int)timeDelay;
                        }
                    }
                }
                //
               
                break;
            //
            // Ban trung mau
            //
            case Item.Special.BOMB:
                //
                Item.Type bombItemType = getRandomItemType();
                // BOMB picks a random fruit type with none excluded, and every unmatched item of
                // that type is crushed 350 ms plus the bolt's flight time after delay, each next
                // one 50 ms later.
                if (bombItemType != Item.Type.NONE)
                {
                    //
                    List<Vector2Board>  bombLists;
                    bombLists = getItemsByType(bombItemType);

                    //
                    for (var i = 0; i < bombLists.Count; ++i)
                    {
                        //
                        //
                        // Ban dien
                        crush(bombLists[i].r, bombLists[i].c, delay + 350 + (int) (LightningBolt.getEstimateTime(transformBoardWorld(r, c), transformBoardWorld(bombLists[i].r, bombLists[i].c)) * 1000f));
                        StartCoroutine(EffectManager.Instance.showLightningBolt(delay, transformBoardWorld(r, c), transformBoardWorld(bombLists[i].r, bombLists[i].c)));
                        //
                        // Play sound
                        SoundManager.Instance.playColorBombIdle(delay * 0.001f);
                        //
                        // Tang thoi gian fly
                        delay += 50;
                    }
                }

                break;
            }
        }

        public List<Vector2Board> getBonusItems()
        {
            //
            List<Vector2Board> lists = new List<Vector2Board>();
            for (var r = 0; r < rows; r++)
            {
                for (var c = 0; c < cols; c++)
                {
                    // Movable fruit cells, shuffled the same way as in getItemsByType, for
                    // crushBonus.
                    if (tiles[r, c].canMove() && items[r, c] != null && items[r, c].isFruit())
                    {
                        lists.Add(new Vector2Board(r, c));
                    }
                }
            }

            // Shuffle
            Vector2Board tmp;
            int idx;
            for (var i = 0; i < lists.Count; ++i)
            {
                idx     = UnityEngine.Random.Range(i, lists.Count);
                if (i != idx)
                {
                    tmp             = lists[i];
                    lists[i]        = lists[idx];
                    lists[idx]      = tmp;
                }
            }
            //
            return lists;
        }

        public void crushBonus()
        {
            //
            lockTouch();
            resetMatches();
            //
            comboCounter    = 1;
            //
            bool hasSpecial = false;
            // Remaining specials come first: each gets MAX_MATCHES, a crush with no extra delay,
            // and removeMatched detonates them all.
            for (int r = 0; r < rows; ++r)
            {
                for (int c = 0; c < cols; ++c)
                {
                    if (items[r, c] != null && items[r, c].isSpecial())
                    {
                        hasSpecial      = true;
                        // Crush special
                        matches[r, c]   = MAX_MATCHES;
                    }
                }
            }
            //
            if (hasSpecial)
            {
                // The cascade ends in fillItems, which calls crushBonus again while the targets
                // stay complete and moves remain, so special detonations and bonus moves alternate
                // until both run out.
                removeMatched();
            }
            else if (moves > 0)
            {
                // With no specials, each remaining move becomes a bonus: one move and 500 points,
                // plus a random fruit turned striped, until moves or fruit run out.
                int count = moves;
                //
                //
                int r, c;
                int preRandRow = 0;
                // Lay list
                List<Vector2Board> lists    = getBonusItems();
                //
                int idx                     = 0;
                //
                while (count > 0 && preRandRow < lists.Count)
                {
                    count--;

                    updateMove(-1);
                    updateScore(500);
                    //
                    r                       = lists[preRandRow].r;
                    c                       = lists[preRandRow].c;
                    //
                    // Make striped or wrapped
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        // Changes are staggered by idx at 0, 50, 100 ms and so on, and each
                        // striped item is marked to crush 500 ms after its change; e.g. the third
                        // gets MAX_MATCHES + 600 and crushes at 600 ms.
                        items[r, c].change(items[r, c].getType(), Item.Special.STRIPED_H, idx);
                    }
                    else
                    {
                        items[r, c].change(items[r, c].getType(), Item.Special.STRIPED_V, idx);
                    }
                    //
                    markMatched(r, c, MAX_MATCHES + idx + 500);  //
                    //
                    preRandRow++;
                    idx = idx + 50;
                }
                //
                removeMatched();
            }
            else
            {
                //Show win popup
                ShowWinPopup();
            }
        }
        //
        // Item dac biet
        //
        public void crushHiddenItem(int hiddenId, Vector2 position)
        {
            // The object flies to position with OutCubic easing while shrinking to half scale over
            // 0.5 s, drawn on the TransparentFX sorting layer, then is destroyed; the dictionary
            // entry is removed at once, so the callback uses the reference kept in deleteObj.
            Sequence s = DOTween.Sequence().SetAutoKill();
            hiddenItems[hiddenId].GetComponent<SpriteRenderer>().sortingLayerName = "TransparentFX";
            s.Append(hiddenItems[hiddenId].transform.DOMove(position, 0.5f).SetEase(Ease.OutCubic));
            s.Join(hiddenItems[hiddenId].transform.DOScale(0.5f, 0.5f));
            var deleteObj = hiddenItems[hiddenId];
            s.AppendCallback(() =>
            {
                Destroy(deleteObj);
            });
            hiddenItems.Remove(hiddenId);
        }
        //
        //
        //
        public int getStepCount(Vector2 p1, Vector2 p2)
        {
            // Whole cells of vertical distance after adding 0.5 units, e.g. p1.y = 0 and p2.y =
            // 2.0 give 2.5 / 1.16 = 2.16, so 2.
            return Mathf.FloorToInt((Mathf.Abs(p2.y - p1.y) + 0.5f) / ITEM_HEIGHT);
        }

        //
        // Di chuyen item xuong duoi (Gia nhu item duoc roi tu tren xuong duoi).
        //
        public IEnumerator fillItems()
        {
            // Locks input and raises comboCounter before waiting, so this wave's crushes keep the
            // old count and the next wave's direct matches pay more.
            lockTouch();
            comboCounter++;
            //
            yield return new WaitForSeconds(maxCrushingTime * 0.001f);
            // Waits for the longest pending crush, converted from ms to seconds, then resets it
            // for the next wave.
            maxCrushingTime = 0;
            //
            rebuildTile();

            // count numbers the gravity passes and is handed to addMovePoint with each step, so
            // items that move in later passes get later step numbers.
            int count       = 1;
            //
            bool    found   = true;
            // Passes repeat until nothing moves or spawns; in a pass each item moves at most once
            // and each column spawns at most one item.
            while (found == true)
            {
                found       = false;
                //
                for (int r = 0; r < rows - 1; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        // Rows are scanned from the bottom, so an item pulled into row r leaves a
                        // gap at r + 1 that the same pass fills from further up, and a column
                        // shifts down one step per pass.
                        if (items[r, c] == null && tiles[r, c].canMove())
                        {
                            if (r < topIdx[c])
                            {
                                int j;
                                // A straight fall skips throwing tiles, so an item can cross a gap
                                // in the column, e.g. from row 5 to row 3 when row 4 is throwing.
                                for (j = r + 1; j <= topIdx[c] && tiles[j, c].isThrowing(); j++) ;
                                if (j <= topIdx[c])
                                {
                                    if (tiles[j, c].canFill() || canMoveItem(j, c))
                                    {
                                        if (items[j, c] != null)
                                        {
                                            // Do something
                                            items[r, c] = items[j, c];
                                            items[j, c] = null;
                                            items[r, c].addMovePoint(transformBoardPoint(r, c), count);
                                            items[r, c].setPosition(r, c);
                                            found = true;
                                        }
                                        // When the cell above can still supply, the gap waits for
                                        // it even if nothing is there yet, and no diagonal is
                                        // tried.
                                        continue;
                                    }
                                }

                                //
                                j = canMoveItem(r + 1, c - 1) ? -1 : 0;
                                // Otherwise a diagonal neighbour above slides in: j = -1 for left,
                                // 1 for right, 0 for none; right wins only when left is not
                                // movable or right has the smaller estimated delay, so ties go
                                // left. The delay comparison is reached only when j is -1, so the
                                // left item exists.
                                if (canMoveItem(r + 1, c + 1))
                                {
                                    if (j == 0 || 
                                        (items[r + 1, c + 1].getEstimateDelay() < items[r + 1, c - 1].getEstimateDelay()))
                                    {
                                        j = 1;
                                    }
                                }
                                
                                if (j != 0)
                                {
                                    // Do something
                                    items[r, c] = items[r + 1, c + j];
                                    items[r + 1, c + j] = null;
                                    items[r, c].addMovePoint(transformBoardPoint(r, c), count);
                                    items[r, c].setPosition(r, c);
                                    found = true;
                                }
                            }
                        }
                    }
                }
                //
                for (int c = 0; c < cols; c++)
                {
                    //
                    var r = topIdx[c];
                    // Only the top playable row of each column spawns items. spawnTopItem places the
                    // new item one row above it so it visibly drops in.
                    if (items[r, c] == null && tiles[r, c].canMove())
                    {
                        spawnTopItem(c);
                        
                        // The spawned item gets this pass's step number like the items that fell.
                        items[r, c].addMovePoint(transformBoardPoint(r, c), count);
                        items[r, c].setPosition(r, c);
                        found       = true;
                    }
                }
                //
                count++;
            }

            float maxTimeMoved = 0f;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (items[r, c] != null)
                    {
                        // All queued move points play at once; the longest reported time is how
                        // long the coroutine waits before looking for new matches.
                        float timeMoved = items[r, c].playMovePoints();
                        if (maxTimeMoved < timeMoved)
                        {
                            maxTimeMoved = timeMoved;
                        }
                    }
                }
            }

            //
            yield return new WaitForSeconds(maxTimeMoved);
            // 
            if (findMatches())
            {
                // New matches start another wave and input stays locked.
                removeMatched();
            }
            else
            {
                // Neu o lan combo cuoi, het move -> show win popup sau khi xu ly xong target
                if (moves <= 0)
                {
                    // With no moves left, target effects must finish before completion is judged.
                    yield return StartCoroutine(TargetManager.Instance.waitToFinishEffect());
                }
                //
                if (TargetManager.Instance.isCompleted())
                {
                    //
                    if ((state & State.WINNING) == 0)
                    {
                        // The bonus sound, character and confetti play only on the first
                        // completion, before WINNING is set at the end of this block.
                        SoundManager.Instance.playBonusTime();
                    }
                    //
                    yield return StartCoroutine(TargetManager.Instance.waitToFinishEffect());
                    //
                    if ((state & State.WINNING) == 0)
                    {
                        yield return new WaitForSeconds(1f);

                        if (GameManager.Instance.PlayingLevelType != LevelType.STAR_1)
                        {
                            MainCharacter mainCharacter = PoolBoss.Spawn("Main Character", new Vector2(0, 5.5f), Quaternion.identity, TargetManager.Instance.transform).GetComponent<MainCharacter>();
                            mainCharacter.appear();
                        }
                        //
                        PoolBoss.SpawnInPool("Confetti", new Vector2(0, 3.65f), Quaternion.identity);
                    }

                    // Bonus rounds go on while moves remain; on the first completion crushBonus
                    // runs even with no moves, detonating leftover specials or showing the win
                    // popup itself.
                    if (0 < moves || (state & State.WINNING) == 0)
                    {
                        // The win message appears once, only before WINNING is set and when none
                        // is already open, followed by a 2.5 s pause.
                        if (GameManager.Instance.GetPopupObject(PopupObjectType.WinMessagePopup) == null && (state & State.WINNING) == 0)
                        {
                            ShowWinMessagePopup();
                            yield return new WaitForSeconds(2.5f);
                        }

                        if (boughtMove == 0)
                        {
                            // moveLeft records the remaining moves before the bonus spends them,
                            // unless moves were bought.
                            moveLeft = moves;
                        }
                        crushBonus();
                    }
                    else
                    {
                        // A later completion with no moves left ends the level.
                        SoundManager.Instance.playLevelCompleted();
                        ShowWinPopup();
                    }
                    //
                    state |= State.WINNING;
                }
                else if (moves <= 0)
                {
                    //
                    TargetManager.Instance.processLose();
                    // Targets incomplete and no moves left: the level is lost.
                    SoundManager.Instance.playLevelFailed();
                    ShowOutOfMovePopup();
                }
                else if ((state & State.CONVEYORED) == 0)
                {
                    // The first settle after a player move steps the conveyors once; moveConveyor
                    // sets CONVEYORED and runs fillItems again, so the next settle reaches
                    // findMoves.
                    moveConveyor();
                    TutorialController.Instance.Show();
                }
                else
                {
                    // Otherwise the turn is over: findMoves unlocks input or reshuffles.
                    StartCoroutine(findMoves());
                }
            }

            yield return null;
        }

        public void gameOver()
        {
            bool success = false;
            // success reflects whether the targets are complete at the time of the call; remaining
            // moves go into moveLeft if there are any, and everything is logged as one analytics
            // event.
            if (TargetManager.Instance.isCompleted())
            {
                success = true;
            }

            if (moves > 0)
            {
                moveLeft = moves;
            }

            var logData = new Dictionary<string, object>()
            {
                { "Level" , GameManager.Instance.PlayingLevel},
                { "Success", success},
                { "Score", score},
                { "Move Left", moveLeft},
                { "Used Booster", usedBooster},
                { "Bought Moves", boughtMove},
                { "Life Count", GameManager.Instance.LifeCount},
                { "Play Count", playCounter}
            };
            AnalyticsManager.Instance.logGameover(logData);
        }

        private IEnumerator findMoves()
        {
            //
            if (!hintController.findMoves())
            {
                // With no possible move the board is shuffled after the no-match popup, and
                // fillItems then runs a fresh wave that crushes any runs the shuffle made and
                // settles back here; input stays locked throughout. If a move exists, input is
                // unlocked and the turn ends.
                SoundManager.Instance.playNomatch();
                ShowNoMatchesPopup();
                // comboCounter returns to 1, and fillItems raises it to 2 before any match
                // produced by the shuffle is crushed.
                comboCounter = 1;
                yield return new WaitForSeconds(2f);
                //shuffle items when no matches
                hintController.shuffle();
                yield return new WaitForSeconds(1f);
                StartCoroutine(fillItems());
                hintTime = 0f;
            }
            else
            {
                //
                unlockTouch();
            }
        }

        //
        //
        //
        private void moveConveyor()
        {
            // The flag is set first, so the fillItems started at the end settles into findMoves
            // instead of stepping again, even when there are no conveyors; after a step, fillItems
            // also waits 350 ms more before refilling.
            state |= State.CONVEYORED;
            //
            if (conveyorList.Count > 0)
            {
                //
                Item    item;
                Tile    tile;

                //
                List<Vector2Board>  conveyor;
                int c;
                int r2, c2;
                for (var i = 0; i < conveyorList.Count; i++)
                {
                    //
                    conveyor = conveyorList[i];
                    //
                    item    = items[conveyor[conveyor.Count - 1].r, conveyor[conveyor.Count - 1].c];
                    // Each chain rotates one cell forward: the last cell's item and tile wrap to
                    // the first cell and every other cell takes its predecessor's, e.g. chain A,
                    // B, C moves A's contents to B, B's to C and C's to A.
                    tile    = tiles[conveyor[conveyor.Count - 1].r, conveyor[conveyor.Count - 1].c];
                    for (c  = conveyor.Count - 1; c > 0; --c)
                    {
                        //
                        r2  = conveyor[c].r;
                        c2  = conveyor[c].c;
                        //
                        items[r2, c2]               = items[conveyor[c - 1].r, conveyor[c - 1].c];
                        if (items[r2, c2] != null)
                        {
                            // Items and tiles slide to their new cells over 0.6 s with
                            // conveyorEase; empty cells have no item to move.
                            items[r2, c2].transform.DOLocalMove(transformBoardPoint(r2, c2), 0.6f).SetEase(conveyorEase);
                        }
                        //
                        tiles[r2, c2]               = tiles[conveyor[c - 1].r, conveyor[c - 1].c];
                        //
                        tiles[r2, c2].transform.DOLocalMove(transformBoardPoint(r2, c2), 0.6f).SetEase(conveyorEase);
                    }
                    //
                    items[conveyor[0].r, conveyor[0].c]     = item;
                    if (items[conveyor[0].r, conveyor[0].c] != null)
                    {
                        items[conveyor[0].r, conveyor[0].c].transform.DOLocalMove(transformBoardPoint(conveyor[0].r, conveyor[0].c), 0.6f).SetEase(conveyorEase);
                    }
                    //
                    tiles[conveyor[0].r, conveyor[0].c]     = tile;
                    //
                    tiles[conveyor[0].r, conveyor[0].c].transform.DOLocalMove(transformBoardPoint(conveyor[0].r, conveyor[0].c), 0.6f).SetEase(conveyorEase);
                }
                //
                maxCrushingTime += 350;
            }
            //
            StartCoroutine(fillItems());
        }

        public void pause()
        {
            // PAUSED is part of LOCKED, so input and the hint timer stop until resume.
            state |= State.PAUSED;
        }

        public void resume()
        {
            state &= ~State.PAUSED;
        }

        public void doWin()
        {
            // WINNING makes fillItems skip the first-completion effects and messages.
            state |= State.WINNING;
        }

        public void doLose()
        {
            // Only sets the flag; nothing in this class reads LOSSING.
            state |= State.LOSSING;
        }
        //
        // Booster
        //

        public void addMoreMove(int moves)
        {
            // The parameter shadows the field; updateMove adds it to the field moves, and
            // findMoves then unlocks input if a move exists or reshuffles.
            boughtMove++;
            updateMove(moves);
            StartCoroutine(findMoves());
        }

        private void ShowOutOfMovePopup()
        {
            GameObject gameUI = Utility.FindGameUI();
            if (gameUI)
            {
                // Pooled popups are spawned under the game UI with scale set to one and local
                // position to zero before Show; the other popup helpers follow the same pattern.
                Transform popupObject = PoolBoss.Spawn("Out Of Move Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
                popupObject.GetComponent<RectTransform>().localScale = Vector3.one;
                popupObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
                popupObject.GetComponent<OutOfMovePopup>().Show();
            }
        }

        private void ShowTargetMessagePopup()
        {
            GameObject gameUI = Utility.FindGameUI();
            if (gameUI)
            {
                Transform popupObject = PoolBoss.Spawn("Target Message Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
                popupObject.GetComponent<RectTransform>().localScale = Vector3.one;
                popupObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
                popupObject.GetComponent<TargetMessagePopup>().Show();
            }
        }

        private void ShowWinMessagePopup()
        {
            GameObject gameUI = Utility.FindGameUI();
            if (gameUI)
            {
                Transform popupObject = PoolBoss.Spawn("Win Message Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
                popupObject.GetComponent<RectTransform>().localScale = Vector3.one;
                popupObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
                popupObject.GetComponent<WinMessagePopup>().Show();
            }
        }

        private void ShowWinPopup()
        {
            // An open win message popup is destroyed first so the final win popup replaces it.
            PopupObject popup = GameManager.Instance.GetPopupObject(PopupObjectType.WinMessagePopup);
            if (popup != null)
            {
                popup.Popup.DestroyPopup();
            }

            GameObject gameUI = Utility.FindGameUI();
            if (gameUI)
            {
                Transform popupObject = PoolBoss.Spawn("Win Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
                popupObject.GetComponent<RectTransform>().localScale = Vector3.one;
                popupObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
                popupObject.GetComponent<WinPopup>().Show();
            }
        }

        private void ShowNoMatchesPopup()
        {
            GameObject gameUI = Utility.FindGameUI();
            if (gameUI)
            {
                Transform popupObject = PoolBoss.Spawn("No Matches Popup", Vector3.zero, Quaternion.identity, gameUI.transform);
                popupObject.GetComponent<RectTransform>().localScale = Vector3.one;
                popupObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
                popupObject.GetComponent<NoMatchesPopup>().Show();
            }
        }

        private bool LockSwipe(Vector2Board p1, Vector2Board p2)
        {
            // Returns true to block the swipe. During a tutorial only the scripted pair of cells
            // is accepted, in either order (at level 17's step 3, any swipe from or to (4,4)).
            // Outside a tutorial nothing is blocked.
            bool result = true;
            // Items are looked up by the swipe cells but compared by their own stored r and c from
            // setPosition; a tutorial level and step not listed below leaves result true and
            // blocks every swipe while that step shows.
            if (TutorialController.Instance.showingTutorial == true)
            {
                Item item1 = items[p1.r, p1.c];
                Item item2 = items[p2.r, p2.c];

                int level = GameManager.Instance.PlayingLevel;
                int tutorialStep = TutorialController.Instance.step;

                // An accepted pair either hides TutorialController's current object or calls
                // SelfDisactive, depending on the step.
                if (level == 1 && tutorialStep == 3)
                {
                    if ((item1.r == 2 && item1.c == 4 && item2.r == 1 && item2.c == 4)
                        || (item1.r == 1 && item1.c == 4 && item2.r == 2 && item2.c == 4))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 2 && tutorialStep == 1)
                {
                    if ((item1.r == 4 && item1.c == 5 && item2.r == 3 && item2.c == 5)
                        || (item1.r == 3 && item1.c == 5 && item2.r == 4 && item2.c == 5))
                    {
                        result = false;
                        TutorialController.Instance.current.SetActive(false);
                    }
                }
                else if (level == 2 && tutorialStep == 2)
                {
                    if ((item1.r == 4 && item1.c == 5 && item2.r == 2 && item2.c == 5)
                        || (item1.r == 2 && item1.c == 5 && item2.r == 4 && item2.c == 5))
                    {
                        result = false;
                        TutorialController.Instance.current.SetActive(false);
                    }
                }
                else if (level == 2 && tutorialStep == 3)
                {
                    if ((item1.r == 2 && item1.c == 0 && item2.r == 2 && item2.c == 1)
                        || (item1.r == 2 && item1.c == 1 && item2.r == 2 && item2.c == 0))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 3 && tutorialStep == 1)
                {
                    if ((item1.r == 5 && item1.c == 0 && item2.r == 4 && item2.c == 0)
                        || (item1.r == 4 && item1.c == 0 && item2.r == 5 && item2.c == 0))
                    {
                        result = false;
                        TutorialController.Instance.current.SetActive(false);
                    }
                }
                else if (level == 3 && tutorialStep == 2)
                {
                    if ((item1.r == 3 && item1.c == 0 && item2.r == 2 && item2.c == 0)
                        || (item1.r == 2 && item1.c == 0 && item2.r == 3 && item2.c == 0))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 4 && tutorialStep == 1)
                {
                    if ((item1.r == 1 && item1.c == 8 && item2.r == 1 && item2.c == 7)
                        || (item1.r == 1 && item1.c == 7 && item2.r == 1 && item2.c == 8))
                    {
                        result = false;
                        TutorialController.Instance.current.SetActive(false);
                    }
                }
                else if (level == 4 && tutorialStep == 2)
                {
                    if ((item1.r == 2 && item1.c == 7 && item2.r == 1 && item2.c == 8)
                        || (item1.r == 1 && item1.c == 8 && item2.r == 2 && item2.c == 7))
                    {
                        result = false;
                        TutorialController.Instance.current.SetActive(false);
                    }
                }
                else if (level == 4 && tutorialStep == 3)
                {
                    if ((item1.r == 4 && item1.c == 0 && item2.r == 4 && item2.c == 1)
                        || (item1.r == 4 && item1.c == 1 && item2.r == 4 && item2.c == 0))
                    {
                        result = false;
                        TutorialController.Instance.current.SetActive(false);
                    }
                }
                else if (level == 4 && tutorialStep == 4)
                {
                    if ((item1.r == 3 && item1.c == 1 && item2.r == 2 && item2.c == 1)
                        || (item1.r == 2 && item1.c == 1 && item2.r == 3 && item2.c == 1))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 5 && tutorialStep == 1)
                {
                    if ((item1.r == 1 && item1.c == 3 && item2.r == 0 && item2.c == 3)
                        || (item1.r == 0 && item1.c == 3 && item2.r == 1 && item2.c == 3))
                    {
                        result = false;
                        TutorialController.Instance.current.SetActive(false);
                    }
                }
                else if (level == 5 && tutorialStep == 2)
                {
                    if ((item1.r == 1 && item1.c == 3 && item2.r == 0 && item2.c == 3)
                        || (item1.r == 0 && item1.c == 3 && item2.r == 1 && item2.c == 3))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 6 && tutorialStep == 3)
                {
                    if ((item1.r == 2 && item1.c == 2 && item2.r == 2 && item2.c == 3)
                        || (item1.r == 2 && item1.c == 3 && item2.r == 2 && item2.c == 2))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 7 && tutorialStep == 2)
                {
                    if ((item1.r == 2 && item1.c == 1 && item2.r == 2 && item2.c == 2)
                        || (item1.r == 2 && item1.c == 2 && item2.r == 2 && item2.c == 1))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 8 && tutorialStep == 2)
                {
                    if ((item1.r == 2 && item1.c == 3 && item2.r == 2 && item2.c == 4)
                        || (item1.r == 2 && item1.c == 4 && item2.r == 2 && item2.c == 3))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 9 && tutorialStep == 2)
                {
                    if ((item1.r == 5 && item1.c == 1 && item2.r == 5 && item2.c == 2)
                        || (item1.r == 5 && item1.c == 2 && item2.r == 5 && item2.c == 1))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 10 && tutorialStep == 2)
                {
                    if ((item1.r == 5 && item1.c == 2 && item2.r == 4 && item2.c == 2)
                        || (item1.r == 4 && item1.c == 2 && item2.r == 5 && item2.c == 2))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 11 && tutorialStep == 2)
                {
                    if ((item1.r == 6 && item1.c == 4 && item2.r == 5 && item2.c == 4)
                        || (item1.r == 5 && item1.c == 4 && item2.r == 6 && item2.c == 4))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 12 && tutorialStep == 1)
                {
                    if ((item1.r == 4 && item1.c == 4 && item2.r == 3 && item2.c == 4)
                        || (item1.r == 3 && item1.c == 4 && item2.r == 4 && item2.c == 4))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 13 && tutorialStep == 1)
                {
                    if ((item1.r == 8 && item1.c == 4 && item2.r == 8 && item2.c == 3)
                        || (item1.r == 8 && item1.c == 3 && item2.r == 8 && item2.c == 4))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 14 && tutorialStep == 1)
                {
                    if ((item1.r == 6 && item1.c == 4 && item2.r == 5 && item2.c == 4)
                        || (item1.r == 5 && item1.c == 4 && item2.r == 6 && item2.c == 4))
                    {
                        result = false;
                        TutorialController.Instance.current.SetActive(false);
                    }
                }
                else if (level == 14 && tutorialStep == 2)
                {
                    if ((item1.r == 4 && item1.c == 4 && item2.r == 3 && item2.c == 4)
                        || (item1.r == 3 && item1.c == 4 && item2.r == 4 && item2.c == 4))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
                else if (level == 17 && tutorialStep == 2)
                {
                    if ((item1.r == 4 && item1.c == 4 && item2.r == 3 && item2.c == 4)
                        || (item1.r == 3 && item1.c == 4 && item2.r == 4 && item2.c == 4))
                    {
                        result = false;
                        TutorialController.Instance.current.SetActive(false);
                    }
                }
                else if (level == 17 && tutorialStep == 3)
                {
                    if ((item1.r == 4 && item1.c == 4)
                        || (item2.r == 4 && item2.c == 4))
                    {
                        result = false;
                        TutorialController.Instance.SelfDisactive();
                    }
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Offsets crush uses for direct hits; their order only decides the order of the recursive
        /// neighbour crushes.
        /// </summary>
        private static readonly Vector2Board[] neighbour = {
                            new Vector2Board(1, 0),         // Top
                            new Vector2Board(0, -1),        // Left
                            new Vector2Board(-1, 0),        // Bottom
                            new Vector2Board(0, 1),         // Right
                        };
    }
}
