using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI;

/// <summary>
/// The first-run card: a small box in the corner, telling a new player the tour exists.
/// </summary>
/// <remarks>
/// It goes away on its own after a short while, when the menu is opened, or on a click.
/// Deliberately not a full Window and not dragged.
/// </remarks>
public class TutorialNotice
{
    // How long it sits there with the player doing nothing.
    private const float Linger = 10f;

    private GameObject _canvas;
    private CanvasGroup _group;
    private float _left;

    public void Show(string hotkey)
    {
        try
        {
            if (_canvas == null) Build(hotkey);
            // The countdown restarts on every Show. Build runs only once, so the hotkey text from
            // the first call is the one that stays.
            _left = Linger;
            _canvas.SetActive(true);
        }
        catch (System.Exception e)
        {
            Core.ErrorOnce("Tutorial notice failed: " + e.Message);
        }
    }

    /// <summary>Called every frame while it's up. Fades it out in the second before it goes.</summary>
    public void Tick(bool menuOpen)
    {
        // While hidden the countdown is frozen, not running.
        if (_canvas == null || !_canvas.activeSelf) return;

        // Unscaled time keeps counting when the game is paused with a time scale of zero.
        _left -= Time.unscaledDeltaTime;

        // If the player has just opened the menu, they have found it: there is no need for the card
        // any more and it is in the way rather than helping.
        if (menuOpen || _left <= 0f) { _canvas.SetActive(false); return; }

        // Alpha stays 1 until the last second, then follows the time left: 0.25 seconds left gives
        // alpha 0.25.
        _group.alpha = Mathf.Clamp01(_left);   // quick, but a fade rather than a cut
    }

    private void Build(string hotkey)
    {
        _canvas = new GameObject("StackLimitPlusNotice") { layer = 5 };   // UI
        var canvas = _canvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the objective's 420, so the card draws over it where they overlap.
        canvas.sortingOrder = 450;

        var scaler = _canvas.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 1f;

        _canvas.AddComponent<GraphicRaycaster>();

        // One alpha on the group fades the panel and both texts together.
        _group = _canvas.AddComponent<CanvasGroup>();

        var card = UiFactory.Panel(_canvas.transform, Theme.Window, true, "Notice");
        var cardRt = card.rectTransform;
        cardRt.anchorMin = cardRt.anchorMax = cardRt.pivot = new Vector2(1f, 1f);
        cardRt.anchoredPosition = new Vector2(-24f, -24f);
        // Height 0 is only a start; the size fitter below sets it from the text.
        cardRt.sizeDelta = new Vector2(360f, 0f);

        var col = card.gameObject.AddComponent<VerticalLayoutGroup>();
        col.padding = new RectOffset(18, 18, 14, 14);
        col.spacing = 4f;
        col.childControlWidth = true;
        col.childControlHeight = true;
        col.childForceExpandWidth = true;
        col.childForceExpandHeight = false;
        card.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        UiFactory.Text(card.transform, "StackLimit Plus is installed", 16f, Theme.Text, FontStyles.Bold,
                       TextAlignmentOptions.MidlineLeft, "Text");
        var lines = UiFactory.Text(card.transform,
            "Press <b>" + hotkey + "</b> for a quick tour. You'll also find it as an app on your phone.",
            Theme.Small, Theme.TextMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
        lines.enableWordWrapping = true;
        lines.overflowMode = Il2CppTMPro.TextOverflowModes.Overflow;

        // Clicking it is the quickest way to make it go away, and the most immediate feedback - this
        // is the only control in the box, so the whole card takes the click.
        var button = card.gameObject.AddComponent<Button>();
        button.targetGraphic = card;
        // A click hides it at once, without the fade.
        UiFactory.Listen(button, () => _canvas.SetActive(false));
    }
}
