/*
 * Runs a guided walkthrough over the mod's settings menu, one step at a time. Start picks the
 * steps, Go shows one, and Tick runs each frame: it handles Esc and Enter, marks a waiting step
 * done, and keeps the highlight laid out. Layout leaves a hole in a four-panel dim around the
 * union of the step's target rows, draws a thin frame around it, and PlaceBox sets the text box
 * beside it. Quest steps hide the layer and close the menu; TickQuest watches the phone, and
 * ResumeAfterQuest moves on or repeats the step when the window returns. Settings are kept aside
 * at Start and put back in Finish if they changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MDSAPI.Players;
using MelonLoader;
using Newtonsoft.Json;
using SCH1_StackLimitPlus.Networking;
using SCH1_StackLimitPlus.Settings;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI
{
    /// <summary>
    /// A guided walkthrough. One floating box at a time, with the thing it is talking about
    /// called out by a glowing outline. Steps that ask for a change wait until the change is made;
    /// quest steps close the window and send the player into the world or to the phone.
    /// </summary>
    public class Tutorial
    {
        /// <summary>
        /// Page value for tour steps that belong to no single menu page; Start("Intro") would
        /// select exactly those steps.
        /// </summary>
        private const string Intro = "Intro";

        /// <summary>The glowing border is larger than the row it is around, by this much.</summary>
        private const float HolePad = 6f;

        /// <summary>
        /// Space between the padded highlight and the nearest edge of the text box, in layer units.
        /// </summary>
        private const float Gap = 18f;
        /// <summary>
        /// Smallest margin PlaceBox keeps between the box and the screen edge.
        /// </summary>
        private const float Edge = 16f;
        /// <summary>
        /// The box has a fixed width; its height comes from the ContentSizeFitter added in the
        /// constructor.
        /// </summary>
        private const float BoxWidth = 400f;

        /// <summary>How long after the phone is put away the window is opened again.</summary>
        private const float ReopenDelay = 0.6f;

        /// <summary>
        /// Page picks the per-page run a step belongs to, and InTour puts it in the full tour. Tab
        /// is switched to on entry, and Targets finds the rows to call out. Done replaces the body
        /// once a Do step is finished. When filters steps once at Start, while SkipIf is asked
        /// every time Go walks over the step. Check replaces the default "settings changed" test,
        /// and Follow keeps the targets scrolled into view every frame.
        /// </summary>
        private record Step(string Page, bool InTour, Kind Kind, string Tab, Func<MenuView, RectTransform[]> Targets,
            string Title, string Body, string Done = null,
            Func<bool> When = null, Func<MenuView, bool> SkipIf = null, Func<RectTransform[], bool> Check = null,
            bool Follow = false);

        /// <summary>
        /// Info only reads. Do waits for a change on the host and acts like Info on a client. Quest
        /// and PhoneQuest hide the window and run an objective out in the game.
        /// </summary>
        private enum Kind
        {
            Info,
            Do,
            Quest,
            PhoneQuest
        }

        private readonly MenuView _menu;
        private readonly Action _closeMenu;
        private readonly RectTransform _layer;
        private readonly Image _blocker;
        /// <summary>
        /// Indices follow Layout: 0 top, 1 bottom, 2 left, 3 right. The frame uses the same order
        /// with bars 2 units thick.
        /// </summary>
        private readonly RectTransform[] _dim = new RectTransform[4];
        private readonly RectTransform[] _frame = new RectTransform[4];
        private readonly RectTransform _box;
        private readonly TextMeshProUGUI _counter;
        private readonly TextMeshProUGUI _title;
        private readonly TextMeshProUGUI _body;
        private readonly Button _back;
        private readonly Button _next;
        private readonly Button _skipStep;
        private readonly TextMeshProUGUI _nextLabel;
        /// <summary>
        /// On-screen objective shown while the window is closed for a quest step, driven by Next,
        /// TickQuest, ResumeAfterQuest and Finish.
        /// </summary>
        private readonly ObjectiveView _objective = new();

        private List<Step> _steps = new();
        private int _index;
        /// <summary>The rows being called out this step. A page is rebuilt after a tab press, so these are found anew on every entry to a step.</summary>
        private RectTransform[] _targets = Array.Empty<RectTransform>();
        /// <summary>
        /// Frames left before the targets are looked up. Go sets it to 2 so a page rebuilt by a tab
        /// switch has time to lay out before rows are searched for.
        /// </summary>
        private int _settleFrames;
        /// <summary>
        /// Settings version at step entry. A Do step without a Check counts as done once
        /// Core.SettingsVersion differs from it.
        /// </summary>
        private int _versionAtStep;
        /// <summary>
        /// Latches true once a waiting step passes its test, and only Go clears it.
        /// </summary>
        private bool _stepDone;
        /// <summary>
        /// Set by TickQuest the first time the phone menu is seen open during a phone step.
        /// ResumeAfterQuest reads it to decide whether that step was done.
        /// </summary>
        private bool _phoneSeen;
        /// <summary>
        /// Unscaled time at which TickQuest reopens the window; 0 means no reopen is pending.
        /// </summary>
        private float _reopenAt;
        /// <summary>
        /// JSON copy of the settings taken at Start; null on a client or when no run is active.
        /// </summary>
        private string _snapshot;
        /// <summary>
        /// Settings version at Start. Finish restores the snapshot only when the version has moved
        /// since then.
        /// </summary>
        private int _versionAtStart;
        public bool Running { get; private set; }
        /// <summary>
        /// True while the window is closed for a quest step. Tick does nothing during that time,
        /// and ResumeAfterQuest clears it.
        /// </summary>
        public bool WaitingForQuest { get; private set; }

        private static readonly Color Dim = new(0f, 0f, 0f, 0.72f);

        public Tutorial(Transform canvas, MenuView menu, Action closeMenu)
        {
            _menu = menu;
            _closeMenu = closeMenu;

            // The layer is stretched over the whole canvas. Children are added in drawing order:
            // blocker, then dims and frames, then the box last so it draws on top.
            _layer = UiFactory.Node("Tutorial", canvas);
            UiFactory.Stretch(_layer);
            // A transparent full-screen panel. Go and Tick turn its raycastTarget off only while a
            // Do step waits, so the player can reach the menu underneath.
            _blocker = UiFactory.Panel(_layer, new Color(0, 0, 0, 0), false, "Blocker");
            UiFactory.Stretch(_blocker.rectTransform);

            // Each dim and frame piece is anchored at the layer's centre, so Place can set it from
            // a rect centre and size. Frames are made non-raycast so they never catch clicks
            // themselves.
            for (int i = 0; i < 4; i++)
            {
                _dim[i] = Centered(UiFactory.Panel(_layer, Dim, false, "Dim").rectTransform);
                _frame[i] = Centered(UiFactory.Panel(_layer, Theme.Accent, false, "Frame").rectTransform);
                _frame[i].GetComponent<Graphic>().raycastTarget = false;
            }

            var box = UiFactory.Panel(_layer, new Color(Theme.Window.r, Theme.Window.g, Theme.Window.b, 1f),
                true, "Box");
            var edge = box.gameObject.AddComponent<Outline>();
            edge.effectColor = Theme.Line;
            edge.effectDistance = new Vector2(1, -1);
            _box = Centered(box.rectTransform);

            // Children fill the box width, and the fitter sizes the height to the text. This is
            // why only the width in the sizeDelta below matters.
            var column = box.gameObject.AddComponent<VerticalLayoutGroup>();
            column.padding = new RectOffset(20, 20, 16, 14);
            column.spacing = 6;
            column.childControlWidth = true;
            column.childControlHeight = true;
            column.childForceExpandWidth = true;
            column.childForceExpandHeight = false;
            box.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            _box.sizeDelta = new Vector2(BoxWidth, 0);

            _counter = UiFactory.Text(box.transform, "", Theme.Small, Theme.TextFaint, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Counter");
            _title = UiFactory.Text(box.transform, "", 18f, Theme.Text, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            _body = UiFactory.Text(box.transform, "", Theme.Body, Theme.TextMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Body");
            // Long bodies wrap inside the fixed width and grow the box instead of being cut off.
            _body.enableWordWrapping = true;
            _body.overflowMode = TextOverflowModes.Overflow;

            var buttons = UiFactory.Row(box.transform, 8, 34, "Buttons");
            // Skip tour goes straight to Finish, so it also puts settings back and marks the
            // tutorial completed.
            UiFactory.LinkButton(buttons.transform, "Skip tour", Finish);
            // Go skips the current step and moves forward; this button is only shown on quest
            // steps.
            _skipStep = UiFactory.LinkButton(buttons.transform, "Skip this step", () => Go(_index + 1));
            UiFactory.Size(UiFactory.Node("Spacer", buttons.transform));
            // Go with direction -1 also passes over Quest steps and steps whose SkipIf holds.
            _back = UiFactory.Button(buttons.transform, "Back", () => Go(_index - 1, -1), width: 80);
            _next = UiFactory.Button(buttons.transform, "Next", Next, primary: true, width: 96);
            // Go rewrites this label for every step: Go, Start, Done or Next.
            _nextLabel = _next.GetComponentInChildren<TextMeshProUGUI>();

            // The layer stays hidden until Start finds at least one step.
            _layer.gameObject.SetActive(false);
        }

        /// <summary>
        /// All three set to the middle means anchoredPosition is measured from the parent's centre.
        /// </summary>
        private static RectTransform Centered(RectTransform rt)
        {
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            return rt;
        }

        /// <summary>
        /// A null page gives the full tour: every InTour step in declaration order. Any other page
        /// gives only that page's steps; "Items", for example, yields the three Items steps. When
        /// is asked here just once, so the co-op step depends on the state at Start. With no steps
        /// the method returns early: Running stays false and nothing is kept aside.
        /// </summary>
        public void Start(string page)
        {
            var available = Steps().Where(s => s.When == null || s.When()).ToList();
            _steps = page == null
                ? available.Where(s => s.InTour).ToList()
                : available.Where(s => s.Page == page).ToList();
            if (_steps.Count == 0) return;

            // The walkthrough changes the real settings, so they are kept aside here and
            // put back when it ends. A client has nothing to undo, because it never changes anything.
            _snapshot = Core.IsClient ? null : JsonConvert.SerializeObject(Core.Settings, SettingsStore.Options);
            // Recorded even on a client, but Finish ignores it there because the snapshot is null.
            _versionAtStart = Core.SettingsVersion;

            Running = true;
            _layer.gameObject.SetActive(true);
            // Moves the layer to be the last child of the canvas, so it draws over the menu.
            _layer.SetAsLastSibling();
            Go(0, +1);
        }

        /// <summary>
        /// The Running guard makes repeat calls do nothing. Esc, Skip tour, and walking past the
        /// last step all end up here.
        /// </summary>
        public void Finish()
        {
            if (!Running) return;
            Running = WaitingForQuest = false;
            _reopenAt = 0;
            // Any exception from hiding the layer is swallowed so the phone unlock, restore and
            // completion mark still run.
            try
            {
                _layer.gameObject.SetActive(false);
            }
            catch (Exception)
            {
            }

            _objective.Hide();
            // Unlocks the phone even if Finish comes in the middle of a phone step that locked it.
            Core.PhoneMenu.Locked = false;

            // Anything changed during the walkthrough is put back; the key and window size stay as they are now.
            if (_snapshot != null && Core.SettingsVersion != _versionAtStart)
            {
                var restored = JsonConvert.DeserializeObject<ModSettings>(_snapshot, SettingsStore.Options);
                restored.Hotkey = Core.Settings.Hotkey;
                restored.WindowWidth = Core.Settings.WindowWidth;
                restored.WindowHeight = Core.Settings.WindowHeight;
                restored.HasTutorialCompleted = true;
                Core.ReplaceSettings(restored);
            }

            _snapshot = null;

            // Runs on every finish, including skips and per-page runs.
            Core.MarkTutorialCompleted();
        }

        /// <summary>Called when the window comes back during a quest step.</summary>
        public void ResumeAfterQuest()
        {
            WaitingForQuest = false;
            _reopenAt = 0;
            var kind = _steps[_index].Kind;
            bool done = kind == Kind.Quest ? _menu.IsAvailable("This object") : _phoneSeen;
            if (done && kind == Kind.Quest) _objective.Complete();
            else if (done) _objective.HideTop();
            else _objective.Hide();
            // Undoes Next's phone lock, closes the phone if it is still up, and puts the layer
            // back on top.
            Core.PhoneMenu.Locked = false;
            if (Core.PhoneMenu.IsOpen) Core.PhoneMenu.CloseWithPhone();
            _layer.gameObject.SetActive(true);
            _layer.SetAsLastSibling();
            // A finished quest moves on; an unfinished one stays on its step.
            if (done) Go(_index + 1);
            else
            {
                // Go resets the step's text, so the extra note is appended after it.
                Go(_index);
                // Say why the step is still open.
                _body.text = _steps[_index].Body + (kind == Kind.Quest
                    ? "\n\n<i>You weren't looking at one. Press Go to try again, or skip this step.</i>"
                    : "\n\n<i>The app wasn't opened. Press Go to try again, or skip this step.</i>");
            }
        }

        /// <summary>On a quest step Next is Go: the window closes and the objective is shown.</summary>
        private void Next()
        {
            // The hotkey is read each time, so the objective text matches the current binding.
            var key = Core.Settings.Hotkey;
            if (_steps[_index].Kind is Kind.Quest or Kind.PhoneQuest)
            {
                WaitingForQuest = true;
                // Cleared so a retry needs the app to be opened again.
                _phoneSeen = false;
                _layer.gameObject.SetActive(false);
                if (_steps[_index].Kind == Kind.Quest)
                    _objective.Show("Look at a shelf, rack or station and press [" + key + "]",
                        "Press " + key + " away from objects to return to the tour",
                        "Press " + key + " on a shelf, rack or station");
                else
                {
                    // Locked while waiting. It is unlocked in the TickQuest callback,
                    // ResumeAfterQuest and Finish.
                    Core.PhoneMenu.Locked = true;
                    _objective.Show("Open your phone and tap the StackLimit app",
                        "Press " + key + " to return to the tour", "Open StackLimit on your phone");
                }

                // Called after the layer is hidden and the objective shown.
                _closeMenu();
            }
            else Go(_index + 1);
        }

        /// <summary>During the phone step, notices the StackLimit app being opened and reopens the window after it is put away.</summary>
        public void TickQuest()
        {
            if (!Running || !WaitingForQuest || _steps[_index].Kind != Kind.PhoneQuest) return;
            if (_reopenAt > 0)
            {
                if (Time.unscaledTime >= _reopenAt)
                {
                    _reopenAt = 0;
                    Core.Overlay.Open(null);
                }

                return;
            }

            // Once _phoneSeen is set, this stays quiet until the callback sets _reopenAt.
            if (_phoneSeen || !Core.PhoneMenu.IsOpen) return;
            _phoneSeen = true;
            _objective.ShowDone(
                "That's the same StackLimit menu, right on your phone. Changes there apply straight away, just like in this window.",
                () =>
                {
                    _objective.HideTop();
                    Core.PhoneMenu.Locked = false;
                    Core.PhoneMenu.CloseWithPhone();
                    _reopenAt = Time.unscaledTime + ReopenDelay;
                });
        }

        /// <summary>
        /// Walks from <paramref name="index"/> in <paramref name="direction"/> to the next step that applies.
        /// Steps whose SkipIf holds are passed over, and going back passes over quest steps.
        /// </summary>
        private void Go(int index, int direction = +1)
        {
            while (index >= 0 && index < _steps.Count &&
                   (_steps[index].SkipIf?.Invoke(_menu) == true ||
                    (direction < 0 && _steps[index].Kind == Kind.Quest)))
                index += direction;
            if (index >= _steps.Count)
            {
                Finish();
                return;
            }

            _index = Mathf.Max(0, index);
            var step = _steps[_index];

            // The tab is only switched when it exists and is not already shown, so a step on the
            // current page does not rebuild it.
            if (step.Tab != null && _menu.IsAvailable(step.Tab) && _menu.CurrentTitle != step.Tab)
                _menu.Show(step.Tab);

            // A waiting Do step hides Next and turns off the blocker until Tick marks it done.
            bool waiting = IsWaiting(step);
            // Single-step runs show no counter. Otherwise the counter reads, for example, "3 /
            // 11".
            _counter.text = _steps.Count > 1 ? $"{_index + 1} / {_steps.Count}" : "";
            _title.text = step.Title;
            _body.text = step.Body;
            _blocker.raycastTarget = !waiting;
            _back.SetShown(_index > 0);
            _next.SetShown(!waiting);
            _skipStep.gameObject.SetActive(step.Kind is Kind.Quest or Kind.PhoneQuest);
            _nextLabel.text = step.Kind is Kind.Quest or Kind.PhoneQuest ? "Go"
                : _index == 0 && _steps.Count > 1 ? "Start"
                : _index == _steps.Count - 1 ? "Done" : "Next";

            // Per-step state is reset: targets are cleared and looked up two ticks later. Until
            // then Layout dims the whole screen and centres the box.
            _versionAtStep = Core.SettingsVersion;
            _stepDone = false;
            _targets = Array.Empty<RectTransform>();
            _settleFrames = 2;
            Layout();
        }

        /// <summary>
        /// Clients never wait. Since they change nothing, a Do step acts as a plain read-only step
        /// for them.
        /// </summary>
        private static bool IsWaiting(Step s) => s.Kind == Kind.Do && !Core.IsClient;

        /// <summary>
        /// Runs once per frame while the window is up. Esc finishes the run, and Enter acts like
        /// Next only when the step is not waiting.
        /// </summary>
        public void Tick()
        {
            if (!Running || WaitingForQuest) return;
            var step = _steps[_index];

            // Esc and Enter are ignored while the player is typing.
            bool typing = Controls.IsTyping;
            if (!typing && Input.GetKeyDown(KeyCode.Escape))
            {
                Finish();
                return;
            }

            // Waiting until the step is done, so Enter cannot skip a required change.
            bool waiting = IsWaiting(step) && !_stepDone;
            if (!typing && !waiting && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
            {
                Next();
                return;
            }

            // A step that has to be done is marked so once its check passes, or, without a check,
            // once the settings have changed since the step began.
            if (waiting && _settleFrames == 0 &&
                (step.Check != null ? step.Check(_targets) : Core.SettingsVersion != _versionAtStep))
            {
                _stepDone = true;
                _body.text = "<color=#8FD88F>Done.</color> " + step.Done;
                _blocker.raycastTarget = true;
                _next.SetShown(true);
            }

            // Keeps the called-out rows in view once the page has settled.
            if (step.Follow && _settleFrames == 0) ScrollIntoView();

            // With Go setting 2, targets are found on the second Tick after entry. If none of them
            // is visible, Next is shown anyway so a missing row cannot trap the player on a Do
            // step.
            if (_settleFrames > 0 && --_settleFrames == 0)
            {
                _targets = step.Targets(_menu);
                ScrollIntoView();
                if (TargetRect() == null) _next.SetShown(true);
            }

            // Laid out every frame so the hole follows scrolling, resizing and the box's changing
            // height.
            Layout();
        }

        /// <summary>
        /// Example: a target from (100,50) to (300,80) is padded to (94,44)-(306,86). The top dim
        /// runs from y 86 to the screen top across the full width, and the bottom dim from the
        /// screen bottom to y 44. The side panels fill x below 94 and above 306 between those
        /// heights, and the frame bars sit 2 units outside the padded rect.
        /// </summary>
        private void Layout()
        {
            var screen = _layer.rect;
            if (TargetRect() is { } target)
            {
                target = Rect.MinMaxRect(target.xMin - HolePad, target.yMin - HolePad, target.xMax + HolePad,
                    target.yMax + HolePad);
                Place(_dim[0], Rect.MinMaxRect(screen.xMin, target.yMax, screen.xMax, screen.yMax));
                Place(_dim[1], Rect.MinMaxRect(screen.xMin, screen.yMin, screen.xMax, target.yMin));
                Place(_dim[2], Rect.MinMaxRect(screen.xMin, target.yMin, target.xMin, target.yMax));
                Place(_dim[3], Rect.MinMaxRect(target.xMax, target.yMin, screen.xMax, target.yMax));

                Place(_frame[0], Rect.MinMaxRect(target.xMin - 2, target.yMax, target.xMax + 2, target.yMax + 2));
                Place(_frame[1], Rect.MinMaxRect(target.xMin - 2, target.yMin - 2, target.xMax + 2, target.yMin));
                Place(_frame[2], Rect.MinMaxRect(target.xMin - 2, target.yMin, target.xMin, target.yMax));
                Place(_frame[3], Rect.MinMaxRect(target.xMax, target.yMin, target.xMax + 2, target.yMax));
                foreach (var f in _frame) f.gameObject.SetActive(true);

                PlaceBox(screen, target);
                return;
            }

            // Either there is nothing to point at, or its row is not on the page right now.
            Place(_dim[0], screen);
            for (int i = 1; i < 4; i++) Place(_dim[i], Rect.zero);
            foreach (var f in _frame) f.gameObject.SetActive(false);
            _box.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Negative widths or heights, which happen when the hole reaches past the screen, become
        /// 0.
        /// </summary>
        private static void Place(RectTransform rt, Rect r)
        {
            rt.anchoredPosition = r.center;
            rt.sizeDelta = new Vector2(Mathf.Max(0, r.width), Mathf.Max(0, r.height));
        }

        /// <summary>
        /// Puts the box beside the highlight: to its right, its left, below or above it, whichever
        /// fits on screen first. When none fits, it goes below and is kept on screen.
        /// </summary>
        private void PlaceBox(Rect screen, Rect hole)
        {
            var size = _box.rect.size;
            Vector2[] spots =
            {
                new(hole.xMax + Gap + size.x / 2, hole.center.y),
                new(hole.xMin - Gap - size.x / 2, hole.center.y),
                new(hole.center.x, hole.yMin - Gap - size.y / 2),
                new(hole.center.x, hole.yMax + Gap + size.y / 2)
            };
            var keep = Rect.MinMaxRect(
                screen.xMin + Edge + size.x / 2, screen.yMin + Edge + size.y / 2,
                screen.xMax - Edge - size.x / 2, screen.yMax - Edge - size.y / 2);
            var best = spots[2];
            foreach (var spot in spots)
                if (keep.Contains(spot))
                {
                    best = spot;
                    break;
                }

            _box.anchoredPosition = new Vector2(Mathf.Clamp(best.x, keep.xMin, keep.xMax),
                Mathf.Clamp(best.y, keep.yMin, keep.yMax));
        }

        /// <summary>What is being pointed at, expressed in the tutorial layer's own space.</summary>
        private Rect? TargetRect()
        {
            Rect? result = null;
            foreach (var t in _targets)
            {
                if (t == null || !t.gameObject.activeInHierarchy) continue;
                var rect = InSpace(t, _layer);
                // A row is clipped to the scroll view it sits in; one scrolled fully out of sight is left out.
                var scroller = t.GetComponentInParent<ScrollRect>();
                if (scroller != null)
                {
                    var view = InSpace(scroller.viewport != null ? scroller.viewport : scroller.GetComponent<RectTransform>(), _layer);
                    rect = Rect.MinMaxRect(Mathf.Max(rect.xMin, view.xMin), Mathf.Max(rect.yMin, view.yMin),
                        Mathf.Min(rect.xMax, view.xMax), Mathf.Min(rect.yMax, view.yMax));
                    if (rect.width <= 0 || rect.height <= 0) continue;
                }
                result = Union(result, rect);
            }
            return result;
        }

        /// <summary>
        /// A null accumulator simply takes the new rect, so the first target starts the union.
        /// </summary>
        private static Rect Union(Rect? a, Rect b) => a == null
            ? b
            : Rect.MinMaxRect(Mathf.Min(a.Value.xMin, b.xMin), Mathf.Min(a.Value.yMin, b.yMin),
                Mathf.Max(a.Value.xMax, b.xMax), Mathf.Max(a.Value.yMax, b.yMax));

        /// <summary>A rect's corners, converted through world space, so any of it works in any parent's space.</summary>
        private static Rect InSpace(RectTransform t, RectTransform space)
        {
            var min = space.InverseTransformPoint(t.TransformPoint(t.rect.min));
            var max = space.InverseTransformPoint(t.TransformPoint(t.rect.max));
            return Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x),
                Mathf.Max(min.y, max.y));
        }

        /// <summary>
        /// Uses the scroll rect of the first non-null target and works in its viewport space. If
        /// the targets stick out above the viewport, or are taller than the viewport less 24, their
        /// top is set 12 below the viewport top. If they stick out below, their bottom is set 12
        /// above the viewport bottom. Example: viewport top 0 and target top 40 give shift -52, and
        /// the content's y is kept between 0 and content height minus viewport height.
        /// </summary>
        private void ScrollIntoView()
        {
            var scroller = _targets.FirstOrDefault(t => t != null)?.GetComponentInParent<ScrollRect>();
            if (scroller == null || scroller.content == null) return;
            var view = scroller.viewport != null ? scroller.viewport : scroller.GetComponent<RectTransform>();
            Rect? wanted = null;
            foreach (var t in _targets)
                if (t != null) wanted = Union(wanted, InSpace(t, view));
            if (wanted == null) return;
            var w = wanted.Value;
            var v = view.rect;
            float shift = 0;
            if (w.yMax > v.yMax || w.height > v.height - 24) shift = v.yMax - 12 - w.yMax;
            else if (w.yMin < v.yMin) shift = v.yMin + 12 - w.yMin;
            // Leaves the scroll alone when the targets already fit, so Follow steps do not stop
            // the player's own scrolling.
            if (shift == 0) return;
            scroller.StopMovement();
            var p = scroller.content.anchoredPosition;
            float max = Mathf.Max(0, scroller.content.rect.height - v.height);
            scroller.content.anchoredPosition = new Vector2(p.x, Mathf.Clamp(p.y + shift, 0, max));
        }

        /// <summary>
        /// May return an array holding null when no such row exists in the current tab; TargetRect
        /// and ScrollIntoView skip nulls.
        /// </summary>
        private static Func<MenuView, RectTransform[]> Row(string label) =>
            m => new[] { m.FindInCurrentTab("Setting:" + label) };

        /// <summary>
        /// Used for steps with nothing to call out: the whole screen is dimmed and the box is
        /// centred.
        /// </summary>
        private static RectTransform[] Nothing(MenuView m) => Array.Empty<RectTransform>();

        // Every step of the full tour and of the per-page tutorials, in order.
        private static IEnumerable<Step> Steps()
        {
            var key = Core.Settings.Hotkey;
            yield return new Step(Intro, true, Kind.Info, "Items", Nothing,
                "Welcome to StackLimit Plus",
                "Pockets full again? Let's make some room.");
            yield return new Step("Items", true, Kind.Do, "Items", Row("Stack limit"),
                "Raise the limit",
                "Type <b>100</b> here and press Enter. Every stackable item will then fit 100 in one slot: your pockets, shelves and vans.",
                "Every stackable item now stacks to 100. Clear the field any time to go back to the game's own sizes.");
            yield return new Step("Items", true, Kind.Do, "Items", Row("Product"),
                "Product gets its own",
                "Give <b>Product</b> its own number. Your product will stack to that, while everything else keeps the limit you just set.",
                "Product now has its own limit. The most specific setting always wins: an item beats its category, a category beats the global limit.");
            // Two targets are joined into one highlight. Check looks at the search field in the
            // first one, and Follow keeps the list in view while results change.
            yield return new Step("Items", true, Kind.Do, "Items",
                m => new[] { m.FindInCurrentTab("SearchRow"), m.FindInCurrentTab("ItemList") },
                "Find one item",
                "Search for an item, like <b>Baggie</b> or <b>OG Kush</b>. Any single item can get a limit that beats everything above.",
                "Found it. Type a number in its row and only that item changes.",
                Check: t => t.FirstOrDefault()?.GetComponentInChildren<TMP_InputField>()?.text.Length > 0, Follow: true);

            yield return new Step("Places", true, Kind.Do, "Places", Row("Preset"),
                "Where it applies",
                "Pick where your limits apply: just your pockets, everything except stations, or everywhere.",
                "Saved. Unless you pick Everywhere, stations keep the game's own amounts, so your workers spread batches over every slot and nothing gets halved.");

            // With Tab null the current page stays, and the tab buttons themselves are called out.
            yield return new Step(Intro, true, Kind.Info, null,
                m => new[] { m.TabButton("Cash"), m.TabButton("Stations") },
                "More to tweak",
                "Cash per slot and the ATM limit live under Cash. Drying rack and mixer sizes live under Stations.");

            // ResumeAfterQuest counts this done once the "This object" tab is available.
            yield return new Step(Intro, true, Kind.Quest, null, Nothing,
                "One object, its own rules",
                "Press Go, then look at a shelf, rack or station and press <b>[" + key + "]</b>.");

            // Skipped whenever no object was chosen, in either walking direction.
            yield return new Step("This object", true, Kind.Do, "This object",
                m => new[] { m.FindInCurrentTab("Setting:Stack size"), m.FindInCurrentTab("Setting:Cash per slot") },
                "Just this one",
                "Change the limit for just this object. Everything else keeps following Places.",
                "Only this one changed. It keeps its own limit until you reset it here.",
                SkipIf: m => !m.IsAvailable("This object"));

            yield return new Step("Settings", true, Kind.Info, "Settings", Row("Menu key"),
                "Your key", "<b>" + key + "</b> opens this menu. Change it here if it clashes with another mod.");
            yield return new Step(Intro, true, Kind.PhoneQuest, null, Nothing,
                "On your phone",
                "StackLimit is also an app on your phone. Press Go, then open your phone and tap the StackLimit app.");
            // Client-only; the When filter is applied in Start.
            yield return new Step("Settings", true, Kind.Info, "Settings", Nothing,
                "Co-op", "The host's settings apply. Only they can change them.",
                When: () => Core.IsClient);

            // A null HelpButton leaves a null in the array, which is skipped, so the box is then
            // centred.
            yield return new Step(Intro, true, Kind.Info, null,
                m => new[] { m.HelpButton?.GetComponent<RectTransform>() },
                "Need a reminder?",
                "Every page has its own short tutorial. Press <b>?</b> on a page to walk through just that page.");

            // These steps are not in the tour and only appear when Start is given their page.
            yield return new Step("Cash", false, Kind.Do, "Cash",
                Row("Cash per slot"),
                "Cash per slot", "Set how much cash one storage slot holds. Bigger numbers mean fewer slots full of cash.",
                "Every storage slot that takes cash now holds that much. Clear it to go back to vanilla.");
            yield return new Step("Stations", false, Kind.Do, "Stations",
                Row("Drying rack"),
                "Bigger batches", "Set how much a drying rack works on at once. Higher means bigger batches per rack.",
                "Every drying rack uses the new size. To change one rack alone, look at it and press " + key + ".");
        }
    }
}
