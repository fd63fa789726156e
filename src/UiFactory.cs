/*
 * Builds Unity UI elements in code: each helper creates a GameObject under a parent, adds uGUI or
 * TextMeshPro components, and styles them from Theme values. Node underlies every other builder,
 * and Panel, Text, Row and Column are combined into buttons, tabs, input fields, switches, section
 * titles and scroll lists. Sizes are set through LayoutElement so the pieces fit inside the layout
 * groups this class also creates. Interactive builders return the component, or a closure that
 * updates its look. Clicks and input events are wired through Cross, and input fields set
 * Controls.IsTyping while they have focus.
 */
using Il2CppTMPro;
using MDSAPI.Players;
using MDSAPI.Unity;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI;

public static class UiFactory
{
    /// <summary>
    /// Creates a named object with a RectTransform and gives it the parent's layer, or layer 5 when
    /// the parent is null. Passing false to SetParent keeps the new local position, rotation and
    /// scale, so the node sits at the parent's origin instead of keeping a world placement.
    /// </summary>
    public static RectTransform Node(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.layer = parent != null ? parent.gameObject.layer : 5;
        var rt = go.AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        return rt;
    }

    /// <summary>
    /// Anchors rt to fill its parent and insets each edge by the given amount. offsetMax is the
    /// upper-right corner, so right and top are negated: left 12 and right 12 give offsetMin (12,
    /// 0) and offsetMax (-12, 0).
    /// </summary>
    public static void Stretch(RectTransform rt, float left = 0, float top = 0, float right = 0, float bottom = 0)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(left, bottom);
        rt.offsetMax = new Vector2(-right, -top);
    }

    public static Image Panel(Transform parent, Color color, bool rounded = false, string name = "Panel")
    {
        var image = Node(name, parent).gameObject.AddComponent<Image>();
        image.color = color;

        // The rounded sprite is used only when it is requested and Theme.Rounded exists. The
        // Sliced type keeps the corners at a fixed size at any rect size; without the sprite the
        // panel is a plain rectangle.
        if (rounded && Theme.Rounded != null)
        {
            image.sprite = Theme.Rounded;
            image.type = Image.Type.Sliced;
        }

        return image;
    }

    public static LayoutElement Size(Component c, float width = -1, float height = -1, float flexWidth = -1)
    {
        // An existing LayoutElement is reused, so repeated calls on one object add to the same
        // settings instead of stacking components.
        var layout = c.gameObject.GetComponent<LayoutElement>() ?? c.gameObject.AddComponent<LayoutElement>();

        // A negative argument, which is the default -1, leaves that dimension untouched. Width and
        // height set both the min and preferred values, so a layout group will not shrink the
        // element below them.
        if (width >= 0f) { layout.preferredWidth = width; layout.minWidth = width; }
        if (height >= 0f) { layout.preferredHeight = height; layout.minHeight = height; }
        if (flexWidth >= 0f) layout.flexibleWidth = flexWidth;

        return layout;
    }

    /// <summary>
    /// Force-expand is off, so children keep their preferred widths, and the row's own height is
    /// fixed through Size so it fits inside a parent column.
    /// </summary>
    public static HorizontalLayoutGroup Row(Transform parent, float spacing = 12, float height = Theme.RowHeight, string name = "Row")
    {
        var rt = Node(name, parent);
        var group = rt.gameObject.AddComponent<HorizontalLayoutGroup>();
        group.spacing = spacing;
        group.childAlignment = TextAnchor.MiddleLeft;
        group.childControlWidth = true;
        group.childControlHeight = true;
        group.childForceExpandWidth = false;
        group.childForceExpandHeight = false;
        Size(group, height: height);

        return group;
    }

    /// <summary>
    /// Children stretch to the column's width but keep their preferred heights. No size is set on
    /// the column itself.
    /// </summary>
    public static VerticalLayoutGroup Column(Transform parent, float spacing = 0, string name = "Column")
    {
        var rt = Node(name, parent);
        var group = rt.gameObject.AddComponent<VerticalLayoutGroup>();
        group.spacing = spacing;
        group.childControlWidth = true;
        group.childControlHeight = true;
        group.childForceExpandWidth = true;
        group.childForceExpandHeight = false;
        return group;
    }

    /// <summary>
    /// Text is single-line by default: wrapping is off and overflow shows an ellipsis.
    /// raycastTarget is off so labels do not catch clicks meant for the button or row beneath;
    /// LinkButton turns it back on. A null color falls back to Theme.Text.
    /// </summary>
    public static TextMeshProUGUI Text(Transform parent, string text, float size = Theme.Body,
        Color? color = null, FontStyles style = FontStyles.Normal,
        TextAlignmentOptions align = TextAlignmentOptions.MidlineLeft, string name = "Text")
    {
        var tmp = Node(name, parent).gameObject.AddComponent<TextMeshProUGUI>();

        if (Theme.Font != null)
            tmp.font = Theme.Font;

        tmp.text = text;
        tmp.fontSize = size;
        tmp.color = color ?? Theme.Text;
        tmp.fontStyle = style;
        tmp.alignment = align;
        tmp.enableWordWrapping = false;
        tmp.overflowMode = TextOverflowModes.Ellipsis;
        tmp.raycastTarget = false;

        return tmp;
    }

    /// <summary>
    /// Selected uses the normal color, so a clicked control does not stay highlighted while it
    /// keeps focus. Disabled is the normal color at 40% alpha, so alpha 1 becomes 0.4.
    /// </summary>
    private static ColorBlock Colors(Color normal, Color hover, Color pressed) => new()
    {
        normalColor = normal,
        highlightedColor = hover,
        pressedColor = pressed,
        selectedColor = normal,
        disabledColor = new Color(normal.r, normal.g, normal.b, normal.a * 0.4f),
        colorMultiplier = 1,
        fadeDuration = 0.08f
    };

    public static void Listen(Button b, Action onClick) => Cross.OnClick(b, onClick);

    public static Button Button(Transform parent, string label, Action onClick,
        bool primary = false, float width = -1, float height = 34, string name = "Button")
    {
        // The panel starts white because the ColorBlock tints the target graphic, so the actual
        // fill comes from Colors. Primary buttons use the accent color, with hover 12% toward
        // white and pressed 15% toward black.
        var image = Panel(parent, Color.white, rounded: true, name: name);
        var button = image.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        button.colors = primary
            ? Colors(Theme.Accent, Color.Lerp(Theme.Accent, Color.white, 0.12f), Color.Lerp(Theme.Accent, Color.black, 0.15f))
            : Colors(Theme.Raised, Theme.Hover, Theme.Pressed);
        button.navigation = new Navigation { mode = Navigation.Mode.None };

        var tmp = Text(image.transform, label, color: primary ? Theme.AccentText : Theme.Text,
            align: TextAlignmentOptions.Center, name: "Text");
        Stretch(tmp.rectTransform, left: 12, right: 12);
        // Without an explicit width, the button takes the label's preferred width plus 24,
        // matching the 12-unit inset on each side. A label 80 wide gives a button 104 wide.
        Size(image, width: width >= 0 ? width : tmp.preferredWidth + 24, height: height);

        Listen(button, onClick);
        return button;
    }

    public static Button LinkButton(Transform parent, string label, Action onClick, Color? color = null)
    {
        // The text itself becomes the button's target graphic, so the tint multiplies the text
        // color: 1.25 on hover brightens it and 0.8 on press dims it.
        var tmp = Text(parent, label, Theme.Small, color ?? Theme.TextMuted, align: TextAlignmentOptions.Center, name: "Link");
        // Text turns raycasts off; without turning them back on here, the link could not receive
        // clicks.
        tmp.raycastTarget = true;

        var button = tmp.gameObject.AddComponent<Button>();
        button.targetGraphic = tmp;
        button.colors = Colors(Color.white, new Color(1.25f, 1.25f, 1.25f), new Color(0.8f, 0.8f, 0.8f));
        button.navigation = new Navigation { mode = Navigation.Mode.None };
        Size(tmp, width: tmp.preferredWidth + 8, height: 24);

        Listen(button, onClick);
        return button;
    }

    // 32x32 rounded close button drawn as an "x" from two rotated bars.
    public static Button CloseButton(Transform parent, Action onClick)
    {
        var image = Panel(parent, Color.white, rounded: true, name: "Close");
        var button = image.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        // The normal tint is fully transparent, so only the bars show until hover or press.
        button.colors = Colors(new Color(1, 1, 1, 0), Theme.Hover, Theme.Pressed);
        button.navigation = new Navigation { mode = Navigation.Mode.None };

        // Two 14 by 1.6 bars, rotated +45 and -45 degrees, cross at the panel's center to form the
        // x.
        foreach (var angle in new[] { 45f, -45f })
        {
            var bar = Panel(image.transform, Theme.TextMuted, name: "Bar");
            bar.raycastTarget = false;
            bar.rectTransform.sizeDelta = new Vector2(14, 1.6f);
            bar.rectTransform.localRotation = Quaternion.Euler(0, 0, angle);
        }

        Size(image, 32, 32);
        Listen(button, onClick);
        return button;
    }

    // 32x32 help button: a "?" inside a ring, highlighted on hover.
    public static Button HelpButton(Transform parent, Action onClick)
    {
        var image = Panel(parent, Color.white, rounded: true, name: "Help");
        var button = image.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        button.colors = Colors(new Color(1, 1, 1, 0), Theme.Hover, Theme.Pressed);
        button.navigation = new Navigation { mode = Navigation.Mode.None };

        var ring = Panel(image.transform, Theme.TextMuted, name: "Ring");
        // The ring sprite replaces the one Panel set, and the ring is sized to 20 by 20 at the
        // button's center.
        ring.sprite = Theme.Ring;
        ring.raycastTarget = false;
        ring.rectTransform.sizeDelta = new Vector2(20, 20);

        var q = Text(image.transform, "?", 13, Theme.TextMuted,
            style: FontStyles.Bold, align: TextAlignmentOptions.Center);
        // The ? fills the whole button and is centered by its alignment.
        Stretch(q.rectTransform);

        Size(image, 32, 32);
        Listen(button, onClick);
        return button;
    }

    public static void SetShown(this Component c, bool shown)
    {
        // Hides the object through a CanvasGroup instead of SetActive, so it still takes its place
        // in layout. At alpha 0 with raycasts and interaction off, it is invisible and cannot be
        // clicked. The group is added on first use and reused after that.
        var group = c.gameObject.GetComponent<CanvasGroup>() ?? c.gameObject.AddComponent<CanvasGroup>();
        group.alpha = shown ? 1 : 0;
        group.interactable = shown;
        group.blocksRaycasts = shown;
    }

    public static Image Divider(Transform parent)
    {
        var divider = Panel(parent, Theme.Line, name: "Divider");
        divider.raycastTarget = false;
        Size(divider, height: 1);
        return divider;
    }

    /// <summary>
    /// Shared base for the number and search inputs: a rounded panel, a text area inset 10
    /// horizontally and 2 vertically, and placeholder and value texts that fill that area.
    /// RectMask2D clips text that scrolls past the area's edges.
    /// </summary>
    private static TMP_InputField Field(Transform parent, float width, string name)
    {
        const float inset = 10;
        const float vertical = 2;

        var image = Panel(parent, Theme.Raised, rounded: true, name: name);

        var area = Node("TextArea", image.transform);
        Stretch(area, inset, vertical, inset, vertical);
        area.gameObject.AddComponent<RectMask2D>();

        var placeholder = Text(area, "", color: Theme.TextFaint, name: "Placeholder");
        Stretch(placeholder.rectTransform);

        var value = Text(area, "", color: Theme.Text, name: "Value");
        Stretch(value.rectTransform);

        var input = image.gameObject.AddComponent<TMP_InputField>();
        input.textViewport = area;
        input.textComponent = value;
        input.placeholder = placeholder;

        if (Theme.Font != null)
            input.fontAsset = Theme.Font;

        input.pointSize = Theme.Body;
        input.caretColor = Theme.Accent;
        input.customCaretColor = true;
        input.selectionColor = new Color(Theme.Accent.r, Theme.Accent.g, Theme.Accent.b, 0.35f);
        input.caretWidth = 2;
        input.navigation = new Navigation { mode = Navigation.Mode.None };
        input.transition = Selectable.Transition.ColorTint;
        input.targetGraphic = image;
        input.colors = Colors(Theme.Raised, Theme.Hover, Theme.Hover);
        // The raised fill is carried by Colors, so the image itself is reset to white. The tint
        // multiplies the image color, so leaving Raised on the image would apply it twice.
        image.color = Color.white;

        // Controls.IsTyping is true while the field is selected and false after deselect;
        // NumberField also clears it at end of edit.
        Cross.Listen(input.onSelect, (string _) => Controls.IsTyping = true);
        Cross.Listen(input.onDeselect, (string _) => Controls.IsTyping = false);

        Size(image, width, height: 34);
        return input;
    }

    public static TMP_InputField NumberField(Transform parent, Action<int?> onCommit, int min, int max, float width = 96)
    {
        var input = Field(parent, width, "Number");
        input.contentType = TMP_InputField.ContentType.IntegerNumber;
        // The character limit is the digit count of max, so max 999 allows three characters.
        input.characterLimit = max.ToString().Length;
        // Both texts are right-aligned, so a typed number and the placeholder line up at the
        // field's right edge.
        input.textComponent.As<TextMeshProUGUI>().alignment = TextAlignmentOptions.MidlineRight;
        input.placeholder.As<TextMeshProUGUI>().alignment = TextAlignmentOptions.MidlineRight;

        Cross.Listen(input.onEndEdit, (string value) =>
        {
            Controls.IsTyping = false;
            // Blank or unparsable text, including numbers too large for an int, commits null.
            // Other values are clamped, so with max 999 typing "5000" commits 999. The group
            // separators that Format writes are read back, so leaving "1,000" unchanged keeps 1000.
            if (string.IsNullOrWhiteSpace(value)) onCommit(null);
            else if (int.TryParse(value, NumberStyles.Integer | NumberStyles.AllowThousands, null, out var n)) onCommit(Mathf.Clamp(n, min, max));
            else onCommit(null);
        });

        return input;
    }

    public static TMP_InputField SearchField(Transform parent, string placeholder, Action<string> onChange, float width = 240)
    {
        var input = Field(parent, width, "Search");
        input.placeholder.As<TextMeshProUGUI>().text = placeholder;
        // onChange gets the full current text on every edit, while NumberField commits only at end
        // of edit.
        Cross.Listen(input.onValueChanged, onChange);
        return input;
    }

    public static void SetNumber(TMP_InputField f, float? value, float inherited)
    {
        // An explicit value is shown as text; otherwise the field is left blank so the placeholder
        // shows the inherited value. SetTextWithoutNotify keeps onValueChanged from firing.
        // NumberField commits a blank field as null, so leaving it blank keeps the inherited
        // value.
        f.SetTextWithoutNotify(value.HasValue ? Format(value.Value) : "");
        f.placeholder.As<TextMeshProUGUI>().text = Format(inherited);
    }

    /// <summary>
    /// Whole numbers print with group separators and no decimals, and other numbers print with two
    /// decimals, both in the current culture. Under an English culture, 1500 gives "1,500" and 2.5
    /// gives "2.50".
    /// </summary>
    public static string Format(float v) =>
        Mathf.Approximately(v, Mathf.Round(v)) ? ((long)Mathf.Round(v)).ToString("N0") : v.ToString("N2");

    public static ScrollRect ScrollList(Transform parent, out RectTransform content)
    {
        var scroll = Node("Scroll", parent);
        var rect = scroll.gameObject.AddComponent<ScrollRect>();

        // The viewport masks the content, and its transparent Image catches raycasts over empty
        // space, so drags and wheel scrolling there still reach the ScrollRect.
        var viewport = Node("Viewport", scroll);
        Stretch(viewport);
        viewport.gameObject.AddComponent<RectMask2D>();
        var clear = viewport.gameObject.AddComponent<Image>();
        clear.color = new Color(0, 0, 0, 0);

        var c = Column(viewport, 0, "Content");
        content = c.GetComponent<RectTransform>();
        // Content is anchored to the top edge with a top pivot, and the fitter sets its height to
        // the children's total preferred height. The list therefore starts at the top and grows
        // downward.
        content.anchorMin = new Vector2(0, 1);
        content.anchorMax = new Vector2(1, 1);
        content.pivot = new Vector2(0.5f, 1);
        content.offsetMin = content.offsetMax = Vector2.zero;

        var fitter = c.gameObject.AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        rect.viewport = viewport;
        rect.content = content;
        // Scrolling is vertical only, clamped at both ends and without inertia; a sensitivity of
        // 32 sets how far one wheel step moves the list.
        rect.horizontal = false;
        rect.movementType = ScrollRect.MovementType.Clamped;
        rect.scrollSensitivity = 32;
        rect.inertia = false;

        return rect;
    }

    // A small caps section title, optionally preceded by a divider.
    // A topGap of 12 or less drops the divider and uses topGap as the top padding.
    public static TextMeshProUGUI SectionTitle(Transform parent, string title, float topGap = 18f)
    {
        bool menuLabel = topGap <= 12;

        var col = Column(parent, spacing: menuLabel ? 0 : 14, name: "Section");
        // A full section pads 22 on top and spaces 14 between the divider and the title. With
        // topGap 8, the padding is 8 and no divider is added.
        col.padding = new RectOffset(0, 0, menuLabel ? (int)topGap : 22, 4);

        if (!menuLabel)
            Divider(col.transform);

        var tmp = Text(col.transform, title.ToUpperInvariant(), Theme.Small, Theme.TextMuted,
            style: FontStyles.Bold);
        // The wider character spacing goes with the upper-case title style.
        tmp.characterSpacing = 6;
        Size(tmp, height: 18);
        return tmp;
    }

    public static TextMeshProUGUI LabelText(Transform parent, string label, string detail, float height)
    {
        // A non-null detail adds a second, smaller line in rich text, using the muted color
        // converted to hex. Newlines still break lines even though wrapping is off.
        var text = detail == null ? label
            : $"{label}\n<size=12.5><color=#{ColorUtility.ToHtmlStringRGB(Theme.TextMuted)}>{detail}</color></size>";

        var tmp = Text(parent, text, name: "Label");
        tmp.overflowMode = TextOverflowModes.Ellipsis;
        // A min and preferred width of 140 with flexible width 1 lets the label take the row's
        // leftover space, and the ellipsis cuts off longer text.
        var le = Size(tmp, height: height, flexWidth: 1);
        le.minWidth = 140;
        le.preferredWidth = 140;
        return tmp;
    }

    // One settings row: the label sits flush left and all controls pack to the right.
    // The label width is flexible so it truncates before crowding the controls.
    public static Transform SettingRow(Transform parent, string label, string help, bool phone,
        out TextMeshProUGUI labelText)
    {
        // Help appears as a second line only when help is given and phone is false. The row then
        // grows to 52 and the label to 44; otherwise the row uses Theme.RowHeight and the label
        // 22.
        var row = Row(parent, spacing: 12, height: help != null && !phone ? 52 : Theme.RowHeight, name: "Setting:" + label);
        labelText = LabelText(row.transform, label, help != null && !phone ? help : null, height: help != null && !phone ? 44 : 22);

        var controls = Row(row.transform, spacing: 8, height: 34, name: "Controls");
        // MiddleRight alignment, together with the flexible label before it, pushes the controls
        // to the row's right edge.
        controls.childAlignment = TextAnchor.MiddleRight;
        return controls.transform;
    }

    public static (Button button, Action<bool> set) TextTab(Transform parent, string label, Action onClick,
        float height = 34f, float fontSize = Theme.Body)
    {
        // The transparent panel catches clicks across the whole tab, while the text is the tint
        // target. The returned setter shows selection with Theme.Text and an accent underline, and
        // shows the unselected state with the muted color and no underline.
        var image = Panel(parent, new Color(0, 0, 0, 0), name: "Option:" + label);
        var button = image.gameObject.AddComponent<Button>();
        button.navigation = new Navigation { mode = Navigation.Mode.None };

        var text = Text(image.transform, label, fontSize, Theme.TextMuted,
            align: TextAlignmentOptions.Center, name: "Text");
        button.targetGraphic = text;
        button.colors = Colors(Color.white, new Color(1.35f, 1.35f, 1.35f), new Color(0.85f, 0.85f, 0.85f));
        // A bottom inset of 3 keeps the text clear of the 2-high underline anchored at the bottom
        // center.
        Stretch(text.rectTransform, bottom: 3);

        var line = Panel(image.transform, Theme.Accent, name: "Underline");
        line.raycastTarget = false;
        var lineRt = line.rectTransform;
        lineRt.anchorMin = lineRt.anchorMax = new Vector2(0.5f, 0f);
        lineRt.pivot = new Vector2(0.5f, 0f);
        // The underline spans the text's preferred width, and the tab adds 20 to that width.
        lineRt.sizeDelta = new Vector2(text.preferredWidth, 2f);
        Size(image, width: text.preferredWidth + 20f, height: height);
        Listen(button, onClick);

        Action<bool> setSelected = (bool on) => { text.color = on ? Theme.Text : Theme.TextMuted; line.gameObject.SetActive(on); };
        // Tabs start unselected; the caller decides which one to show as selected.
        setSelected(false);

        return (button, setSelected);
    }

    public static Action<bool> Switch(Transform parent, Action<bool> onChange)
    {
        // state is kept in the closures. show updates both the state and the look without calling
        // onChange, so code can set the switch silently; a click inverts the state and then
        // reports the new value.
        bool state = false;
        var track = Panel(parent, Theme.Raised, rounded: true, name: "Switch");
        Size(track, 40, 22);
        var knob = Panel(track.transform, Theme.TextMuted, rounded: true, name: "Knob");
        knob.raycastTarget = false;
        knob.rectTransform.anchorMin = knob.rectTransform.anchorMax = new Vector2(0, 0.5f);
        knob.rectTransform.sizeDelta = new Vector2(16, 16);

        var button = track.gameObject.AddComponent<Button>();
        button.targetGraphic = track;
        button.transition = Selectable.Transition.None;
        button.navigation = new Navigation { mode = Navigation.Mode.None };

        Action<bool> show = (bool on) =>
        {
            state = on;
            track.color = on ? Theme.Accent : Theme.Raised;
            knob.color = on ? Theme.AccentText : Theme.TextMuted;
            // The knob is anchored at the track's left middle. At x 11, the 16-wide knob sits 3
            // from the left of the 40-wide track; at x 29, it sits 3 from the right.
            knob.rectTransform.anchoredPosition = new Vector2(on ? 29 : 11, 0);
        };

        Listen(button, () => { show(!state); onChange(state); });
        show(false);
        return show;
    }

    public static Action<int> Segmented(Transform parent, string[] options, Action<int> onPick)
    {
        var strip = Row(parent, spacing: 4, height: 34, name: "Options");
        var setters = new Action<bool>[options.Length];

        // select marks only the given index as selected, and an index out of range clears every
        // tab. Unlike a click, it does not call onPick.
        Action<int> select = (int index) => { for (int i = 0; i < setters.Length; i++) setters[i](i == index); };

        for (int n = 0; n < options.Length; n++)
        {
            // The loop variable is copied so each click closure captures its own index rather than
            // the shared n.
            int index = n;
            setters[n] = TextTab(strip.transform, options[n], () =>
            {
                select(index);
                onPick(index);
            }).set;
        }

        return select;
    }
}
