// What the start shows and finds on screen: `screen` and `world` as text, and the buttons and
// fields that `click` and `type` reach — only what a player could see and click.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Il2CppTMPro;
using MDSAPI.Network;
using MDSAPI.Players;
using MDSAPI.UI;
using MDSAPI.World;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Start;

/// <summary>The canvases as a player sees them, and what a click or typing can reach.</summary>
public static class Ui
{
    /// <summary>The visible root canvases, bottom first: by sortingOrder, then as created.</summary>
    public static List<Canvas> Canvases() => Object.LiveRoots().SelectMany(r => RootCanvases(r.transform))
        .Where(c => c.enabled && c.gameObject.activeInHierarchy).OrderBy(c => c.sortingOrder).ToList();

    static IEnumerable<Canvas> RootCanvases(Transform t)
    {
        if (t.GetComponent<Canvas>() is { } canvas) return [canvas];
        return Enumerable.Range(0, t.childCount).SelectMany(i => RootCanvases(t.GetChild(i)));
    }

    /// <summary>Every drawn object of each visible canvas, in drawing order (later is on top).</summary>
    public static List<List<Transform>> Drawn() => Canvases().Select(c =>
    {
        var list = new List<Transform>();
        Walk(c.transform, list);
        return list;
    }).ToList();

    static void Walk(Transform t, List<Transform> list)
    {
        if (!t.gameObject.activeSelf || t.GetComponent<Canvas>() is { enabled: false }) return;
        list.Add(t);
        for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), list);
    }

    /// <summary>A CanvasGroup up the chain has faded it out.</summary>
    public static bool Faded(Transform t) => Up(t).Any(p => p.GetComponent<CanvasGroup>() is { alpha: <= 0f });

    static IEnumerable<Transform> Up(Transform t)
    {
        for (; t != null; t = t.parent) yield return t;
    }

    /// <summary>Why raycasts don't reach it, or null: a CanvasGroup blocks them, or its canvas has no live raycaster.</summary>
    static string NoRaycasts(Transform t)
    {
        if (Up(t).Any(p => p.GetComponent<CanvasGroup>() is { blocksRaycasts: false })) return "doesn't take clicks";
        Canvas canvas = t.GetComponentInParent<Canvas>();
        return canvas?.GetComponent<GraphicRaycaster>() is { enabled: true } ? null : "is on a canvas that takes no clicks";
    }

    /// <summary>It and every RectTransform up to its root canvas span their parent exactly.</summary>
    static bool Stretched(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            if (t.GetComponent<Canvas>() is { } c && IsRoot(c)) return true;
            if (t is not RectTransform r || !Near(r.anchorMin, Vector2.zero) || !Near(r.anchorMax, Vector2.one)
                || !Near(r.offsetMin, Vector2.zero) || !Near(r.offsetMax, Vector2.zero) || !Near(r.localScale, Vector2.one)) return false;
        }
        return false;
    }

    static bool Near(Vector2 a, Vector2 b) => Mathf.Abs(a.x - b.x) < 0.01f && Mathf.Abs(a.y - b.y) < 0.01f;

    static bool IsRoot(Canvas c) => !Up(c.transform.parent).Any(p => p.GetComponent<Canvas>() != null);

    /// <summary>A later-drawn graphic that stretches over the whole canvas and catches clicks (a scrim, a blocker).</summary>
    static Graphic CoveredBy(Transform target, List<List<Transform>> drawn)
    {
        var all = drawn.SelectMany(l => l).ToList();
        int index = all.IndexOf(target);
        foreach (Transform t in all.Skip(index + 1))
        {
            if (Up(t).Contains(target)) continue;
            if (t.GetComponent<Graphic>() is { enabled: true, raycastTarget: true } g && NoRaycasts(t) == null && Stretched(t)) return g;
        }
        return null;
    }

    /// <summary>Why it can't be clicked or typed into, or null.</summary>
    static string Unusable(Selectable s, List<List<Transform>> drawn)
    {
        if (Faded(s.transform)) return "is faded out";
        if (!s.enabled || !s.IsInteractable()) return "is not interactable";
        if (NoRaycasts(s.transform) is { } why) return why;
        if (CoveredBy(s.transform, drawn) is { } cover)
            return $"is covered by {cover.name} ({cover.transform.GetComponentInParent<Canvas>()?.name})";
        return null;
    }

    /// <summary>
    /// The button whose label or name is text (or "Scope/text": under an object named Scope),
    /// topmost canvas first, then in tree order; with a note when others match too. Null and why when none can be clicked.
    /// </summary>
    public static (Button, string) FindButton(string text)
    {
        var drawn = Drawn();
        var matches = Candidates<Button>(drawn, b => Matches(b, text));
        int slash = text.LastIndexOf('/');
        if (matches.Count == 0 && slash > 0)
            matches = Candidates<Button>(drawn, b => Matches(b, text[(slash + 1)..])
                && Up(b.transform).Any(p => p.name.Equals(text[..slash], StringComparison.OrdinalIgnoreCase)));
        if (matches.Count == 0)
        {
            var shown = Candidates<Button>(drawn, b => !Faded(b.transform)).Select(b => $"[{Label(b)}]").Distinct();
            return (null, $"no button '{text}' on screen; buttons: {(shown.Any() ? string.Join(" ", shown) : "none")}");
        }
        var usable = matches.Where(b => Unusable(b, drawn) == null).ToList();
        if (usable.Count == 0) return (null, $"button '{text}' {Unusable(matches[0], drawn)}");
        string note = usable.Count > 1 ? $"{usable.Count} buttons match '{text}'; clicked the one in {Where(usable[0].transform)}" : null;
        return (usable[0], note);
    }

    /// <summary>The first input field under the visible object named name; throws saying why it can't be typed into.</summary>
    public static TMP_InputField FindField(string name)
    {
        var drawn = Drawn();
        var fields = Named(drawn, name).Select(t => t.GetComponentInChildren<TMP_InputField>()).Where(f => f != null).ToList();
        if (fields.Count == 0) throw new ArgumentException($"no input field under '{name}'");
        if (Unusable(fields[0], drawn) is { } why) throw new InvalidOperationException($"the field under '{name}' {why}");
        return fields[0];
    }

    /// <summary>A visible (not faded) object of that name is on screen.</summary>
    public static bool Shows(string name) => Named(Drawn(), name).Any();

    static IEnumerable<Transform> Named(List<List<Transform>> drawn, string name) =>
        Enumerable.Reverse(drawn).SelectMany(l => l).Where(t => t.name.Equals(name, StringComparison.OrdinalIgnoreCase) && !Faded(t));

    static List<T> Candidates<T>(List<List<Transform>> drawn, Func<T, bool> match) where T : Component =>
        Enumerable.Reverse(drawn).SelectMany(l => l).Select(t => t.GetComponent<T>()).Where(c => c != null && match(c)).ToList();

    static bool Matches(Button b, string text) => b.name.Equals(text, StringComparison.OrdinalIgnoreCase)
        || Label(b).Equals(text, StringComparison.OrdinalIgnoreCase) || Texts(b.transform).Any(s => s.Equals(text, StringComparison.OrdinalIgnoreCase));

    /// <summary>The nearest named row above it (a name with ':'), else its parent.</summary>
    static string Where(Transform t) =>
        Up(t.parent).FirstOrDefault(p => p.name.Contains(':') && !p.name.StartsWith("Option:"))?.name ?? t.parent?.name;

    /// <summary>Its texts joined, else its object name.</summary>
    public static string Label(Button b) => Texts(b.transform) is { Count: > 0 } texts ? string.Join(" ", texts) : b.name;

    /// <summary>The visible texts under t, rich-text tags left out, lines joined with " / ".</summary>
    public static List<string> Texts(Transform t) =>
        t.GetComponentsInChildren<Graphic>().Where(g => !Faded(g.transform)).Select(Text).Where(s => s.Length > 0).ToList();

    static readonly Regex Tag = new("<[^>]*>");

    /// <summary>What a text graphic shows, or "" (not a text, disabled, or invisible).</summary>
    public static string Text(Graphic g)
    {
        string raw = g is TMP_Text tmp ? tmp.text : g is UnityEngine.UI.Text legacy ? legacy.text : null;
        if (raw == null || !g.enabled || g.color.a <= 0f) return "";
        return string.Join(" / ", Tag.Replace(raw, "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
    }
}

/// <summary>The text that `screen` and `world` print.</summary>
public static class View
{
    /// <summary>
    /// Every visible canvas, bottom first: texts, [buttons] ([x]* selected tab or segment, "(off)"
    /// not interactable), {field text} or {(placeholder)}. A horizontal row or grid is one line;
    /// a group of several shown parts is indented one step.
    /// </summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        foreach (Canvas canvas in Ui.Canvases())
        {
            var lines = Lines(canvas.transform);
            if (lines.Count == 0) continue;
            sb.AppendLine($"== {canvas.name} (order {canvas.sortingOrder}) ==");
            int min = lines.Min(l => l.Indent);
            foreach (var (indent, text) in lines) sb.Append(' ', 2 * (indent - min + 1)).AppendLine(text);
        }
        return sb.Length > 0 ? sb.ToString() : "(nothing on screen)\n";
    }

    static List<(int Indent, string Text)> Lines(Transform t)
    {
        GameObject go = t.gameObject;
        if (!go.activeSelf || go.GetComponent<CanvasGroup>() is { alpha: <= 0f } || go.GetComponent<Canvas>() is { enabled: false }) return [];
        if (Token(t) is { } token) return token.Length > 0 ? [(0, token)] : [];
        var parts = Enumerable.Range(0, t.childCount).Select(i => Lines(t.GetChild(i))).Where(l => l.Count > 0).ToList();
        if (parts.Count == 0) return [];
        if (go.GetComponent<HorizontalLayoutGroup>() != null || go.GetComponent<GridLayoutGroup>() != null)
            return [(0, string.Join("  ", parts.SelectMany(p => p).Select(l => l.Text)))];
        if (parts.Count == 1) return parts[0];
        return parts.SelectMany(p => p).Select(l => (l.Indent + 1, l.Text)).ToList();
    }

    /// <summary>A button, a field or a text shows as one token; null for anything else.</summary>
    static string Token(Transform t)
    {
        string off = t.GetComponent<Selectable>() is { } s && !s.IsInteractable() ? " (off)" : "";
        if (t.GetComponent<Button>() is { enabled: true } b)
            return $"[{Ui.Label(b)}]" + (t.Find("Underline") is { } u && u.gameObject.activeSelf ? "*" : "") + off;
        if (t.GetComponent<TMP_InputField>() is { } f)
        {
            string placeholder = f.placeholder != null ? Ui.Text(f.placeholder) : "";
            return (f.text.Length > 0 ? "{" + f.text + "}" : "{(" + placeholder + ")}") + off;
        }
        return t.GetComponent<Graphic>() is { } g && Ui.Text(g) is { Length: > 0 } text ? text : null;
    }

    public static string Slots(Entity e) => string.Join(" | ", e.Slots);

    /// <summary>Item limits, containers and their slots, station capacities, the economy, the player, the phone and the lobby.</summary>
    public static string World()
    {
        var sb = new StringBuilder();
        string scene = MDSAPI.World.World.Scene;
        sb.AppendLine($"scene: {scene ?? "none"}{(scene == "Main" ? LocalPlayer.Exists ? ", player spawned" : ", player not spawned yet" : "")}");
        sb.AppendLine("item stack limits:");
        foreach (ItemDefinition i in Registry.Items)
            sb.AppendLine($"  {i.ID}: {i.StackLimit}{(i.OwnQuantity ? " (own count: a slot holds the cash per slot)" : "")}");
        sb.AppendLine("containers:");
        foreach (Entity e in MDSAPI.World.World.Entities)
        {
            string kind = e is LandVehicle v ? $"{e.TypeName}, type {v.VehicleType?.Name}" : e.TypeName;
            sb.AppendLine($"  {e.name} ({kind}, \"{e.DisplayName}\", guid {e.Guid}): {Slots(e)}");
        }
        sb.AppendLine("stations:");
        foreach (Entity e in MDSAPI.World.World.Entities)
        {
            if (e is DryingRack rack) sb.AppendLine($"  {e.name} ({e.TypeName}): capacity {rack.ItemCapacity}");
            if (e is MixingStation mixer) sb.AppendLine($"  {e.name} ({e.TypeName}): max mix {mixer.MaxMixQuantity}");
        }
        sb.AppendLine($"cash per slot: {Number(Economy.CashPerSlot)}");
        sb.AppendLine($"ATM weekly limit: {Number(Economy.AtmWeeklyLimit)}");
        sb.AppendLine($"player: looking at {LocalPlayer.LookedAt?.name ?? "nothing"}; cursor {(Controls.CursorFree ? "free" : "locked")}, "
            + $"look {OnOff(Controls.LookEnabled)}, move {OnOff(Controls.MovementEnabled)}, typing {OnOff(Controls.IsTyping)}");
        sb.AppendLine(Phone.IsOpen
            ? $"phone: open, {(Phone.HomeScreenOpen ? "home screen" : "home screen hidden")}, {(Phone.Horizontal ? "horizontal" : "upright")}, look offset {Number(Phone.LookOffset)}"
            : "phone: put away");
        sb.AppendLine(!Lobby.InLobby ? "lobby: none"
            : $"lobby: {(Lobby.IsHost ? "host" : "member")} in {Lobby.Folder}, {Lobby.MemberCount} members");
        return sb.ToString();
    }

    static string OnOff(bool on) => on ? "on" : "off";

    static string Number(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
}
