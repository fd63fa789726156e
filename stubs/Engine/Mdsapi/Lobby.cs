// Stand-in for MDSAPI.Network: the game's co-op lobby. Two running programs share it through a
// folder: the host writes `host` (its id) and the lobby data (data/<key>); members register in
// members/<id>; clients poll. The host leaving removes `host`, which closes the lobby for clients.
using System;
using System.Collections.Generic;
using System.IO;
using MelonLoader;

namespace MDSAPI.Network
{
    public static class Lobby
    {
        static readonly Dictionary<string, string> _data = new Dictionary<string, string>();
        static readonly string _me = Environment.ProcessId + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        static string _hostId;

        public static bool InLobby => Folder != null;
        public static bool IsHost { get; private set; }
        public static int MemberCount { get; private set; }

        // host: the lobby's folder, or null.
        public static string Folder { get; private set; }

        /// <summary>Host only: what members read under key.</summary>
        public static void SetData(string key, string value)
        {
            if (!IsHost) return;
            _data[key] = value;
            string file = Path.Combine(Folder, "data", Uri.EscapeDataString(key));
            File.WriteAllText(file + ".tmp", value);
            File.Move(file + ".tmp", file, true);
        }

        public static string GetData(string key) => InLobby && _data.TryGetValue(key, out string v) ? v : null;

        // host: opens a lobby in dir, as its host.
        public static void Host(string dir)
        {
            Leave();
            foreach (string sub in new[] { "data", "members" })
            {
                string path = Path.Combine(dir, sub);
                if (Directory.Exists(path)) Directory.Delete(path, true);
                Directory.CreateDirectory(path);
            }
            _hostId = _me;
            File.WriteAllText(Path.Combine(dir, "host"), _hostId);
            Folder = dir;
            IsHost = true;
            MemberCount = 1;
        }

        // host: joins the lobby hosted in dir; false when nobody hosts there.
        public static bool Join(string dir)
        {
            Leave();
            string host = ReadOrNull(Path.Combine(dir, "host"));
            if (host == null) return false;
            _hostId = host;
            File.WriteAllText(Path.Combine(dir, "members", _me), "");
            Folder = dir;
            IsHost = false;
            Poll();
            return true;
        }

        // host: leaves; a host leaving closes the lobby.
        public static void Leave()
        {
            if (!InLobby) return;
            try
            {
                if (IsHost)
                {
                    File.Delete(Path.Combine(Folder, "host"));
                    Directory.Delete(Path.Combine(Folder, "data"), true);
                    Directory.Delete(Path.Combine(Folder, "members"), true);
                }
                else File.Delete(Path.Combine(Folder, "members", _me));
            }
            catch (IOException) { }
            Closed();
        }

        // host: run each frame; a client sees the members and the host's data, or that the lobby closed.
        public static void Poll()
        {
            if (!InLobby) return;
            try
            {
                if (!IsHost && ReadOrNull(Path.Combine(Folder, "host")) != _hostId)
                {
                    MelonLogger.Msg("[MDSAPI] The lobby was closed: the host left.");
                    Closed();
                    return;
                }
                MemberCount = 1 + Directory.GetFiles(Path.Combine(Folder, "members")).Length;
                if (IsHost) return;
                _data.Clear();
                foreach (string file in Directory.GetFiles(Path.Combine(Folder, "data")))
                {
                    if (file.EndsWith(".tmp")) continue;
                    string value = ReadOrNull(file);
                    if (value != null) _data[Uri.UnescapeDataString(Path.GetFileName(file))] = value;
                }
            }
            catch (IOException) { }
        }

        static void Closed()
        {
            Folder = _hostId = null;
            IsHost = false;
            MemberCount = 0;
            _data.Clear();
        }

        static string ReadOrNull(string file)
        {
            try { return File.ReadAllText(file); }
            catch (IOException) { return null; }
        }
    }
}
