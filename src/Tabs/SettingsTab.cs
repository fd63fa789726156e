/*
 * Builds and refreshes the Settings tab: the menu hotkey, a tutorial button on the desktop layout
 * only, and a full reset that needs two clicks. ToggleCapture puts a key callback into
 * Core.HotkeyCapture or clears it, and while one is set Refresh shows "Press a key…" and relabels
 * the button Cancel. _resetArmedUntil is shared between OnReset and Refresh, so the reset button's
 * label reflects whether a second click will act.
 */
using SCH1_StackLimitPlus.Settings;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI.Tabs;

public class SettingsTab : Tab
{
    public override string Title => "Settings";

    private TextMeshProUGUI _hotkey = null!;
    private Button _change = null!;
    private Button _reset = null!;
    /// <summary>
    /// Unscaled time until which a second Reset click performs the reset; zero or any past time
    /// means disarmed.
    /// </summary>
    private float _resetArmedUntil;

    public override void Build(RectTransform content, bool phone)
    {
        var root = ScrollBody(content, phone);

        UiFactory.SectionTitle(root, "Menu", 12);
        var hotkeyRow = UiFactory.SettingRow(root, "Menu key", "Opens this menu, or the settings of the object you look at", phone, out _);
        _hotkey = UiFactory.Text(hotkeyRow, "", Theme.Body, Theme.Text, FontStyles.Normal, TextAlignmentOptions.MidlineRight);
        UiFactory.Size(_hotkey, 120, 34);
        _change = UiFactory.Button(hotkeyRow, "Change", ToggleCapture, width: 120, height: 34);

        // The tutorial is offered on the desktop layout only.
        if (!phone)
        {
            var helpRow = UiFactory.SettingRow(root, "Tutorial", "A quick tour of what the mod does", phone, out _);
            UiFactory.Button(helpRow, "Show tutorial", () => Core.Overlay.StartTutorial(), width: 160, height: 34);
        }

        UiFactory.SectionTitle(root, "Reset", 18);
        var resetRow = UiFactory.SettingRow(root, "Reset everything", "Every limit back to vanilla. Your menu key stays.", phone, out _);
        _reset = UiFactory.Button(resetRow, "Reset", OnReset, width: 160, height: 34);

        var path = UiFactory.Text(root, "Saved in UserData/StackLimitPlus.json", Theme.Small, Theme.TextFaint);
        UiFactory.Size(path, height: 40);
    }

    private void ToggleCapture()
    {
        // A click while capturing, on the button now labelled Cancel, clears the callback and ends
        // capture without saving anything.
        if (Core.HotkeyCapture != null) { Core.HotkeyCapture = null; Refresh(); return; }

        Core.HotkeyCapture = key =>
        {
            // Escape saves nothing, so the old key stays; any other key is stored by its KeyCode
            // name, e.g. KeyCode.F6 is saved as "F6".
            if (key != KeyCode.Escape) Commit(s => s.Hotkey = key.ToString());
            Core.Overlay.Refresh();
        };
        Refresh();
    }

    private void OnReset()
    {
        // Unscaled time keeps the window working while the game is paused or slowed. For example,
        // a click at 10.0 arms until 13.0; a click at 12.5 resets, and one at 13.5 only arms
        // again.
        if (Time.unscaledTime > _resetArmedUntil)
        {
            // First click only warns; a second one within three seconds does it.
            _resetArmedUntil = Time.unscaledTime + 3;
            Refresh();
            return;
        }
        // Disarming comes before the ReadOnly check, so a read-only second click still clears the
        // armed state instead of leaving it pending.
        _resetArmedUntil = 0;
        if (ReadOnly) return;

        // The menu key and the tutorial flag are copied from the current settings, so a reset
        // neither changes the key nor brings the tutorial back.
        var fresh = ModSettings.CreateDefault();
        fresh.Hotkey = Core.Settings.Hotkey;
        fresh.HasTutorialCompleted = Core.Settings.HasTutorialCompleted;
        Core.ReplaceSettings(fresh);
    }

    public override void Refresh()
    {
        var capturing = Core.HotkeyCapture != null;
        _hotkey.text = capturing ? "Press a key…" : Core.Settings.Hotkey;
        _hotkey.color = capturing ? Theme.Accent : Theme.Text;
        _change.GetComponentInChildren<TextMeshProUGUI>().text = capturing ? "Cancel" : "Change";

        // This uses the opposite of OnReset's comparison, so the label reads "Click again to
        // reset" exactly while a click would perform the reset.
        var armed = Time.unscaledTime <= _resetArmedUntil;
        var label = _reset.GetComponentInChildren<TextMeshProUGUI>();
        label.text = armed ? "Click again to reset" : "Reset";
        label.color = armed ? Theme.Danger : Theme.Text;
        _reset.interactable = !ReadOnly;
    }
}
