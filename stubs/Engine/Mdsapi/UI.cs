// Stand-in for MDSAPI.UI: the game's HUD (the interaction prompt shown while the player looks at
// something, the quest list) and the phone (home screen with app icons, app area, home button
// under the phone camera). Built by World.Load("Main") from Unity UI stand-ins; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppTMPro;
using MDSAPI.Players;
using MDSAPI.World;
using UnityEngine;
using UnityEngine.UI;

namespace MDSAPI.UI
{
    /// <summary>The game's script on its prompt; only its name matters to callers.</summary>
    public class InputPromptsItemUI : MonoBehaviour { }

    /// <summary>The phone's own component, on the phone object under the phone camera.</summary>
    public class PhoneDevice : MonoBehaviour { }

    /// <summary>The HUD canvas and the small builders the game's UI here is made with.</summary>
    static class Hud
    {
        internal static Transform QuestList;

        internal static T Live<T>(T o) where T : UnityEngine.Object => o != null ? o : null;

        internal static RectTransform Node(string name, Transform parent)
        {
            var rt = new GameObject(name).AddComponent<RectTransform>();
            if (parent != null) rt.SetParent(parent, false);
            return rt;
        }

        internal static RectTransform Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            return rt;
        }

        internal static RectTransform Place(RectTransform rt, Vector2 anchor, Vector2 position, Vector2 size)
        {
            rt.anchorMin = rt.anchorMax = rt.pivot = anchor;
            rt.anchoredPosition = position;
            rt.sizeDelta = size;
            return rt;
        }

        internal static TextMeshProUGUI Text(Transform parent, string name, string text, float size = 18f)
        {
            var t = Node(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.color = Color.white;
            t.raycastTarget = false;
            return t;
        }

        internal static Image Image(Transform parent, string name, Color color)
        {
            var image = Node(name, parent).gameObject.AddComponent<Image>();
            image.color = color;
            return image;
        }

        /// <summary>A screen-space canvas scaled from a 1080-high reference, taking clicks.</summary>
        internal static RectTransform Canvas(string name, int order, Transform parent = null)
        {
            RectTransform rt = Node(name, parent);
            var canvas = rt.gameObject.AddComponent<UnityEngine.Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = order;
            var scaler = rt.gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 1f;
            rt.gameObject.AddComponent<GraphicRaycaster>();
            return rt;
        }

        internal static void Build()
        {
            RectTransform hud = Canvas("HUD", 10);
            RectTransform prompts = Place(Node("Prompts", hud), new Vector2(0.5f, 0.5f), new Vector2(0, -120), new Vector2(400, 200));
            prompts.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 4;
            InteractionPrompt.Build(prompts);
            QuestList = Place(Node("QuestList", hud), new Vector2(0, 1), new Vector2(24, -200), new Vector2(360, 300));
            QuestList.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 6;
        }
    }

    public static class InteractionPrompt
    {
        static RectTransform _container;
        static TextMeshProUGUI _message, _key;

        /// <summary>The game's prompt: active, with its message, while the player looks at something.</summary>
        public static RectTransform Container => Hud.Live(_container);
        public static Transform MessageText => _message != null ? _message.transform : null;
        public static Transform KeyText => _key != null ? _key.transform : null;
        public static Color DefaultMessageColor => new Color(0.92f, 0.92f, 0.92f, 1f);

        internal static void Build(Transform parent)
        {
            _container = Hud.Node("InteractionPrompt", parent);
            _container.sizeDelta = new Vector2(300, 40);
            var row = _container.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = 8;
            _container.gameObject.AddComponent<InputPromptsItemUI>();
            RectTransform box = Hud.Node("PromptImage1", _container);
            box.sizeDelta = new Vector2(40, 40);
            Hud.Stretch(Hud.Image(box, "Backdrop", new Color(0.1f, 0.1f, 0.1f, 0.8f)).rectTransform);
            Hud.Stretch(Hud.Image(box, "Image", Color.white).rectTransform).gameObject.SetActive(false);
            _key = Hud.Text(box, "SpriteLabel", "E");
            Hud.Stretch(_key.rectTransform);
            _message = Hud.Text(_container, "Label", "");
            _message.color = DefaultMessageColor;
            _container.gameObject.SetActive(false);
        }

        internal static void Tick(Entity looked)
        {
            if (Container == null) return;
            bool shown = looked != null && Controls.LookEnabled;
            if (shown && _message != null)
                _message.text = looked is NPCInventory ? "Talk"
                    : looked is StorageEntity || looked is LandVehicle || looked is DeliveryVehicle || looked is CashCase ? "Open" : "Use";
            if (_container.gameObject.activeSelf != shown) _container.gameObject.SetActive(shown);
        }
    }

    /// <summary>An entry in the HUD's quest list: a title and one line with a tick box.</summary>
    public class HudQuest
    {
        static readonly List<HudQuest> _live = new List<HudQuest>();
        readonly TextMeshProUGUI _check;
        readonly GameObject _root;
        float _removeAt = -1f;

        public GameObject Root => Hud.Live(_root);

        HudQuest(string title, string line)
        {
            RectTransform quest = Hud.Node("Quest", Hud.QuestList);
            quest.gameObject.AddComponent<VerticalLayoutGroup>();
            _root = quest.gameObject;
            Hud.Text(quest, "Title", title, 16f).fontStyle = FontStyles.Bold;
            RectTransform entry = Hud.Node("Entry", quest);
            entry.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 6;
            _check = Hud.Text(entry, "Check", "☐", 14f);
            Hud.Text(entry, "Text", line, 14f);
        }

        /// <summary>Null while no HUD is loaded.</summary>
        public static HudQuest Show(string title, string line)
        {
            if (Hud.QuestList == null) return null;
            var quest = new HudQuest(title, line);
            _live.Add(quest);
            return quest;
        }

        /// <summary>Ticks the box, and removes the entry after delay seconds of unscaled time.</summary>
        public void Complete(float delay)
        {
            if (_check != null) _check.text = "☑";
            _removeAt = Time.unscaledTime + delay;
        }

        public void Remove()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root);
            _live.Remove(this);
        }

        internal static void Tick()
        {
            foreach (HudQuest q in _live.ToList())
                if (q.Root == null || (q._removeAt >= 0 && Time.unscaledTime >= q._removeAt)) q.Remove();
        }
    }

    public static class Phone
    {
        static readonly string[] GameApps = { "Messages", "Contacts", "Map", "Products" };
        static readonly List<Action> _onCloseApps = new List<Action>();
        static GameObject _phone, _home, _prefab;
        static RectTransform _icons, _app, _screen;
        static PhoneDevice _device;
        static BoxCollider _homeButton;
        static Camera _camera;

        public static bool IsOpen => _phone != null && _phone.activeSelf;
        public static GameObject AppIconPrefab => Hud.Live(_prefab);
        public static Transform AppIconContainer => Hud.Live(_icons);
        public static Component Component => Hud.Live(_device);

        // host: how the mod last set the phone (shown by the start's `world`).
        public static bool Horizontal { get; private set; }
        // host:
        public static float LookOffset { get; private set; } = 1f;
        // host:
        public static bool HomeScreenOpen => _home != null && _home.activeSelf;
        // host: where the home button is on screen, in pixels.
        public static Rect HomeButtonRect => _homeButton != null ? _homeButton.ScreenRect : Rect.zero;

        public static void SetHorizontal(bool horizontal) => Horizontal = horizontal;
        public static void SetLookOffset(float offset) => LookOffset = offset;
        public static void SetHomeScreenOpen(bool open) { if (_home != null) _home.SetActive(open); }

        public static bool TryGetAppArea(out RectTransform app, out RectTransform screen)
        {
            app = Hud.Live(_app);
            screen = Hud.Live(_screen);
            return app != null && screen != null;
        }

        /// <summary>Called whenever the game closes its apps: the home button, or the phone put away.</summary>
        public static void OnCloseApps(Action onClose) => _onCloseApps.Add(onClose);

        public static void PutAway()
        {
            if (!IsOpen) return;
            CloseApps();
            _phone.SetActive(false);
        }

        // host: takes the phone out, on its home screen.
        public static void Open()
        {
            if (_phone == null) throw new InvalidOperationException("there is no phone before Main loads");
            _phone.SetActive(true);
        }

        internal static void Tick()
        {
            if (IsOpen && Input.GetMouseButtonDown(0) && _homeButton != null && _camera != null
                && _homeButton.Raycast(_camera.ScreenPointToRay(Input.mousePosition), out _, 100f))
                CloseApps();
        }

        static void CloseApps()
        {
            foreach (Action a in _onCloseApps.ToList()) a();
            Horizontal = false;
            LookOffset = 1f;
            SetHomeScreenOpen(true);
        }

        internal static void Build()
        {
            _onCloseApps.Clear();
            Horizontal = false;
            LookOffset = 1f;
            var cameraObject = new GameObject("PhoneCamera");
            _camera = cameraObject.AddComponent<Camera>();
            _phone = new GameObject("Phone");
            _phone.transform.SetParent(cameraObject.transform, false);
            _device = _phone.AddComponent<PhoneDevice>();
            var button = new GameObject("Button");
            button.transform.SetParent(_phone.transform, false);
            _homeButton = button.AddComponent<BoxCollider>();
            // The home button's hit area is set here as a rectangle in screen pixels. Unity's
            // BoxCollider has no such property: a real collider is hit in world space by its
            // center and size.
            _homeButton.ScreenRect = new Rect(Screen.width * 0.75f - 60, 20, 120, 40);

            RectTransform canvas = Hud.Canvas("PhoneCanvas", 100, _phone.transform);
            _screen = Hud.Place(Hud.Image(canvas, "Screen", new Color(0.05f, 0.05f, 0.05f, 1f)).rectTransform,
                new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1200, 800));
            _home = Hud.Stretch(Hud.Node("HomeScreen", _screen)).gameObject;
            _icons = Hud.Stretch(Hud.Node("AppIcons", _home.transform));
            var grid = _icons.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(120, 140);
            grid.spacing = new Vector2(20, 20);
            _app = Hud.Stretch(Hud.Node("AppArea", _screen));

            // A prefab is no scene object: its template sits active under an inactive holder.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            _prefab = BuildIcon(prefabs.transform);
            foreach (string app in GameApps)
            {
                GameObject icon = UnityEngine.Object.Instantiate(_prefab, _icons);
                icon.name = app;
                icon.transform.Find("Label").GetComponent<Text>().text = app;
            }
            _phone.SetActive(false);
        }

        static GameObject BuildIcon(Transform parent)
        {
            RectTransform icon = Hud.Node("AppIcon", parent);
            icon.sizeDelta = new Vector2(120, 140);
            var image = icon.gameObject.AddComponent<Image>();
            image.color = new Color(1, 1, 1, 0);
            icon.gameObject.AddComponent<Button>().targetGraphic = image;
            RectTransform mask = Hud.Place(Hud.Node("Mask", icon), new Vector2(0.5f, 1f), new Vector2(0, -10), new Vector2(96, 96));
            mask.gameObject.AddComponent<Mask>();
            Hud.Stretch(Hud.Image(mask, "Image", new Color(0.3f, 0.5f, 0.8f, 1f)).rectTransform);
            var label = Hud.Place(Hud.Node("Label", icon), new Vector2(0.5f, 0f), Vector2.zero, new Vector2(120, 30))
                .gameObject.AddComponent<Text>();
            label.text = "App";
            Hud.Place(Hud.Image(icon, "Notifications", new Color(0.9f, 0.2f, 0.2f, 1f)).rectTransform,
                new Vector2(1f, 1f), new Vector2(-8, -8), new Vector2(24, 24));
            return icon.gameObject;
        }
    }
}
