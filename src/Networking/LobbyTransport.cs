using MDSAPI.Network;

namespace SCH1_StackLimitPlus.Networking;

/// <summary>Carries the host's settings through the lobby's shared data, under the mod's own key.</summary>
public static class LobbyTransport
{
    const string Key = "StackLimitPlus.Settings";

    public static bool InLobby => Lobby.InLobby;
    public static bool IsHost => Lobby.IsHost;
    public static int Members => Lobby.MemberCount;

    public static void Publish(string json) => Lobby.SetData(Key, json);

    /// <summary>The host's last published settings, or null.</summary>
    public static string Read() => Lobby.GetData(Key);
}
