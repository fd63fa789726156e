// Stand-in for the MDSAPI modding API's entry points: the version check, the update check and the
// Unity helpers (MDSAPI, MDSAPI.Updates, MDSAPI.Unity). No network here.
using System;
using MelonLoader;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MDSAPI
{
    public static class MdsApi
    {
        public const string Version = "0.2.3";

        /// <summary>False, with an error naming the mod, when this API is older than minVersion.</summary>
        public static bool Requires(string minVersion, string modName)
        {
            if (System.Version.Parse(Version) >= System.Version.Parse(minVersion)) return true;
            MelonLogger.Error($"{modName} needs MDSAPI {minVersion} or newer; this is {Version}.");
            return false;
        }
    }
}

namespace MDSAPI.Updates
{
    public static class UpdateCheck
    {
        public static void Register(string modName, string version, string repo, string page) =>
            MelonLogger.Msg($"[MDSAPI] Update check for {modName} {version} ({repo}) skipped: no network here.");
    }
}

namespace MDSAPI.Unity
{
    public static class Cross
    {
        public static void OnClick(Button button, Action onClick) => button.onClick.AddListener(() => onClick());

        public static void Listen<T>(UnityEvent<T> e, Action<T> handler) => e.AddListener(v => handler(v));

        public static string TypeName(Component c) => c.GetType().Name;

        /// <summary>The cast the interop layer needs; null when the object isn't a T.</summary>
        public static T As<T>(this UnityEngine.Object o) where T : UnityEngine.Object => o as T;
    }
}
