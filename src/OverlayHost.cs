/*
 * Creates the menu's overlay canvas lazily on the first Open and keeps it for later opens. It
 * hides the canvas by disabling the Canvas and GraphicRaycaster rather than destroying it.
 * InputBlocker.Block and Unblock are called only on the closed-to-open and open-to-closed
 * transitions. Tick must run every frame: it advances the tutorial's quest tracking even while
 * closed and, while open, handles Escape, header dragging and grip resizing in canvas units. A
 * finished resize is saved to Core.Settings, and Build reads the saved size back when it creates
 * the window.
 */
using System;
using SCH1_StackLimitPlus.Game;
using MDSAPI.Players;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Controls = MDSAPI.Players.Controls;

namespace SCH1_StackLimitPlus.UI;

/// <summary>
/// The menu's window: a draggable, resizable overlay canvas that hosts the menu
/// and its tutorial.
/// </summary>
public class OverlayHost
{
    /// <summary>
    /// Used when no window size has been saved.
    /// </summary>
    private const float DefaultWidth = 780f, DefaultHeight = 520f;
    private const float GripSize = 20f;

    private readonly Func<MenuView, bool> _addTabs;
    private GameObject _canvas;
    private MenuView _menu;
    private Tutorial _tutorial;
    private RectTransform _window, _grip;
    /// <summary>
    /// All in canvas units: the window-to-mouse offset while dragging, and the mouse position and
    /// window size at the moment a resize began.
    /// </summary>
    private Vector2 _dragOffset, _resizeStartMouse, _resizeStartSize;
    private bool _dragging, _resizing;

    /// <summary>
    /// Toggling both components hides the menu and stops it taking clicks, while the built
    /// hierarchy stays for the next open.
    /// </summary>
    private void SetVisible(bool on)
    {
        _canvas.GetComponent<Canvas>().enabled = on;
        _canvas.GetComponent<GraphicRaycaster>().enabled = on;
    }

    /// <summary>
    /// False before the first successful Build as well as while hidden.
    /// </summary>
    public bool IsOpen => _canvas != null && _canvas.GetComponent<Canvas>().enabled;
    public MenuView Menu => _menu;

    public OverlayHost(Func<MenuView, bool> addTabs) => _addTabs = addTabs;

    public void Open(string tab)
    {
        if (_canvas == null) Build();
        // After a failed Build both fields are null, so this Open does nothing and the next one
        // tries to build again.
        if (_canvas == null || _menu == null) return;
        // Input is blocked only on the transition from closed to open, so repeated Open calls
        // don't block twice.
        if (!IsOpen) { SetVisible(true); InputBlocker.Block(); }
        // With no tab given the menu stays on the shown tab, falling back to Items on the first
        // open.
        _menu.Show(tab ?? _menu.CurrentTitle ?? "Items");
        // A guide paused for a quest resumes; otherwise the tutorial runs on every
        // open until it has been completed.
        if (_tutorial == null) return;
        if (_tutorial.WaitingForQuest) _tutorial.ResumeAfterQuest();
        else if (!Core.Settings.HasTutorialCompleted && !_tutorial.Running) _tutorial.Start(null);
    }

    public void EndTutorial() => _tutorial?.Finish();

    /// <summary>The header's "?": pop the guide open on that tab's page.</summary>
    public void StartTutorial(string page = null)
    {
        // Open(null) keeps the current tab. If Open already started the tutorial, it is running
        // and the page request is skipped.
        Open(null);
        if (_tutorial != null && !_tutorial.Running) _tutorial.Start(page);
    }
    public void Close()
    {
        // A second Close does nothing, which keeps Block and Unblock paired.
        if (!IsOpen) return;
        // A quest in flight keeps the guide paused; it resumes on reopen.
        if (_tutorial != null && !_tutorial.WaitingForQuest) _tutorial.Finish();
        SetVisible(false);
        _dragging = _resizing = false;
        // Clears the flag that Tick checks before treating Escape as close.
        Controls.IsTyping = false;
        InputBlocker.Unblock();
    }
    public void Refresh()
    {
        if (IsOpen) _menu?.Refresh();
    }

    private void Build()
    {
        try
        {
            // Layer 5 is Unity's built-in UI layer; sortingOrder 500 draws this canvas above
            // overlay canvases with lower orders.
            _canvas = new GameObject("StackLimitPlusOverlay") { layer = 5 }; // UI layer
            var canvas = _canvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 500;
            var scaler = _canvas.AddComponent<CanvasScaler>();
            // The canvas scales with screen height against 1080. For example, a 2560x1440 screen
            // gives a scaleFactor of about 1.33 and a canvas of 1920x1080 units.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 1; // height
            _canvas.AddComponent<GraphicRaycaster>();
            // A missing EventSystem is only logged; the menu is still built.
            if (EventSystem.current == null)
                Core.ErrorOnce("No EventSystem in the scene: the menu can't receive clicks.");

            // Scrim first, so it sits behind the window.
            var scrim = UiFactory.Panel(_canvas.transform, Theme.Scrim, false, "Scrim");
            UiFactory.Stretch(scrim.rectTransform);
            // Pivot top-left; the window starts centred.
            _window = UiFactory.Node("Menu", _canvas.transform);
            _window.pivot = new Vector2(0, 1);
            float w = Core.Settings.WindowWidth ?? DefaultWidth, h = Core.Settings.WindowHeight ?? DefaultHeight;
            _window.sizeDelta = new Vector2(w, h);
            // With the pivot at the top-left, shifting by half the size centres the window on its
            // anchor; for example, 780x520 gives (-390, 260).
            _window.anchoredPosition = new Vector2(-w / 2f, h / 2f);

            _menu = new MenuView(_window, false, onClose: Close, onHelp: StartTutorial);
            // Tabs are registered here, before Open calls Show.
            _addTabs(_menu);
            _grip = BuildGrip(_window);

            // Finishes any tutorial left from an earlier Build before replacing it.
            _tutorial?.Finish();
            _tutorial = new Tutorial(_canvas.transform, _menu, closeMenu: Close);
            // The canvas starts hidden, so Open shows it and blocks input.
            SetVisible(false);
        }
        catch (Exception e)
        {
            Core.ErrorOnce($"Building the menu failed: {e}");
            // The partial canvas is destroyed and both fields are cleared, so IsOpen is false and
            // the next Open retries.
            if (_canvas != null) UnityEngine.Object.Destroy(_canvas);
            _canvas = null; _menu = null;
        }
    }

    /// <summary>The resize handle in the window's bottom-right corner.</summary>
    private static RectTransform BuildGrip(RectTransform window)
    {
        var grip = UiFactory.Node("ResizeGrip", window);
        grip.anchorMin = grip.anchorMax = new Vector2(1, 0);
        grip.pivot = new Vector2(1, 0);
        grip.sizeDelta = new Vector2(GripSize, GripSize);
        grip.anchoredPosition = new Vector2(-2, 2);
        for (int i = 0; i < 3; i++) // the drag handle: three diagonal strokes
        {
            var stroke = UiFactory.Panel(grip, Theme.TextFaint, false, "Stroke");
            stroke.raycastTarget = false;
            var st = stroke.rectTransform;
            st.anchorMin = st.anchorMax = new Vector2(1, 0);
            // The strokes are 4, 9 and 14 long and 1.5 thick, each stepped 2.2 units up and left
            // and turned 45 degrees. raycastTarget is off, so the graphic raycaster skips them.
            st.sizeDelta = new Vector2(4 + i * 5, 1.5f);
            st.anchoredPosition = new Vector2(-4 - i * 2.2f, 4 + i * 2.2f);
            st.localRotation = Quaternion.Euler(0, 0, 45);
        }
        return grip;
    }

    public void Tick()
    {
        // Runs even while the menu is closed, so a quest the guide waits on is tracked between
        // opens.
        _tutorial?.TickQuest();
        if (!IsOpen || _window == null || _menu == null) return;
        // While the tutorial runs, it alone takes input.
        if (_tutorial != null && _tutorial.Running && !_tutorial.WaitingForQuest)
        {
            _tutorial.Tick();
            return;
        }
        // Escape is ignored while Controls.IsTyping is set.
        if (Input.GetKeyDown(KeyCode.Escape) && !Controls.IsTyping) { Close(); return; }

        var canvas = _canvas.GetComponent<Canvas>();
        // scaleFactor converts screen pixels to canvas units; a value of zero or less falls back
        // to 1 so the divisions stay finite.
        float scale = canvas.scaleFactor <= 0 ? 1 : canvas.scaleFactor;
        Vector2 mouse = Input.mousePosition;
        var screen = new Vector2(Screen.width, Screen.height) / scale;

        // The grip is outside the header, so the two drags don't fight.
        if (Input.GetMouseButtonDown(0))
        {
            // The grip is tested first, so a press inside it resizes rather than drags.
            if (_grip != null && RectTransformUtility.RectangleContainsScreenPoint(_grip, mouse))
            {
                _resizing = true;
                _resizeStartMouse = mouse / scale;
                _resizeStartSize = _window.sizeDelta;
            }
            else if (RectTransformUtility.RectangleContainsScreenPoint(_menu.Header, mouse))
            {
                _dragging = true;
                // Keeps the grab point under the cursor for the rest of the drag.
                _dragOffset = _window.anchoredPosition - mouse / scale;
            }
        }
        // Releasing the button ends either gesture, and only a resize is saved.
        if (!Input.GetMouseButton(0))
        {
            if (_resizing) SaveSize();
            _dragging = _resizing = false;
        }
        // The window can never be slid fully off-screen — or shrunk below its
        // minimum size.
        var half = screen / 2f;
        if (_resizing)
        {
            var delta = mouse / scale - _resizeStartMouse; // in canvas units
            var pos = _window.anchoredPosition;
            // Positions are relative to the screen centre, and these limits keep the right and
            // bottom edges on screen. For example, half 960x540 with pos (-390, 260) gives maxW
            // 1350 and maxH 800. Max keeps the upper bound from dropping below the 640x420
            // minimum.
            float maxW = half.x - pos.x, maxH = pos.y + half.y;
            // Height subtracts delta.y because screen y grows upward, while the top-left pivot
            // makes the window grow downward.
            _window.sizeDelta = new Vector2(
                Mathf.Clamp(_resizeStartSize.x + delta.x, 640, Mathf.Max(640, maxW)),
                Mathf.Clamp(_resizeStartSize.y - delta.y, 420, Mathf.Max(420, maxH)));
        }
        else if (_dragging)
        {
            var pos = mouse / scale + _dragOffset;
            // At least 120 units of width stay visible at either side, the top edge never rises
            // above the screen top, and at least 50 units stay above the bottom.
            pos.x = Mathf.Clamp(pos.x, -half.x - _window.sizeDelta.x + 120, half.x - 120);
            pos.y = Mathf.Clamp(pos.y, -half.y + 50, half.y);
            _window.anchoredPosition = pos;
        }
    }

    private void SaveSize()
    {
        if (_window == null) return;
        // Rounded to whole units before saving.
        Core.Settings.WindowWidth = Mathf.RoundToInt(_window.sizeDelta.x);
        Core.Settings.WindowHeight = Mathf.RoundToInt(_window.sizeDelta.y);
        Core.SaveLocal();
    }
}
