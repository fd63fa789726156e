using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MDSAPI;
using MDSAPI.Updates;
using MelonLoader;
using MelonLoader.Utils;
using SCH1_StackLimitPlus.Game;
using SCH1_StackLimitPlus.Settings;
using SCH1_StackLimitPlus.UI;
using UnityEngine;
using LobbySync = SCH1_StackLimitPlus.Game.LobbySync;

[assembly: MelonInfo(typeof(SCH1_StackLimitPlus.Core), "StackLimit Plus", MenuView.Version, "Galberen")]

namespace SCH1_StackLimitPlus;

public class Core : MelonMod
{
    public static bool PlayerReady { get; private set; }

    /// <summary>True when using a lobby host's settings; the local StackLimitPlus.json is left untouched.</summary>
    public static bool IsClient { get; set; }

    /// <summary>One-shot hotkey rebind: the next pressed key is handed here instead of triggering the overlay.</summary>
    public static Action<KeyCode> HotkeyCapture { get; set; }

    /// <summary>
    /// Shared by the overlay and the phone menu, so both are built with the same tabs in the same
    /// order.
    /// </summary>
    static bool AddTabs(MenuView menu)
    {
        menu.AddTab(new UI.Tabs.ObjectTab());
        menu.AddTab(new UI.Tabs.ItemsTab());
        menu.AddTab(new UI.Tabs.PlacesTab());
        menu.AddTab(new UI.Tabs.CashTab());
        menu.AddTab(new UI.Tabs.StationsTab());
        menu.AddTab(new UI.Tabs.SettingsTab());
        return true;
    }

    const int CHECK_INTERVAL = 60; // how often to check if player is loaded (in frames)

    // Errors that would repeat every frame are logged only once.
    static readonly HashSet<string> _loggedErrors = [];

    /// <summary>
    /// Keyed on the exact text, and the set is never cleared. A message that embeds exception text
    /// is logged once for each distinct text.
    /// </summary>
    public static void ErrorOnce(string message)
    {
        if (_loggedErrors.Add(message)) MelonLogger.Error(message);
    }

    static SettingsStore _store;
    public static ModSettings Settings { get; private set; } = ModSettings.CreateDefault();
    public static ItemCatalog Catalog { get; } = new();
    public static OverlayHost Overlay { get; } = new(AddTabs);
    public static PhoneApp PhoneMenu { get; } = new(AddTabs);
    static readonly HintView _hint = new();       // "Change limit" prompt below the game's prompt
    static readonly TutorialNotice _notice = new(); // welcome message until the tutorial is completed

    bool _sceneLoaded;
    bool _playerReady;
    int _frameCounter;
    float _worldTimer; // how long since the world's resources were last re-applied

    // Set when the required MDSAPI version is missing; the mod then does nothing.
    static bool _disabled;

    public override void OnInitializeMelon()
    {
        // If the requirement is missing, nothing below runs and _store stays null. Every callback
        // that could use it returns early on _disabled or on PlayerReady, which then never becomes
        // true.
        if (!MDSAPI.MdsApi.Requires("0.2.0", "StackLimit Plus")) { _disabled = true; return; }
        UpdateCheck.Register("StackLimit Plus", Info.Version, "Galberen/SCH1_StackLimitPlus", "https://www.nexusmods.com/schedule1/mods/623");
        string dir = MelonEnvironment.UserDataDirectory;
        _store = new SettingsStore(Path.Combine(dir, "StackLimitPlus.json"), Path.Combine(dir, "StackLimitPlus.txt"));
        _store.Error += msg => MelonLogger.Error(msg);
        Settings = _store.Load();
        MelonLogger.Msg($"StackLimitPlus loaded. Global limit: {Settings.Global?.ToString() ?? "vanilla"}, hotkey: {Settings.Hotkey}");
        Hooks.Install();
        WorldValues.Install();
        // Applied before any player exists; limits that need the world wait for ApplyAll once the
        // player is detected.
        WorldValues.ApplyConstants(Settings);
    }

    public static int SettingsVersion { get; private set; }

    /// <summary>A user-initiated settings change: re-apply, persist (unless a client), and let open menus redraw so the other controls show the right values too.</summary>
    public static void SettingsChanged()
    {
        // Only user-initiated changes bump this; RestoreLocalSettings does not.
        SettingsVersion++;
        ApplyAll();
        // A client neither writes the host's values into its own file nor marks them for sending
        // to the lobby.
        if (!IsClient) { _store.Save(Settings); Game.LobbySync.MarkDirty(); }
        Overlay.Refresh();
        PhoneMenu.Refresh();
    }

    /// <summary>Save the current settings to this save (local only: joined lobbies never overwrite the host's copy).</summary>
    public static void SaveLocal()
    {
        if (!IsClient) _store.Save(Settings);
    }

    /// <summary>Remember that the tutorial was completed, also while using a host's settings.</summary>
    public static void MarkTutorialCompleted()
    {
        // Returning early here avoids rewriting the file when the flag is already set.
        if (Settings.HasTutorialCompleted) return;
        Settings.HasTutorialCompleted = true;
        if (!IsClient) _store.Save(Settings);
        else
        {
            // The host's settings are not written locally; only the tutorial flag goes into the local file.
            ModSettings own = _store.Load();
            own.HasTutorialCompleted = true;
            _store.Save(own);
        }
    }

    /// <summary>Take the host's settings; local preferences are kept.</summary>
    public static void ApplyHostSettings(ModSettings host)
    {
        // These must be copied before Settings is replaced, because afterwards Settings is the
        // host object.
        host.Hotkey = Settings.Hotkey; // per-computer preferences stay local
        host.WindowWidth = Settings.WindowWidth;
        host.WindowHeight = Settings.WindowHeight;
        host.HasTutorialCompleted = Settings.HasTutorialCompleted;
        // This must be set before SettingsChanged so that the host settings are neither saved
        // locally nor marked dirty.
        IsClient = true;
        Settings = host;
        SettingsChanged();
    }

    /// <summary>Replace the settings wholesale from an imported file, then apply and persist them.</summary>
    public static void ReplaceSettings(ModSettings s)
    {
        // IsClient is left unchanged, so a client applies the imported settings without saving
        // them.
        Settings = s;
        SettingsChanged();
    }

    /// <summary>Take back the local settings (left the lobby).</summary>
    public static void RestoreLocalSettings()
    {
        IsClient = false;
        Settings = _store.Load();
        ApplyAll();
        Overlay.Refresh();
        PhoneMenu.Refresh();
    }

    /// <summary>The object the overlay was opened for, if the player was looking at one.</summary>
    public static Target OpenTarget { get; private set; }

    /// <summary>
    /// A name that doesn't match a KeyCode falls back to F6, and the match is case-sensitive.
    /// </summary>
    public static KeyCode HotkeyCode => Enum.TryParse(Settings.Hotkey, out KeyCode v) ? v : KeyCode.F6;

    public override void OnApplicationQuit()
    {
        if (!_disabled) Overlay.EndTutorial();
    }

    public override void OnSceneWasLoaded(int buildIndex, string sceneName)
    {
        if (_disabled) return;
        Overlay.EndTutorial();
        // Player detection is armed only in the "Main" scene; any other scene leaves the mod idle
        // until the next load.
        _sceneLoaded = sceneName == "Main";
        _playerReady = false;
        PlayerReady = false;
        _frameCounter = 0;
        // Objects and places are gone after a scene change, pointers included.
        PlaceResolver.ClearCache();
        ItemCatalog.ClearPointerCache();
        // A menu open at the scene change went with its canvas, without giving the controls back.
        InputBlocker.Reset();
        Theme.ResetCaches();
    }

    public override void OnUpdate()
    {
        if (_disabled) return;
        // The counter only advances while waiting, so the check runs once every 60 frames, about
        // once a second at 60 fps.
        if (_sceneLoaded && !_playerReady && ++_frameCounter >= CHECK_INTERVAL)
        {
            _frameCounter = 0;

            if (IsPlayerLoaded())
            {
                _playerReady = true;
                PlayerReady = true;

                ApplyAll();
                MelonLogger.Msg($"Local player detected. Applied limits to {Catalog.Items.Count} items.");

                if (!Settings.HasTutorialCompleted) _notice.Show(Settings.Hotkey);
            }
        }

        if (!PlayerReady) return;

        // Unscaled time keeps the 30-second re-apply running while the game is paused or
        // time-scaled.
        _worldTimer += Time.unscaledDeltaTime;
        if (_worldTimer >= 30f)
        {
            _worldTimer = 0f;
            // The periodic re-apply runs only when some world value is customised; with none set,
            // the world keeps its own values.
            bool worldCustomised = Settings.DryingRackCapacity != null
                          || Settings.MixerMaxMix.Count > 0
                          || Settings.Objects.Values.Any(o => o.Capacity != null);
            if (worldCustomised)
            {
                try { WorldValues.Apply(Settings); }
                catch (Exception ex) { ErrorOnce($"Could not apply cash/rack/mixer values: {ex.Message}"); }
            }
        }

        // While a rebind is pending, the overlay toggle and all ticks are skipped, so the key
        // being bound can't also open the overlay.
        if (HotkeyCapture != null)
        {
            CaptureHotkey();
        }
        else
        {
            // Ignored while typing, so entering the key's letter into a text field doesn't toggle
            // the overlay.
            if (UnityEngine.Input.GetKeyDown(HotkeyCode) && !MDSAPI.Players.Controls.IsTyping)
            {
                if (Overlay.IsOpen) Overlay.Close();
                else
                {
                    // Rescanning before opening keeps the lists current; the target is captured
                    // once here rather than followed live.
                    Catalog.Rescan();
                    OpenTarget = LookTarget.Current;
                    Overlay.Open(OpenTarget != null ? "This object" : null);
                }
            }

            Overlay.Tick();
            LookTarget.Tick(Overlay.IsOpen);
            LookTarget.TickCash();
            PhoneMenu.Tick();
            Game.LobbySync.Tick();
            _notice.Tick(Overlay.IsOpen || PhoneMenu.IsOpen);
        }
    }

    public override void OnLateUpdate()
    {
        if (!PlayerReady) return;
        // This runs in LateUpdate, after this frame's LookTarget.Tick. The hint is hidden while
        // either menu is open.
        _hint.Show(LookTarget.Current != null && !Overlay.IsOpen && !PhoneMenu.IsOpen, Settings.Hotkey);
    }

    static void CaptureHotkey()
    {
        if (!UnityEngine.Input.anyKeyDown) return;
        foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
        {
            // Mouse buttons are skipped so that clicking the rebind control isn't taken as the new
            // hotkey.
            if (k == KeyCode.None || (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6)) continue;
            if (!UnityEngine.Input.GetKeyDown(k)) continue;
            Action<KeyCode> cb = HotkeyCapture;
            // Cleared before the call so the callback can start another capture, and a throwing
            // callback doesn't leave capture armed.
            HotkeyCapture = null;
            cb?.Invoke(k);
            return;
        }
    }

    /// <summary>
    /// Apply the item limits and the world values from the current settings.
    /// </summary>
    static void ApplyAll()
    {
        Catalog.Apply(Settings);
        // Item limits are applied outside the try, so a failure in world values doesn't undo them
        // and is logged only once.
        try { WorldValues.Apply(Settings); }
        catch (Exception ex) { ErrorOnce($"Could not apply cash/rack/mixer values: {ex.Message}"); }
    }

    static bool IsPlayerLoaded()
    {
        try
        {
            return MDSAPI.Players.LocalPlayer.Exists;
        }
        catch (Exception e)
        {
            // A failure counts as "not loaded", and the check is retried at the next interval.
            ErrorOnce($"Error checking if player is loaded: {e.Message}");
            return false;
        }
    }
}
