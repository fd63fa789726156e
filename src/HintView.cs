using System;
using System.Linq;
using Il2CppTMPro;
using MDSAPI.UI;
using MDSAPI.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI;

/// <summary>
/// Looking at a limitable target shows a "Change limit" prompt, cloned from the game's own prompt cluster (InteractionPrompt.Container) where possible so it looks and sits like the rest; a panel of its own is the fallback when the game's prompt isn't found.
/// </summary>
public class HintView
{
    const float LineGap = 4f; // matches the game container's vertical layout spacing

    // The key box's parts in the game's prompt, by path under the prompt container.
    static readonly string[] KeyPartPaths = ["PromptImage1/Backdrop", "PromptImage1/Image", "PromptImage1/SpriteLabel"];
    /// <summary>
    /// Empty until cloned, so MirrorKeyBox loops zero times before that. Both arrays come from
    /// KeyPartPaths, so their indexes line up.
    /// </summary>
    Transform[] _keyParts = [], _gameKeyParts = [];
    bool _mirrored;

    RectTransform _game, _copy;
    TextMeshProUGUI _message, _key;
    bool _logged;

    /// <summary>
    /// The key box's parts under root, found by KeyPartPaths; missing ones are null.
    /// </summary>
    static Transform[] Parts(Transform root) => Array.ConvertAll(KeyPartPaths, p => root.Find(p));

    // Copies the look of the game's key box (sprites, colours, sizes) onto the copy's.
    void MirrorKeyBox()
    {
        // Until the game's key box has been seen active once, the copy shows all parts but the key image.
        // Index 2 is the SpriteLabel; mirroring happens only while the game's label is visible.
        bool on = _gameKeyParts.Length > 2 && _gameKeyParts[2] != null && _gameKeyParts[2].gameObject.activeInHierarchy;
        for (int i = 0; i < _keyParts.Length; i++)
        {
            Transform part = _keyParts[i], source = _gameKeyParts[i];
            if (part == null) continue;
            // Before the first mirror, the backdrop and label are shown and the image (index 1) is
            // hidden. After that, the parts keep their last mirrored state.
            if (!on || source == null) { if (!_mirrored) part.gameObject.SetActive(i != 1); continue; }
            part.gameObject.SetActive(source.gameObject.activeSelf);
            Image src = source.GetComponent<Image>(), tgt = part.GetComponent<Image>();
            if (src != null && tgt != null)
            {
                tgt.sprite = src.sprite;
                tgt.color = src.color;
                tgt.type = src.type;
                tgt.pixelsPerUnitMultiplier = src.pixelsPerUnitMultiplier;
            }
            part.GetComponent<RectTransform>().sizeDelta = source.GetComponent<RectTransform>().sizeDelta;
            _mirrored = true;
        }
    }

    TextMeshProUGUI Twin(Transform root, Transform copy, Transform original)
        => Twin<TextMeshProUGUI>(root, copy, original);

    static T Twin<T>(Transform root, Transform copy, Transform original) where T : Component
    {
        if (original == null) return null;
        if (original == root) return copy.GetComponent<T>();
        string path = original.name;
        // Builds the path relative to root, for example root/A/B/Label gives "A/B/Label". This
        // resolves in the copy because the copy was instantiated from root.
        for (Transform t = original.parent; t != null && t != root; t = t.parent) path = t.name + "/" + path;
        Transform match = copy.Find(path);
        return match == null ? null : match.GetComponent<T>();
    }

    void Follow(string key)
    {
        // Labels are stable, so their text is only (re)assigned when changed.
        if (_message != null && _message.text != "Change limit") _message.text = "Change limit";
        if (_key != null && _key.text != key) _key.text = key;
        MirrorKeyBox();
        // Reapplied every frame so the copy follows the game's prompt when it moves or rescales.
        _copy.localScale = _game.localScale;
        _copy.anchorMin = _game.anchorMin;
        _copy.anchorMax = _game.anchorMax;
        _copy.pivot = _game.pivot;
        // One line below the game's prompt.
        float h = _game.rect.height > 0 ? _game.rect.height : 40f;
        _copy.anchoredPosition = _game.anchoredPosition - new Vector2(0f, (h + LineGap) * _game.localScale.y);
        // Keeps the copy drawn above its siblings in the shared parent.
        _copy.SetAsLastSibling();
    }

    /// <summary>Shows or hides the prompt; the fallback panel is used when the game's prompt can't be cloned.</summary>
    public void Show(bool shown, string key)
    {
        try
        {
            // Cloning is lazy and is only attempted when the hint needs to be visible.
            if (shown && (_copy == null || _game == null)) TryClone();
            if (_copy != null && _game != null)
            {
                // Only one of the two prompts is ever visible.
                if (_canvas != null) _canvas.SetActive(false);
                _copy.gameObject.SetActive(shown);
                if (shown) Follow(key);
                return;
            }
        }
        catch (Exception e)
        {
            Core.ErrorOnce($"Look hint could not use the game's prompt: {e.Message}");
            // unusable: removed, and rebuilt from the original on the next frame
            if (_copy != null) UnityEngine.Object.Destroy(_copy.gameObject);
            _copy = null;
        }

        ShowFallback(shown, key);
    }

    void TryClone()
    {
        // If the container is null, _copy stays null and Show uses the fallback this frame.
        _game = InteractionPrompt.Container;
        if (_game == null) return;
        GameObject twin = UnityEngine.Object.Instantiate(_game.gameObject, _game.parent);
        twin.name = "StackLimitPlusPrompt";
        // Positioned by hand in Follow, so the enclosing layout must leave the copy alone.
        (twin.GetComponent<LayoutElement>() ?? twin.AddComponent<LayoutElement>()).ignoreLayout = true;
        _copy = twin.GetComponent<RectTransform>();
        if (!_logged)
        {
            _logged = true;
            // Logged once per session, even when the clone is rebuilt after an error.
            MelonLoader.MelonLogger.Msg($"[hint] game prompt: {Describe(_game, 0)}");
        }

        // The game's prompt script is not wanted on the copy.
        foreach (Component c in twin.GetComponents<Component>())
            if (Cross.TypeName(c) == "InputPromptsItemUI") UnityEngine.Object.DestroyImmediate(c);

        _message = Twin(_game, _copy, InteractionPrompt.MessageText);
        _key = Twin(_game, _copy, InteractionPrompt.KeyText);
        _keyParts = Parts(_copy);
        _gameKeyParts = Parts(_game);

        if (_message != null) _message.color = InteractionPrompt.DefaultMessageColor;

        if (_message == null || _key == null) Core.ErrorOnce("Look hint: game prompt layout changed; text may be missing."); // not fatal: Follow checks before each write
    }

    static string Describe(Transform t, int depth)
    {
        string s = t.name + "[" + string.Join(",", t.GetComponents<Component>().Select(c => Cross.TypeName(c))) + "]";
        // Depth is capped so that at most five levels (0 to 4) are described.
        if (depth > 3 || t.childCount == 0) return s;
        string[] kids = new string[t.childCount];
        for (int i = 0; i < t.childCount; i++) kids[i] = Describe(t.GetChild(i), depth + 1);
        return s + "{" + string.Join(" ", kids) + "}";
    }

    // fallback panel, built once on first use; when the game's prompt can't be recreated
    GameObject _canvas;
    TextMeshProUGUI _fbKey;
    Image _fbKeyBox;
    void ShowFallback(bool shown, string key)
    {
        // Hiding never builds the panel.
        if (!shown) { if (_canvas != null) _canvas.SetActive(false); return; }
        if (_canvas == null) BuildFallback();
        // A failed build leaves _canvas null, so the build is retried on the next shown frame,
        // while ErrorOnce keeps the log to one line.
        if (_canvas == null || _fbKey == null || _fbKeyBox == null) return;
        if (_fbKey.text != key)
        {
            _fbKey.text = key;
            // The key box is at least 30 wide and otherwise fits the text plus 18, so a text width
            // of 40 gives 58.
            UiFactory.Size(_fbKeyBox, Mathf.Max(30f, _fbKey.preferredWidth + 18f), 30f, -1f);
        }
        _canvas.SetActive(true);
    }

    void BuildFallback()
    {
        try
        {
            _canvas = new GameObject("StackLimitPlusHint");
            Canvas canvas = _canvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 400;
            CanvasScaler scaler = _canvas.AddComponent<CanvasScaler>();
            // With match 1 the panel scales by height only; at 1440 pixels high everything is
            // drawn 1.333 times larger.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 1f;

            // One centred row below the middle of the screen: the key box and the action text.
            var row = UiFactory.Row(_canvas.transform, 10f, 30, "Prompt");
            row.childAlignment = TextAnchor.MiddleCenter;
            var rt = row.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(400, 30);
            // 90 reference units below the screen centre.
            rt.anchoredPosition = new Vector2(0f, -90f);
            _fbKeyBox = UiFactory.Panel(row.transform, new Color(0.12f, 0.12f, 0.12f, 0.8f), true, "Key");
            _fbKeyBox.raycastTarget = false;
            _fbKey = UiFactory.Text(_fbKeyBox.transform, "", Theme.Body, Theme.Text, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            UiFactory.Stretch(_fbKey.rectTransform, 0f, 0f, 0f, 0f);
            TextMeshProUGUI msg = UiFactory.Text(row.transform, "Change limit", 16, Theme.Text, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            UiFactory.Size(msg, msg.preferredWidth + 4f, 30, -1f);

            // Built hidden; ShowFallback turns it on.
            _canvas.SetActive(false);
        }
        catch (Exception e)
        {
            Core.ErrorOnce($"Building the look hint failed: {e.Message}");
            // Removes a half-built panel so the next attempt starts from scratch.
            if (_canvas != null) UnityEngine.Object.Destroy(_canvas);
            _canvas = null;
        }
    }
}
