// Stand-in for Unity's Input, KeyCode, Time, Screen, Camera and colliders: input, time and screen
// size are fed by the start; a collider is a box in screen pixels hit by a camera ray from a
// screen point. No physics, no rendering.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The stand-in's own values; the mouse buttons are one run at the end.</summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Insert, Delete, Home, End, PageUp, PageDown,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    /// <summary>Only the left mouse button is ever held.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Down = new();
        private static bool _held, _wasHeld;

        public static Vector3 mousePosition { get; private set; }
        public static bool anyKeyDown => Down.Count > 0 || GetMouseButtonDown(0);
        public static bool GetKeyDown(KeyCode key) => key == KeyCode.Mouse0 ? GetMouseButtonDown(0) : Down.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && _held && !_wasHeld;
        public static bool GetMouseButton(int button) => button == 0 && _held;

        // host: the key is down during the next frame only.
        public static void PressKey(KeyCode key) => Down.Add(key);

        // host: moves the mouse and holds or releases the left button; the press is seen in the next frame.
        public static void SetMouse(Vector2 position, bool held)
        {
            mousePosition = position;
            _held = held;
        }

        // host: called after each frame; clears the one-frame key and mouse edges.
        public static void EndFrame()
        {
            Down.Clear();
            _wasHeld = _held;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }

        // host: one frame of the given length.
        public static void Advance(float seconds)
        {
            deltaTime = unscaledDeltaTime = seconds;
            time += seconds;
            unscaledTime += seconds;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920; // host: setter
        public static int height { get; set; } = 1080; // host: setter
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public class Camera : Behaviour
    {
        /// <summary>The ray starts at the screen point itself.</summary>
        public Ray ScreenPointToRay(Vector3 pos) => new(pos, new Vector3(0, 0, 1));
    }

    public class Collider : Component
    {
        public Rect ScreenRect; // host: where the collider shows on screen, in pixels

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!gameObject.activeInHierarchy || !ScreenRect.Contains(ray.origin)) return false;
            hitInfo = new RaycastHit { point = ray.origin, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider { }
}
