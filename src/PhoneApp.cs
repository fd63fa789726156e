/*
 * Adds a launcher icon to the in-game phone that opens a settings menu drawn inside the phone
 * screen, and falls back to Core.Overlay for good when building or opening the app fails. Tick
 * must be called regularly: it creates the icon, retrying until the phone is ready, and closes the
 * app when the phone is put away or its home button is clicked. Open builds the app once, shows
 * its own canvas and forces hidden ancestors visible, recording an undo action for each in
 * _restore. Close hides the canvas, replays those undo actions and turns the phone back to its
 * normal orientation and home screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using MDSAPI;
using MelonLoader;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MDSCross = MDSAPI.Unity.Cross;
using Phone = MDSAPI.UI.Phone;

namespace SCH1_StackLimitPlus.UI
{
    public class PhoneApp
    {
        /// <summary>
        /// Counts as open only after Build has created the root and canvas and the canvas is
        /// enabled, so Close and Refresh do nothing before the first successful Open.
        /// </summary>
        public bool IsOpen
        {
            get { return _root != null && _canvas != null && _canvas.enabled; }
        }

        /// <summary>
        /// The raycaster is enabled only while the app is shown and not locked, keeping click
        /// handling in step with Locked.
        /// </summary>
        private void SetVisible(bool on) { _canvas.enabled = on; _raycaster.enabled = on && !_locked; }

        bool _locked;

        public bool Locked
        {
            get { return _locked; }
            // Applies the raycaster rule at once if the canvas exists; before Build the value is
            // only stored, and SetVisible picks it up later.
            set { _locked = value; if (_raycaster != null && _canvas != null) _raycaster.enabled = _canvas.enabled && !value; }
        }

        /// <summary>
        /// Errors from Phone.PutAway are logged once instead of thrown, so the app is still hidden
        /// when putting the phone away fails.
        /// </summary>
        public void CloseWithPhone() { Close(); try { Phone.PutAway(); } catch (Exception ex) { Core.ErrorOnce("Closing the phone failed: " + ex.Message); } }
        readonly Func<MenuView, bool> _addTabs;
        readonly List<Action> _restore = new List<Action>();
        GameObject _icon;
        GameObject _root;
        MenuView _menu;
        /// <summary>
        /// Seconds left until the next icon attempt; it starts at zero, so the first Tick tries at
        /// once.
        /// </summary>
        float _retry;
        bool _loggedHierarchy;

        /// <summary>
        /// Never cleared once set, so every later Open goes straight to the overlay.
        /// </summary>
        bool _fallback;
        Collider _homeButton;
        Camera _phoneCamera;
        /// <summary>
        /// Static, so once AddExitHandler reports success no later Build of any instance registers
        /// again.
        /// </summary>
        static bool _exitRegistered;
        Canvas _canvas;
        GraphicRaycaster _raycaster;

        public PhoneApp(Func<MenuView, bool> addTabs) { _addTabs = addTabs; }

        public void Tick()
        {
            try
            {
                // Uses unscaled time so retries continue while the game is paused; while the icon
                // template or container is missing, CreateIcon returns without an icon and is
                // tried again every 2 seconds.
                if (_icon == null && (_retry -= Time.unscaledDeltaTime) <= 0f) { _retry = 2f; CreateIcon(); }
                if (!IsOpen) return;
                // Putting the phone away by any other means also closes the app, so its parent
                // overrides are undone.
                if (!Phone.IsOpen) Close();
                else if (Input.GetMouseButtonDown(0) && _homeButton != null && _phoneCamera != null
                    && _homeButton.Raycast(_phoneCamera.ScreenPointToRay(Input.mousePosition), out _, 100f))
                {
                    // A left click whose ray from the phone camera hits the home button collider
                    // within 100 units closes the app.
                    Close();
                }
            }
            catch (Exception ex) { Core.ErrorOnce("Phone app failed: " + ex.Message); }
        }

        public void Refresh() { if (IsOpen && _menu != null) _menu.Refresh(); }

        void CreateIcon()
        {
            GameObject template = Phone.AppIconPrefab;
            Transform parent = Phone.AppIconContainer;
            if (template == null || parent == null) return;

            // The icon is a clone of the phone's own icon prefab; the Label, Mask/Image and
            // Notifications children are looked up on that clone, and any that are missing are
            // skipped.
            _icon = UnityEngine.Object.Instantiate(template, parent);
            _icon.name = "StackLimitPlusIcon";
            if (!_loggedHierarchy)
            {
                _loggedHierarchy = true;
                // Logged only for the first icon, so the template's structure can be checked if
                // the child lookups stop matching.
                MelonLogger.Msg("[phone] app icon template: " + Describe(_icon.transform, 0));
            }

            Text labelText = _icon.transform.Find("Label")?.GetComponent<Text>();
            if (labelText != null) labelText.text = "StackLimit";
            Image image = _icon.transform.Find("Mask/Image")?.GetComponent<Image>();
            Sprite sprite = IconSprite();
            if (image != null && sprite != null) image.sprite = sprite;
            _icon.transform.Find("Notifications")?.gameObject.SetActive(false);
            if (labelText == null || image == null) Core.ErrorOnce("Phone app icon template changed; icon may look wrong.");
            _icon.transform.SetAsLastSibling();

            // The button is looked for on the icon itself first, then in its children.
            Button button = _icon.GetComponent<Button>() ?? _icon.GetComponentInChildren<Button>();
            if (button != null) UiFactory.Listen(button, Open);
            else Core.ErrorOnce("Phone app icon has no button.");
        }

        /// <summary>
        /// Builds a one-line dump of the form name[ComponentTypes]{child child}, recursing until
        /// depth 4, so the root and four levels below it are listed and anything deeper is cut off.
        /// </summary>
        static string Describe(Transform t, int depth)
        {
            string s = t.name + "[" + string.Join(",", t.GetComponents<Component>().Select(c => MDSCross.TypeName(c)).ToArray()) + "]";
            if (depth > 3 || t.childCount == 0) return s;
            string[] kids = new string[t.childCount];
            for (int i = 0; i < t.childCount; i++) kids[i] = Describe(t.GetChild(i), depth + 1);
            return s + "{" + string.Join(" ", kids) + "}";
        }

        void Open()
        {
            if (_fallback) { Core.Overlay.Open(null); return; }
            try
            {
                if (_root == null) Build();
                // Build returns early, leaving _root null, when the app area is missing, and that
                // switches to the overlay permanently.
                if (_root == null || _menu == null) { _fallback = true; Core.Overlay.Open(null); return; }

                // Close reverses these three phone calls with the opposite values.
                Phone.SetHorizontal(true);
                Phone.SetLookOffset(0.6f);
                Phone.SetHomeScreenOpen(false);
                SetVisible(true);
                _root.transform.SetAsLastSibling();
                // Runs after SetVisible and walks up from _root's parent, recording undo actions
                // that Close replays.
                RevealParents();

                Core.Catalog.Rescan();
                // Reopens the last shown tab by its title, or Items on the first open, after the
                // catalog is rescanned.
                _menu.Show(_menu.CurrentTitle ?? "Items");
            }
            catch (Exception ex)
            {
                Core.ErrorOnce("Opening the phone app failed, using the F6 window instead: " + ex.Message);
                // Undoes what was already done to the phone, its canvas and its parents.
                Close();
                _fallback = true;
                Core.Overlay.Open(null);
            }
        }

        public void Close()
        {
            // Returns early when the app is not open, so a second Close does not replay the undo
            // actions or reset the phone again.
            if (!IsOpen) return;
            SetVisible(false);
            RestoreParents();
            MDSAPI.Players.Controls.IsTyping = false;
            try { Phone.SetHorizontal(false); Phone.SetLookOffset(1f); Phone.SetHomeScreenOpen(true); }
            catch (Exception ex) { Core.ErrorOnce("Closing the phone app failed: " + ex.Message); }
        }

        /// <summary>
        /// Returns true only when it actually closed the app, so the exit press counts as handled
        /// only then.
        /// </summary>
        bool OnExit() { if (!IsOpen) return false; Close(); return true; }

        void Build()
        {
            // The holder is placed under app's parent with app's rect, and the background takes
            // screen's rect.
            if (!Phone.TryGetAppArea(out RectTransform app, out RectTransform screen))
            { Core.ErrorOnce("Phone app area not found."); return; }

            RectTransform holder = UiFactory.Node("StackLimitPlusApp", app.parent);
            CopyRect(app, holder);
            // A separate Canvas and GraphicRaycaster let the app be shown and clicked
            // independently of the phone; both start disabled, so nothing appears until Open.
            _canvas = holder.gameObject.AddComponent<Canvas>();
            _raycaster = holder.gameObject.AddComponent<GraphicRaycaster>();
            _canvas.enabled = _raycaster.enabled = false;

            RectTransform bg = UiFactory.Panel(holder, new Color(0.15f, 0.15f, 0.15f, 1f), false, "Screen").GetComponent<RectTransform>();
            CopyRect(screen, bg);
            _root = holder.gameObject;
            MelonLogger.Msg($"[phone] app placed under {app.parent.name}, screen {screen.rect.size}, layer {holder.gameObject.layer}");

            RectTransform scaled = UiFactory.Node("Scaled", bg);
            scaled.pivot = scaled.anchorMin = scaled.anchorMax = new Vector2(0.5f, 0.5f);
            scaled.sizeDelta = screen.rect.size / 2f;
            // The content is laid out at half the screen size and drawn at double scale, so it
            // still fills the screen; a 400 by 800 screen gives a 200 by 400 layout area.
            scaled.localScale = Vector3.one * 2f;

            // Passing Close lets the menu's own close control hide the app.
            _menu = new MenuView(scaled, true, Close);
            _addTabs(_menu);

            Component phone = Phone.Component;
            if (phone != null)
            {
                Phone.OnCloseApps(Close);
                // The first collider named Button anywhere under the phone, inactive ones
                // included, is taken as the home button.
                foreach (Collider collider in phone.GetComponentsInChildren<Collider>(true))
                {
                    if (collider.name != "Button") continue;
                    _homeButton = collider;
                    break;
                }
                // The camera is searched for on the phone and its parents; Tick's click test needs
                // both it and the collider.
                _phoneCamera = phone.GetComponentInParent<Camera>();
                if (_homeButton == null || _phoneCamera == null)
                    Core.ErrorOnce("Phone home button not found; use the X to close the StackLimit app.");
            }
            if (!_exitRegistered) _exitRegistered = MDSAPI.Players.Controls.AddExitHandler(OnExit, 10);
        }

        bool _loggedParents;

        void RevealParents()
        {
            // Undoes overrides left from any earlier open first, so the undo list never holds
            // stale entries.
            RestoreParents();
            Transform phone = Phone.Component?.transform;
            StringBuilder log = new StringBuilder("[phone] parents:");
            // Walks up to the phone's transform inclusive, or to the scene root when no phone
            // component is found, activating objects, enabling canvases and raising group alpha to
            // 1 at each level.
            for (Transform p = _root.transform.parent; p != null; p = p.parent)
            {
                GameObject go = p.gameObject;
                Canvas canvas = go.GetComponent<Canvas>();
                CanvasGroup group = go.GetComponent<CanvasGroup>();
                log.Append($" {go.name}(active={go.activeSelf}, canvas={(canvas is { } c ? c.enabled.ToString() : "-")}, alpha={group?.alpha.ToString() ?? "-"})");
                if (!go.activeSelf) { go.SetActive(true); _restore.Add(() => go.SetActive(false)); }
                if (canvas != null && !canvas.enabled) { canvas.enabled = true; _restore.Add(() => canvas.enabled = false); }
                // The old alpha is captured in a local, so each undo action restores that level's
                // own value.
                if (group != null && group.alpha < 1f) { float alpha = group.alpha; group.alpha = 1f; _restore.Add(() => group.alpha = alpha); }
                if (phone != null && p == phone) break;
            }
            if (!_loggedParents) { _loggedParents = true; MelonLogger.Msg(log.ToString()); }
        }

        void RestoreParents()
        {
            // Runs the undo actions in the order they were recorded and ignores failures, so the
            // remaining actions still run and the list is always cleared.
            foreach (Action restore in _restore) { try { restore(); } catch (Exception) { } }
            _restore.Clear();
        }

        /// <summary>
        /// Copies the local layout values only, so the target matches the source on screen when
        /// both sit under parents placed the same way.
        /// </summary>
        static void CopyRect(RectTransform from, RectTransform to)
        {
            to.anchorMin = from.anchorMin;
            to.anchorMax = from.anchorMax;
            to.pivot = from.pivot;
            to.anchoredPosition = from.anchoredPosition;
            to.sizeDelta = from.sizeDelta;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
        }

        static Sprite _sprite;

        /// <summary>
        /// Draws the icon once and caches it in a static field; on failure it returns null, and
        /// CreateIcon then keeps the template's picture.
        /// </summary>
        static Sprite IconSprite()
        {
            if (_sprite != null) return _sprite;
            try
            {
                const int S = 128, Pad = 26;
                Color steel = new Color(0.36f, 0.42f, 0.45f);
                Texture2D tex = new Texture2D(S, S, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
                for (int y = 0; y < S; y++) for (int x = 0; x < S; x++)
                {
                    // dx and dy are the distances outside the inner square from 26 to 102; only
                    // corner pixels, where both are positive, fade. Pixel (0,0) gives dx = dy =
                    // 25.5, a distance of about 36.06, and alpha clamp(26 - 36.06 + 0.5) = 0,
                    // while straight edges stay opaque.
                    float dx = Mathf.Max(0f, Mathf.Max(Pad - x - 0.5f, x + 0.5f - (S - Pad)));
                    float dy = Mathf.Max(0f, Mathf.Max(Pad - y - 0.5f, y + 0.5f - (S - Pad)));
                    float edge = dx > 0 && dy > 0 ? Mathf.Clamp01(Pad - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f) : 1f;
                    Color c = InCrate(x, y) ? Color.white : steel;
                    c.a = edge;
                    tex.SetPixel(x, y, c);
                }
                tex.Apply();
                _sprite = Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f), 100f);
                // Kept across scene loads so the cached sprite stays valid.
                UnityEngine.Object.DontDestroyOnLoad(tex);
                UnityEngine.Object.DontDestroyOnLoad(_sprite);
            }
            catch (Exception ex) { Core.ErrorOnce("Phone icon could not be drawn: " + ex.Message); }
            return _sprite;
        }

        /// <summary>
        /// Three 36-pixel squares: two side by side at the bottom, from x 26 to 61 and from x 66 to
        /// 101, and one centred above them, from y 64 to 99.
        /// </summary>
        static bool InCrate(int x, int y)
        {
            if (Crate(x, y, 26, 24)) return true;
            if (Crate(x, y, 66, 24)) return true;
            return Crate(x, y, 46, 64);
        }

        static bool Crate(int x, int y, int left, int bottom)
        {
            if (x < left || x >= left + 36 || y < bottom || y >= bottom + 36) return false;
            // Cuts a 4-pixel steel band, 12 to 9 pixels below each square's top and inset from its
            // sides; for the square at (26,24) this is rows 48 to 51 and columns 30 to 57.
            bool lip = y >= bottom + 36 - 12 && y < bottom + 36 - 8 && x > left + 3 && x < left + 36 - 4;
            return !lip;
        }
    }
}
