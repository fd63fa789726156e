using Newtonsoft.Json;
using SCH1_StackLimitPlus.Networking;
using SCH1_StackLimitPlus.Settings;

namespace SCH1_StackLimitPlus.Game;

/// <summary>
/// Co-op: the lobby host publishes its settings; a client uses them instead of its own until it
/// leaves the lobby.
/// </summary>
public static class LobbySync
{
    static bool _dirty, _inLobby;
    static int _members;
    static string _applied;

    /// <summary>The host's settings changed: publish them on the next tick.</summary>
    public static void MarkDirty() => _dirty = true;

    public static void Tick()
    {
        if (!LobbyTransport.InLobby)
        {
            if (Core.IsClient) Core.RestoreLocalSettings();
            _inLobby = false;
            _applied = null;
            return;
        }

        if (LobbyTransport.IsHost)
        {
            // A client that went straight on to host a lobby of its own left the last one.
            if (Core.IsClient) Core.RestoreLocalSettings();
            // A lobby that just started, and someone joining, are sent the settings too.
            int members = LobbyTransport.Members;
            if (_dirty || !_inLobby || members != _members) LobbyTransport.Publish(Shared(Core.Settings));
            _dirty = false;
            _members = members;
        }
        else
        {
            var json = LobbyTransport.Read();
            if (json != null && json != _applied)
            {
                _applied = json;
                try { Core.ApplyHostSettings(JsonConvert.DeserializeObject<ModSettings>(json, SettingsStore.Options)); }
                catch (JsonException e) { Core.ErrorOnce($"The host's settings could not be read: {e.Message}"); }
            }
        }
        _inLobby = true;
    }

    /// <summary>The settings less the per-computer values (key, window size, tutorial).</summary>
    static string Shared(ModSettings s)
    {
        var copy = JsonConvert.DeserializeObject<ModSettings>(JsonConvert.SerializeObject(s, SettingsStore.Options), SettingsStore.Options);
        copy.Hotkey = null;
        copy.WindowWidth = copy.WindowHeight = null;
        copy.HasTutorialCompleted = false;
        return JsonConvert.SerializeObject(copy, SettingsStore.Options);
    }
}
