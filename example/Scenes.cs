// The host's scenes and popup prefabs, built as plain GameObjects with the components and the
// inspector references the scripts read. Art is blank placeholders.
using System.Collections.Generic;
using Rainbow;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Register stores the builders for the three non-gameplay scenes and registers the popups used
/// outside gameplay. It must run before any of these names is loaded or spawned.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Player.RegisterScene("Load Scene", BuildLoadScene);
        Player.RegisterScene("Main Scene", BuildMainScene);
        Player.RegisterScene("Loading Scene", BuildLoadingScene);
        // The Level Target Popup gets a level text, three star images and a Play button; Popup
        // then adds its Close Button after this builder has run.
        Popup<LevelTargetPopup>("Level Target Popup", (p, go) =>
        {
            p.LevelText = Tmp("Level Text", go.transform, string.Empty);
            p.StarImages = Stars(go.transform);
            Button("Play Button", go.transform, p.PlayButtonOnClick);
        });
        Popup<AskForLifePopup>("Ask For Life Popup", null);
        Popup<ConnectingFacebookPopup>("Connecting Facebook Popup", null);
        Popup<ConnectSuccessPopup>("Connect Success Popup", null);
        Popup<ConnectionFailedPopup>("Connection Failed Popup", null);
        // Only its two choices answer it: it has no close button.
        Popup<FirebaseSnapshotUiWarningPopup>("Firebase Snapshot Ui Warning Popup", (p, go) =>
        {
            Button("Keep Cloud Button", go.transform, p.KeepCloudButtonOnClick);
            Button("Keep Device Button", go.transform, p.KeepDeviceButtonOnClick);
        }, false);
    }

    // A popup prefab registered with PoolBoss under its name, with a close button unless told not.
    public static void Popup<T>(string name, System.Action<T, GameObject> build, bool closeButton = true) where T : Popup
    {
        // The root gets a RectTransform and the T component, then build runs. Because the Close
        // Button check comes after build, a builder that already made a direct child named "Close
        // Button" keeps the default one from being added.
        var prefab = Player.NewPrefab(name, typeof(RectTransform));
        var popup = prefab.AddComponent<T>();
        build?.Invoke(popup, prefab);
        if (closeButton && prefab.transform.Find("Close Button") == null)
        {
            Button("Close Button", prefab.transform, popup.CloseButtonOnClick);
        }
        // The pool key is the same string as the prefab name, so a popup is spawned under the name
        // it was registered with.
        Player.RegisterPoolItem(name, prefab.transform);
    }

    public static GameObject Ui(string name, Transform parent)
    {
        // The RectTransform is added when the object is created. With a null parent the object
        // stays at the root, as each scene's Canvas does.
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            // worldPositionStays false keeps the child's local position, rotation and scale as
            // they are instead of adjusting them to keep the world pose.
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    public static TextMeshProUGUI Tmp(string name, Transform parent, string text)
    {
        var tmp = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        return tmp;
    }

    public static Button Button(string name, Transform parent, UnityAction onClick)
    {
        var go = Ui(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        // Host.Click finds the button by the name given here and invokes this listener.
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// The stars are named "1 Star" to "3 Star" and returned in that order, so index 0 is the first
    /// star; Host.Show counts stars from this order.
    /// </summary>
    public static List<RawImage> Stars(Transform parent)
    {
        var stars = new List<RawImage>();
        for (var i = 1; i <= 3; i++)
        {
            stars.Add(Ui(i + " Star", parent).AddComponent<RawImage>());
        }
        return stars;
    }

    public static Camera Camera()
    {
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        // An orthographic size of 9.6 is half the view height, so the camera shows 19.2 units
        // vertically; at z = -10 it looks along +z at objects placed near z = 0.
        camera.orthographicSize = 9.6f;
        camera.transform.position = new Vector3(0, 0, -10);
        return camera;
    }

    private static void BuildLoadScene()
    {
        Camera();
        var canvas = Ui("Canvas", null);
        var status = Ui("Status Text", canvas.transform).AddComponent<Text>();
        // LoadSceneManager.StatusText is set to the Status Text under this scene's Canvas.
        new GameObject("Load Scene Manager").AddComponent<LoadSceneManager>().StatusText = status;
    }

    private static void BuildLoadingScene()
    {
        Camera();
        var canvas = Ui("Canvas", null);
        Ui("Loading Text", canvas.transform).AddComponent<Text>().text = "Loading...";
        new GameObject("Loading Scene Manager").AddComponent<LoadingSceneManager>();
    }

    private static List<Sprite> LevelSprites(string type)
    {
        // Three sprites for each level type, in the order Active, Complete, Lock, named for
        // example "Order Active".
        return new List<Sprite> { new Sprite(type + " Active", 100, 100), new Sprite(type + " Complete", 100, 100), new Sprite(type + " Lock", 100, 100) };
    }

    // The map: ten level buttons (the first child is level 10) and the lives panel.
    private static void BuildMainScene()
    {
        // Each level object is both the Button and the LevelUiManager, and its own GameObject is
        // stored in ui.Button.
        Camera();
        var canvas = Ui("Canvas", null);
        var map = Ui("Map", canvas.transform);
        for (var level = 10; level >= 1; level--)
        {
            var go = Ui("Level " + level, map.transform);
            go.AddComponent<Image>();
            var ui = go.AddComponent<LevelUiManager>();
            // A click on the level object goes to that object's LevelUiManager.LevelButtonOnClick.
            go.AddComponent<Button>().onClick.AddListener(ui.LevelButtonOnClick);
            ui.Button = go;
            ui.LevelTextMeshPro = Tmp("Level " + level + " Text", go.transform, string.Empty);
            ui.StarImages = Stars(go.transform);
            ui.OrderSprites = LevelSprites("Order");
            ui.ChocolateSprites = LevelSprites("Chocolate");
            ui.IceCreamSprites = LevelSprites("IceCream");
            ui.FightingSprites = LevelSprites("Fighting");
            ui.Avatar = Ui("Avatar", go.transform);
            ui.ProfileImage = Ui("Profile Image", ui.Avatar.transform).AddComponent<RawImage>();
            // The avatar starts hidden; Host.Show adds ", avatar" to a level only while this
            // object is activeSelf.
            ui.Avatar.SetActive(false);
        }
        // The lives panel carries the LifeManager, its count and time texts, an Ask For Life
        // button wired to the panel's own handler, and the unlimited-life image.
        var lives = Ui("Lives", canvas.transform).AddComponent<LifeManager>();
        lives.LifeCountTextMeshPro = Tmp("Life Count", lives.transform, string.Empty);
        lives.LifeTimeTextMeshPro = Tmp("Life Time", lives.transform, string.Empty);
        lives.AskForLifeButton = Button("Ask For Life Button", lives.transform, lives.AskForLifeButtonOnClick);
        lives.LifeUnlimitedImage = Ui("Life Unlimited Image", lives.transform).AddComponent<RawImage>();
        new GameObject("Map Scene Manager").AddComponent<MapSceneManager>();
    }
}
