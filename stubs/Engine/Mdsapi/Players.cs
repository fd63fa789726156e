// Stand-in for MDSAPI.Players: the local player (spawned or not, what it looks at) and the game's
// player controls (typing flag, exit handlers for Escape, cursor, look and movement).
using System;
using System.Collections.Generic;
using System.Linq;
using MDSAPI.World;

namespace MDSAPI.Players
{
    public static class LocalPlayer
    {
        public static bool Exists { get; internal set; }

        internal static Entity Looking;

        /// <summary>What the player looks at; null before the player exists or once it is destroyed.</summary>
        public static Entity LookedAt => Exists && Looking != null ? Looking : null;
    }

    public static class Controls
    {
        static readonly List<(Func<bool> Handler, int Priority)> _exitHandlers = new();

        public static bool IsTyping { get; set; }
        public static bool CursorFree { get; private set; }
        public static bool LookEnabled { get; private set; } = true;
        public static bool MovementEnabled { get; private set; } = true;

        public static void SetCursorFree(bool free) => CursorFree = free;
        public static void SetLookEnabled(bool on) => LookEnabled = on;
        public static void SetMovementEnabled(bool on) => MovementEnabled = on;

        /// <summary>On Escape the game asks the handlers, highest priority first, until one takes it.</summary>
        public static bool AddExitHandler(Func<bool> handler, int priority)
        {
            _exitHandlers.Add((handler, priority));
            return true;
        }

        /// <summary>True when a handler took the Escape press.</summary>
        internal static bool Exit() =>
            _exitHandlers.OrderByDescending(h => h.Priority).ToList().Any(h => h.Handler());

        /// <summary>A freshly spawned player: cursor locked, look and movement on.</summary>
        internal static void Reset()
        {
            IsTyping = CursorFree = false;
            LookEnabled = MovementEnabled = true;
        }
    }
}
