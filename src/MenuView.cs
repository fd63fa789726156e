/*
 * Builds a fixed framed menu once in the constructor and then switches between registered tabs.
 * Every region's offsets come from four sizes chosen by the phone flag, so header, tab strip or
 * sidebar, content area and footer stack against each other. Tabs must be added with AddTab before
 * Show is called. Each tab's panel is created and built lazily the first time the tab is shown.
 * Refresh keeps button visibility, the shown tab and the footer in step with each tab's Available
 * flag, and _tabs and _setSelected are indexed together.
 */
using System;
using System.Collections.Generic;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI;

/// <summary>
/// The framed menu: header, tab sidebar (tab strip on phone), content area and footer.
/// </summary>
public class MenuView
{
    public const string Version = "2.0.1";

    /// <summary>
    /// Fixed at construction; it picks the tab strip layout, drops tabs not meant for phone and is
    /// passed to each tab's Build.
    /// </summary>
    private readonly bool _phone;
    private readonly RectTransform _sidebar, _contentArea;
    private readonly TextMeshProUGUI _footerLeft, _footerRight;

    /// <summary>The window frame.</summary>
    public RectTransform Root { get; }
    /// <summary>
    /// OverlayHost.Tick hit-tests this rect to start a window drag.
    /// </summary>
    public RectTransform Header { get; }

    /// <summary>Title of the selected tab.</summary>
    public string CurrentTitle => _current >= 0 ? _tabs[_current].tab.Title : null;
    public RectTransform Sidebar => _sidebar;
    public RectTransform ContentArea => _contentArea;
    /// <summary>The header's "?" — null in screens that don't want one.</summary>
    public Button HelpButton { get; }

    /// <summary>
    /// False both for an unavailable tab and for a title never registered, including tabs that
    /// AddTab dropped on phone.
    /// </summary>
    public bool IsAvailable(string title) => _tabs.Exists(t => t.tab.Title == title && t.tab.Available);

    /// <summary>
    /// Null when no tab has that title; with duplicate titles the first registered one wins.
    /// </summary>
    public RectTransform TabButton(string title)
    {
        int i = _tabs.FindIndex(t => t.tab.Title == title);
        return i >= 0 ? _tabs[i].button.GetComponent<RectTransform>() : null;
    }

    /// <summary>
    /// Searches the shown tab's panel and all its descendants, inactive ones included, and returns
    /// the first whose name matches. The panel itself is included in the search. Returns null
    /// before any tab has been shown or when nothing matches.
    /// </summary>
    public RectTransform FindInCurrentTab(string name)
    {
        var panel = _current >= 0 ? _tabs[_current].panel : null;
        if (panel == null) return null;
        foreach (var rt in panel.GetComponentsInChildren<RectTransform>(true))
            if (rt.name == name) return rt;
        return null;
    }

    /// <summary>
    /// One entry per registered tab, in AddTab order. The panel stays null until the tab is first
    /// shown. Because tuples are values, an entry changes only when a whole new tuple is written
    /// back.
    /// </summary>
    private readonly List<(Tab tab, Button button, RectTransform panel)> _tabs = new();
    /// <summary>
    /// Index of the shown tab, or -1 until the first successful Show; Refresh and CurrentTitle
    /// treat -1 as nothing shown.
    /// </summary>
    private int _current = -1;
    /// <summary>
    /// Each entry is the selection styler that UiFactory.TextTab returned for that tab's button;
    /// StyleTab calls it.
    /// </summary>
    private readonly List<Action<bool>> _setSelected = new(); // parallel to _tabs

    public MenuView(RectTransform root, bool phone, Action onClose, Action<string> onHelp = null)
    {
        Root = root;
        _phone = phone;
        // Zero values collapse a region. For example, on desktop the content area begins 176 units
        // from the left, 32 up from the bottom and 54 down from the top.
        float headerH = phone ? 36 : 52;
        float footerH = phone ? 0 : 32;
        float sidebarW = phone ? 0 : 176;
        float tabStripH = phone ? 34 : 0;

        // Rim.
        var border = UiFactory.Panel(root, Theme.Line, false, "Border");
        // The border fills the root and the window is inset 1 unit on each side, which leaves a
        // one-unit rim in the line colour.
        UiFactory.Stretch(border.rectTransform, 0, 0, 0, 0);
        var window = UiFactory.Panel(border.transform, Theme.Window, false, "Window");
        UiFactory.Stretch(window.rectTransform, 1, 1, 1, 1);

        // Header.
        Header = UiFactory.Node("Header", window.transform);
        Header.anchorMin = new Vector2(0, 1);
        Header.anchorMax = new Vector2(1, 1);
        Header.pivot = new Vector2(0.5f, 1);
        Header.offsetMin = new Vector2(0, -headerH);
        Header.offsetMax = Vector2.zero;
        var hl = Header.gameObject.AddComponent<HorizontalLayoutGroup>();
        hl.padding = new RectOffset(20, phone ? 12 : 10, 0, 0);
        hl.spacing = 10;
        hl.childAlignment = TextAnchor.MiddleLeft;
        hl.childControlWidth = true; hl.childControlHeight = true;
        hl.childForceExpandWidth = false; hl.childForceExpandHeight = false;

        // Title and version are sized to their preferred widths, so the flexible spacer takes the
        // rest and pushes the help and close buttons to the right end.
        var title = UiFactory.Text(Header, "StackLimit Plus", phone ? 17 : Theme.Title, Theme.Text);
        UiFactory.Size(title, title.preferredWidth + 2, 28);
        var ver = UiFactory.Text(Header, Version, Theme.Small, Theme.TextFaint);
        UiFactory.Size(ver, ver.preferredWidth + 2, 28);
        var spacer = UiFactory.Node("Spacer", Header); UiFactory.Size(spacer, -1, 1, flexWidth: 1);
        // The lambda reads CurrentTitle at click time, so help opens for whichever tab is shown
        // then, or null before any Show.
        if (onHelp != null) HelpButton = UiFactory.HelpButton(Header, () => onHelp(CurrentTitle));
        if (onClose != null) UiFactory.CloseButton(Header, onClose);

        var headerLine = UiFactory.Panel(window.transform, Theme.Line, false, "HeaderLine");
        headerLine.rectTransform.anchorMin = new Vector2(0, 1);
        headerLine.rectTransform.anchorMax = new Vector2(1, 1);
        // A one-unit line sits directly under the header, which is why the regions below start at
        // -headerH - 1.
        headerLine.rectTransform.offsetMin = new Vector2(0, -headerH - 1);
        headerLine.rectTransform.offsetMax = new Vector2(0, -headerH);

        // Sidebar (desktop) or tab strip (phone).
        var sbImg = UiFactory.Panel(window.transform, Theme.Sidebar, false, phone ? "TabStrip" : "Sidebar");
        _sidebar = sbImg.rectTransform;
        if (phone)
        {
            _sidebar.anchorMin = new Vector2(0, 1); _sidebar.anchorMax = new Vector2(1, 1);
            // On phone the strip spans the full width and is 34 tall, running from -37 to -71
            // under the 36-unit header, with its own line beneath.
            _sidebar.offsetMin = new Vector2(0, -headerH - 1 - tabStripH);
            _sidebar.offsetMax = new Vector2(0, -headerH - 1);
            var row = _sidebar.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.padding = new RectOffset(8, 8, 0, 0); row.childAlignment = TextAnchor.MiddleLeft;
            row.childControlWidth = true; row.childControlHeight = true;
            row.childForceExpandWidth = false; row.childForceExpandHeight = false;
            var tabLine = UiFactory.Panel(window.transform, Theme.Line, false, "TabStripLine");
            tabLine.rectTransform.anchorMin = new Vector2(0, 1); tabLine.rectTransform.anchorMax = new Vector2(1, 1);
            tabLine.rectTransform.offsetMin = new Vector2(0, -headerH - 2 - tabStripH);
            tabLine.rectTransform.offsetMax = new Vector2(0, -headerH - 1 - tabStripH);
        }
        else
        {
            _sidebar.anchorMin = Vector2.zero; _sidebar.anchorMax = new Vector2(0, 1);
            // On desktop the sidebar is a column 176 wide that runs from the footer's top up to
            // the header line.
            _sidebar.offsetMin = new Vector2(0, footerH);
            _sidebar.offsetMax = new Vector2(sidebarW, -headerH - 1);
            var col = _sidebar.gameObject.AddComponent<VerticalLayoutGroup>();
            col.padding = new RectOffset(16, 8, 12, 10);
            col.spacing = 0;
            col.childControlWidth = true; col.childControlHeight = true;
            col.childForceExpandWidth = true; col.childForceExpandHeight = false;
            var divLine = UiFactory.Panel(window.transform, Theme.Line, false, "SidebarLine");
            divLine.rectTransform.anchorMin = Vector2.zero; divLine.rectTransform.anchorMax = new Vector2(0, 1);
            divLine.rectTransform.offsetMin = new Vector2(sidebarW, footerH + 1);
            divLine.rectTransform.offsetMax = new Vector2(sidebarW + 1, -headerH - 1);
        }

        // Content area: each tab's widgets are built on its first show.
        _contentArea = UiFactory.Node("Content", window.transform);
        _contentArea.anchorMin = Vector2.zero; _contentArea.anchorMax = Vector2.one;
        // With sidebarW and footerH both 0 on phone, the content area runs to the left and bottom
        // edges.
        _contentArea.offsetMin = new Vector2(sidebarW, footerH);
        _contentArea.offsetMax = new Vector2(0, -headerH - 2 - tabStripH);

        // Footer.
        var footerLine = UiFactory.Panel(window.transform, Theme.Line, false, "FooterLine");
        footerLine.rectTransform.anchorMin = Vector2.zero; footerLine.rectTransform.anchorMax = new Vector2(1, 0);
        footerLine.rectTransform.offsetMin = new Vector2(0, footerH);
        footerLine.rectTransform.offsetMax = new Vector2(0, footerH + 1);
        // Both footer texts span the whole bottom width; only their alignment separates them into
        // left and right.
        _footerLeft = UiFactory.Text(window.transform, "", Theme.Small, Theme.TextMuted, FontStyles.Normal, TextAlignmentOptions.Left, "FooterLeft");
        Anchor(_footerLeft.rectTransform, footerH, TextAlignmentOptions.Left, _footerLeft);
        _footerRight = UiFactory.Text(window.transform, "", Theme.Small, Theme.Accent, FontStyles.Normal, TextAlignmentOptions.Left, "FooterRight");
        Anchor(_footerRight.rectTransform, footerH, TextAlignmentOptions.Right, _footerRight);
        // The footer is hidden on phone and no height is reserved for it, but Refresh still writes
        // the texts.
        foreach (var g in new[] { footerLine.gameObject, _footerLeft.gameObject, _footerRight.gameObject })
            g.SetActive(!phone);
    }

    /// <summary>
    /// Pins a text to a bottom band h tall, inset 20 units on both sides, and sets its alignment.
    /// </summary>
    private static void Anchor(RectTransform rt, float h, TextAlignmentOptions align, TextMeshProUGUI t)
    {
        rt.anchorMin = Vector2.zero; rt.anchorMax = new Vector2(1, 0);
        rt.offsetMin = new Vector2(20, 0); rt.offsetMax = new Vector2(-20, h);
        t.alignment = align;
    }

    /// <summary>Register a tab. Call before Show. Phone layout drops tabs with PhoneVisible=false.</summary>
    public void AddTab(Tab tab)
    {
        // Tabs dropped here are never registered, so Show, TabButton and IsAvailable treat their
        // titles as unknown.
        if (_phone && !tab.PhoneVisible) return;
        // This is the index the tab gets once appended. The click lambda captures this local, so
        // each button shows its own tab.
        int index = _tabs.Count;
        var (button, setSelected) = UiFactory.TextTab(_sidebar, tab.Title, () => Show(index), _phone ? 34 : 40, _phone ? 15 : 16);
        if (!_phone)
        {
            // SidebarButton layout: label left, padded; underline pinned bottom-left.
            var label = button.GetComponentInChildren<TextMeshProUGUI>();
            label.alignment = TextAlignmentOptions.Left;
            UiFactory.Stretch(label.rectTransform, 0, 0, 0, 8);
            // Requires TextTab to have created a direct child named Underline.
            var bar = button.transform.Find("Underline").GetComponent<RectTransform>();
            // The underline is anchored and pivoted at the button's bottom-left, 2 units up, so it
            // starts under the left-aligned label.
            bar.anchorMin = bar.anchorMax = new Vector2(0, 0);
            bar.pivot = new Vector2(0, 0);
            bar.anchoredPosition = new Vector2(0, 2);
        }
        _tabs.Add((tab, button, null));
        _setSelected.Add(setSelected);
    }

    private void StyleTab(int i, bool selected) => _setSelected[i](selected);

    public void Show(string title)
    {
        int i = _tabs.FindIndex(t => t.tab.Title == title);
        // An unknown or unavailable title falls back to the first available tab.
        Show(i >= 0 && _tabs[i].tab.Available ? i : FirstAvailable());
    }

    /// <summary>
    /// FindIndex yields -1 when no tab is available, and Math.Max turns that into 0. Show then
    /// still picks a tab, or returns early if none is registered.
    /// </summary>
    private int FirstAvailable() => Math.Max(0, _tabs.FindIndex(t => t.tab.Available));

    private void Show(int index)
    {
        if (index < 0 || index >= _tabs.Count) return;
        // Each button's visibility follows its tab's Available flag, only the chosen tab's panel
        // stays active, and every button is restyled as selected or not.
        for (int i = 0; i < _tabs.Count; i++)
        {
            var (tab, button, panel) = _tabs[i];
            bool available = tab.Available;
            button.gameObject.SetActive(available);
            if (panel != null) panel.gameObject.SetActive(i == index);
            StyleTab(i, i == index);
        }
        var (t, _, p) = _tabs[index];
        if (p == null)
        {
            p = UiFactory.Node("Tab:" + t.Title, _contentArea);
            UiFactory.Stretch(p, 0, 0, 0, 0);
            // A throwing Build is logged once. The partly built panel is still stored below, so
            // Build is not retried on later shows.
            try { t.Build(p, _phone); }
            catch (Exception e) { Core.ErrorOnce($"Building tab {t.Title} failed: {e}"); }
            // The tuple is written back because the deconstructed p is a copy; without this the
            // panel would be rebuilt on every show.
            _tabs[index] = (t, _tabs[index].button, p);
        }
        _current = index;
        // Refresh also runs the tab's own Refresh, so a newly shown tab is current at once.
        Refresh();
    }

    /// <summary>Refresh the current tab and the footer; switch away from a tab that's lost availability.</summary>
    public void Refresh()
    {
        if (_current < 0) return;
        for (int i = 0; i < _tabs.Count; i++)
            _tabs[i].button.gameObject.SetActive(_tabs[i].tab.Available);
        // Show runs Refresh again for the new tab, so stop here. With no tab available the
        // fallback is the current tab itself, which is refreshed as it is.
        if (!_tabs[_current].tab.Available && FirstAvailable() != _current) { Show(FirstAvailable()); return; }
        // A throwing tab Refresh is logged once, and the footer is still updated.
        try { _tabs[_current].tab.Refresh(); }
        catch (Exception e) { Core.ErrorOnce($"Refreshing tab {_tabs[_current].tab.Title} failed: {e}"); }
        // The item count is read from Core.Catalog on every refresh; the phone text leaves out the
        // hotkey hint.
        _footerLeft.text = _phone
            ? $"{Core.Catalog.Items.Count} items"
            : $"{Core.Settings.Hotkey} to close  ·  {Core.Catalog.Items.Count} items";
        // Clients see a read-only note; the host sees an empty right footer.
        _footerRight.text = Core.IsClient ? "Host's settings (read-only)" : "";
    }
}
