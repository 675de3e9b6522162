// The host's "Gameplay" scene: the Board with its prefabs and inspector references, the backdrop,
// the game UI, the level's managers, and the pooled popups and effects. Art is blank placeholders.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using dortatia;

/// <summary>
/// Register runs once at setup and fills the static prefab fields. Build is registered as the
/// "Gameplay" scene builder and reads those fields each time the scene is built, so Register has to
/// run before that scene loads; Host.Setup calls it before any scene is loaded.
/// </summary>
public static class GameplayScene
{
    /// <summary>
    /// Created by Register and handed to every Board that Build makes, so Build would assign null
    /// references if Register had not run.
    /// </summary>
    private static Transform mItemPrefab, mTilePrefab, mCellPrefab;
    private static GameObject[] mHiddenPrefabs;

    public static void Register()
    {
        // Only the builder is stored here; Build runs later, when "Gameplay" is loaded.
        Player.RegisterScene("Gameplay", Build);
        mItemPrefab = Prefab<Item>("Item", 116).transform;
        mTilePrefab = Prefab<Tile>("Tile", 0).transform;
        // The honey sprite is a child object of the tile prefab, and the prefab's Tile.honeyObject
        // is set to point at that child.
        var honey = new GameObject("Honey");
        honey.transform.SetParent(mTilePrefab, false);
        honey.AddComponent<SpriteRenderer>().sprite = new Sprite("Honey", 116, 116);
        mTilePrefab.GetComponent<Tile>().honeyObject = honey;
        // The cell prefab is a Border with two 116-pixel sprites, a light one and a dark one.
        var cell = Prefab<Border>("Cell", 116);
        cell.sprites = new[] { new Sprite("Light Cell", 116, 116), new Sprite("Dark Cell", 116, 116) };
        mCellPrefab = cell.transform;
        // Three hidden-item prefabs named "Hidden 1" to "Hidden 3", all with 116-pixel sprites;
        // Build later hands this same array to Configuration.hiddenItems.
        mHiddenPrefabs = new GameObject[3];
        for (var i = 0; i < 3; i++)
        {
            mHiddenPrefabs[i] = Prefab<SpriteRenderer>("Hidden " + (i + 1), 116).gameObject;
        }
        // Each effect gets a SpriteRenderer with no sprite (pixels 0) and is registered as a pool
        // item under the same name as its prefab.
        foreach (var name in new[] { "Striped Horz Effect", "Striped Vert Effect", "Wrapped Explosion Effect", "CrossWise Explosion Effect", "Confetti" })
        {
            Player.RegisterPoolItem(name, Prefab<SpriteRenderer>(name, 0).transform);
        }
        Player.RegisterPoolItem("Rocket", Prefab<Rocket>("Rocket", 0).transform);
        Player.RegisterPoolItem("Special Color", Prefab<SpecialColor>("Special Color", 0).transform);
        Player.RegisterPoolItem("Lightning Bolt", Prefab<LightningBolt>("Lightning Bolt", 0).transform);
        Player.RegisterPoolItem("Main Character", Prefab<MainCharacter>("Main Character", 0).transform);
        // The popups used during play. Out Of Move and Win get one extra button each, and every
        // one of them also gets a Close Button from Scenes.Popup, because closeButton defaults to
        // true.
        Scenes.Popup<OutOfMovePopup>("Out Of Move Popup", (p, go) => Scenes.Button("Add Moves Button", go.transform, p.AddMovesButtonOnClick));
        Scenes.Popup<TargetMessagePopup>("Target Message Popup", null);
        Scenes.Popup<WinMessagePopup>("Win Message Popup", null);
        Scenes.Popup<WinPopup>("Win Popup", (p, go) => Scenes.Button("Continue Button", go.transform, p.ContinueButtonOnClick));
        Scenes.Popup<NoMatchesPopup>("No Matches Popup", null);
    }

    // A prefab with a component and a sprite of that many pixels (none when 0).
    private static T Prefab<T>(string name, int pixels) where T : Component
    {
        // A SpriteRenderer or a T that is already on the prefab is reused; otherwise one is added.
        // When T is SpriteRenderer, the check below returns the renderer from the next line, so
        // Prefab<SpriteRenderer>("Hidden 1", 116) leaves one renderer with a 116x116 sprite.
        var prefab = Player.NewPrefab(name);
        var renderer = prefab.GetComponent<SpriteRenderer>() ?? prefab.AddComponent<SpriteRenderer>();
        if (pixels > 0)
        {
            renderer.sprite = new Sprite(name, pixels, pixels);
        }
        return prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
    }

    /// <summary>
    /// Builds the camera, the backdrop, the UI, the managers and the Board, wiring each inspector
    /// reference from the objects made here and the prefabs kept by Register.
    /// </summary>
    private static void Build()
    {
        Scenes.Camera();
        var backdrop = new GameObject("Backdrop");
        // This "Board" is only the backdrop child that holds the 1080x1920 art; the object that
        // carries the Board component is created further down under the same name.
        var boardBack = new GameObject("Board");
        boardBack.transform.SetParent(backdrop.transform, false);
        boardBack.AddComponent<SpriteRenderer>().sprite = new Sprite("Board Backdrop", 1080, 1920);
        var header = new GameObject("Header");
        header.transform.SetParent(backdrop.transform, false);
        header.AddComponent<SpriteRenderer>();

        // Game UI has no parent; Screen Overlay, the target and score texts, the buttons, the
        // stars and the tutorial steps all hang under it.
        var gameUI = Scenes.Ui("Game UI", null);
        Scenes.Ui("Screen Overlay", gameUI.transform);

        var managers = new GameObject("Level Managers");
        // Every built scene receives the same static array that Register created.
        managers.AddComponent<Configuration>().hiddenItems = mHiddenPrefabs;
        managers.AddComponent<LevelLoader>();
        managers.AddComponent<TargetManager>().targetTexts = new List<TextMeshProUGUI> { Scenes.Tmp("Target 1 Text", gameUI.transform, string.Empty), Scenes.Tmp("Target 2 Text", gameUI.transform, string.Empty) };
        var booster = managers.AddComponent<BoosterManager>();
        Scenes.Button("Hammer Button", gameUI.transform, booster.HammerButtonOnClick);
        // EffectManager sits on its own "Effects" object, not on "Level Managers".
        new GameObject("Effects").AddComponent<EffectManager>();
        var tutorial = managers.AddComponent<TutorialController>();
        // Makes three steps, each a UI object with a "Step n" Text and a button named "Tutorial"
        // wired to the same handler, added to tutorial.steps in order 1 to 3. Host's click command
        // takes the first active button with the given name, so it cannot tell these three buttons
        // apart.
        for (var i = 1; i <= 3; i++)
        {
            var step = Scenes.Ui("Tutorial Step " + i, gameUI.transform);
            step.AddComponent<Text>().text = "Step " + i;
            Scenes.Button("Tutorial", step.transform, tutorial.TutorialButtonOnClick);
            tutorial.steps.Add(step);
        }

        // The Board root has two children: Items, whose transform becomes itemLayerMask, and Mask,
        // whose SpriteMask becomes spriteMask.
        var go = new GameObject("Board");
        var items = new GameObject("Items");
        items.transform.SetParent(go.transform, false);
        var mask = new GameObject("Mask");
        mask.transform.SetParent(go.transform, false);
        mask.AddComponent<MeshFilter>();
        mask.AddComponent<SpriteRenderer>();
        var board = go.AddComponent<Board>();
        board.itemPrefab = mItemPrefab;
        board.tilePrefab = mTilePrefab;
        board.cellPrefab = mCellPrefab;
        board.combinationsController = go.AddComponent<SpecialCombinations>();
        board.hintController = go.AddComponent<Hint>();
        board.moveText = Scenes.Tmp("Moves Text", gameUI.transform, string.Empty);
        board.scoreText = Scenes.Tmp("Score Text", gameUI.transform, string.Empty);
        board.spriteMask = mask.AddComponent<SpriteMask>();
        board.star1 = Scenes.Ui("Star 1", gameUI.transform).AddComponent<Image>();
        board.star2 = Scenes.Ui("Star 2", gameUI.transform).AddComponent<Image>();
        board.star3 = Scenes.Ui("Star 3", gameUI.transform).AddComponent<Image>();
        board.starBar = Scenes.Ui("Star Bar", gameUI.transform).AddComponent<Slider>();
        // One header sprite for each index 0 to 5, named by casting the index to
        // Rainbow.LevelType, which has six values (None to STAR_1); for example, index 3 gives
        // "Header IceCream".
        board.headerBackground = new Sprite[6];
        for (var i = 0; i < 6; i++)
        {
            board.headerBackground[i] = new Sprite("Header " + (Rainbow.LevelType)i, 1080, 400);
        }
        board.activeStar = new Sprite("Active Star", 64, 64);
        board.itemLayerMask = items.transform;
        // EaseInOut(0, 0, 1, 1) rises from 0 at time 0 to 1 at time 1.
        board.conveyorEase = AnimationCurve.EaseInOut(0, 0, 1, 1);
        Scenes.Button("Pause Button", gameUI.transform, board.pause);
        Scenes.Button("Resume Button", gameUI.transform, board.resume);
    }
}
