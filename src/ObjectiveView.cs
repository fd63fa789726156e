using Il2CppTMPro;
using MDSAPI.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI;

/// <summary>
/// The pinned objective. Two drawings share this object:
///
///  1. A top card, for the instant right after a step completes: "OBJECTIVE COMPLETE" over a green
///     line, with a Next button while one waits.
///  2. The in-game quest list - the same entries as the phone app's Quests page - which carries
///     each objective for the whole lesson. The top card is a flash; the quest row is what stays.
///
/// The three messages are short on purpose. This sits at the top of the screen, over the view you
/// have to look at while you work, so it names the next step and nothing else.
/// </summary>
public class ObjectiveView
{
    private GameObject _canvas;
    private TextMeshProUGUI _label, _text, _sub;
    private Button _next;
    private System.Action _onNext;
    private MDSAPI.UI.HudQuest _quest;   // the real quest card, or null if the game's quest UI wasn't usable

    // The card's shape differs slightly between game versions, so its structure is logged once.
    private static bool _loggedQuest;

    /// <summary>Pin a fresh objective, and add it to the quest list.</summary>
    public void Show(string text, string sub, string questLine)
    {
        Set("NEW OBJECTIVE", text, sub, null);
        ShowQuest(questLine);
    }

    /// <summary>Report the step just completed, with a Next button if one waits.</summary>
    public void ShowDone(string text, System.Action onNext)
    {
        Set("OBJECTIVE COMPLETE", text, "", onNext);
        CompleteQuest();   // the top card flashes it, the quest row keeps it - and a new one is on its way
    }

    /// <summary>No step is left out in the world: remove both.</summary>
    public void Complete()
    {
        HideTop();
        CompleteQuest();
    }

    // The in-game quest card - the same HUD the game's own Quests panel drives - is what keeps the
    // objective visible all lesson. One card at a time, and only while one is open.
    private void ShowQuest(string line)
    {
        try
        {
            // Drop any earlier card first so only one quest card exists at a time; otherwise it
            // would stay on screen with nothing holding it.
            RemoveQuest();
            _quest = MDSAPI.UI.HudQuest.Show("StackLimit Plus", line);
            // The flag is static, so the structure is logged once per run, however many objectives
            // are shown.
            if (_quest?.Root != null && !_loggedQuest)
            {
                _loggedQuest = true;
                MelonLoader.MelonLogger.Msg("[tutorial] quest hud: " + Describe(_quest.Root.transform, 0));
            }
        }
        catch (System.Exception e)
        {
            Core.ErrorOnce("Tutorial objective (quest list) failed: " + e.Message);
            // A half-made card is dropped and the field cleared, so later Complete and Hide calls
            // do nothing to it.
            RemoveQuest();
        }
    }

    private void CompleteQuest()
    {
        // The field is cleared after handing over, so a following Show or Hide never removes the
        // finished card early.
        _quest?.Complete(2.5f);
        _quest = null;
    }

    private void RemoveQuest()
    {
        _quest?.Remove();
        _quest = null;
    }

    // The card's shape, type by type, five levels deep - enough to see its title and tick boxes.
    private static string Describe(Transform t, int depth)
    {
        string here = t.name + "[" + string.Join(",", System.Linq.Enumerable.Select(
            t.GetComponents<Component>(), c => Cross.TypeName(c))) + "]";
        // The root is depth 0; a node at depth 5 is printed without its children, so the root and
        // five levels below it appear.
        if (depth > 4 || t.childCount == 0) return here;

        var kids = new string[t.childCount];
        for (int i = 0; i < t.childCount; i++) kids[i] = Describe(t.GetChild(i), depth + 1);
        return here + "{" + string.Join(" ", kids) + "}";
    }

    private void Set(string label, string text, string sub, System.Action onNext)
    {
        try
        {
            // Built on first use only; Build leaves the canvas inactive, and the last step here
            // turns it on.
            if (_canvas == null) Build();
            _label.text = label;
            _text.text = text;
            _sub.text = sub;
            // An empty sub hides its line, as ShowDone passes. A null sub throws here and lands in
            // the catch.
            _sub.gameObject.SetActive(sub.Length > 0);
            // The button's listener reads this field, so one listener serves every step; passing
            // null also clears a stale callback.
            _onNext = onNext;
            _next.gameObject.SetActive(onNext != null);
            _canvas.SetActive(true);
        }
        catch (System.Exception e)
        {
            Core.ErrorOnce("Tutorial objective failed: " + e.Message);
        }
    }

    /// <summary>
    /// Unlike Complete, this removes the quest card outright instead of letting it finish.
    /// </summary>
    public void Hide()
    {
        HideTop();
        RemoveQuest();
    }

    /// <summary>The quest line stays with its finished tick - it keeps the place in the lesson.</summary>
    public void HideTop()
    {
        try { if (_canvas != null) _canvas.SetActive(false); }
        catch (System.Exception) { /* already tidied away */ }
    }

    private void Build()
    {
        _canvas = new GameObject("StackLimitPlusObjective") { layer = 5 };   // UI layer
        var canvas = _canvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 420;

        var scaler = _canvas.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // Scaling follows height alone: at 2560x1440 everything is drawn 1440/1080 = 1.33 times
        // its reference size.
        scaler.matchWidthOrHeight = 1f;
        _canvas.AddComponent<GraphicRaycaster>();

        // Centred near the top, where it reads over the middle of the screen. No background panel
        // and no outline: the HUD works hard to stay out of the way, and a chrome box would be the
        // most visible thing on it. The white text casts a hard shadow to stand off a busy scene.
        var col = UiFactory.Column(_canvas.transform, 6f, "Objective");
        col.childAlignment = TextAnchor.UpperCenter;
        col.childForceExpandWidth = false;

        var rt = col.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 1f);
        // 110 reference pixels down from the top edge, measured to the column's top.
        rt.anchoredPosition = new Vector2(0f, -110f);
        rt.sizeDelta = new Vector2(760f, 0f);
        // Width stays 760; only the height follows the content, so the column grows with a second
        // text line.
        col.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        _label = UiFactory.Text(col.transform, "", Theme.Small, Theme.TextMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
        _label.characterSpacing = 6f;
        _text = UiFactory.Text(col.transform, "", Theme.Title, Theme.Text, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
        // Wrapping on, but the width is not: a busy objective is two lines, never one wide one.
        _text.enableWordWrapping = true;
        // Overflow rather than truncation, so a long objective is never cut short.
        _text.overflowMode = TextOverflowModes.Overflow;
        UiFactory.Size(_text, 760f, -1f, -1f);
        _sub = UiFactory.Text(col.transform, "", Theme.Small, Theme.TextFaint, FontStyles.Italic, TextAlignmentOptions.Center, "Text");

        // It only appears on a step that's finished.
        _next = UiFactory.Button(col.transform, "Next", () => _onNext?.Invoke(),
                                 primary: true, width: 120f, height: 34f, name: "Button");

        // Hard drop shadows are what let white read over a bright window.
        foreach (var t in new[] { _label, _text, _sub })
        {
            var s = t.gameObject.AddComponent<Shadow>();
            s.effectColor = new Color(0f, 0f, 0f, 0.8f);
            s.effectDistance = new Vector2(1f, -1f);
        }

        _canvas.SetActive(false);
    }
}
