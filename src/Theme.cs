/*
 * Holds the shared colours and text sizes for the menu, plus lazily created assets: a font taken
 * from the game's existing text, and small rounded-rectangle and ring sprites drawn pixel by
 * pixel. Each asset getter returns its cached value when present, and the sprites are kept across
 * scene loads. ResetCaches clears only the font, so the next access chooses it again while the
 * sprites stay.
 */
using System.Linq;
using UnityEngine;

namespace SCH1_StackLimitPlus.UI
{
    public static class Theme
    {
        public static readonly Color Scrim = Hex("#000000", 0.2f);
        public static readonly Color Window = Hex("#262626", 0.94f);
        public static readonly Color Sidebar = Hex("#262626", 0f);
        public static readonly Color Raised = Hex("#141414", 0.55f);
        public static readonly Color Hover = Hex("#3A3A3A", 0.9f);
        public static readonly Color Pressed = Hex("#474747", 0.9f);
        public static readonly Color Line = Hex("#FFFFFF", 0.12f);
        public static readonly Color Text = Hex("#F2F2F2", 1f);
        public static readonly Color TextMuted = Hex("#A8A8A8", 1f);
        public static readonly Color TextFaint = Hex("#767676", 1f);
        public static readonly Color Accent = Hex("#FFFFFF", 1f);
        public static readonly Color AccentText = Hex("#1A1A1A", 1f);
        public static readonly Color Danger = Hex("#E0574B", 1f);

        public const float Title = 20f;
        public const float Body = 15f;
        public const float Small = 12.5f;
        public const float RowHeight = 44f;
        public const float Pad = 20f;

        static Color Hex(string hex, float a = 1f)
        {
            // The result of the parse is ignored and alpha is always replaced by a, so each
            // colour's opacity comes only from the second argument.
            Color c;
            ColorUtility.TryParseHtmlString(hex, out c);
            c.a = a;
            return c;
        }

        static Il2CppTMPro.TMP_FontAsset _font;
        static Sprite _rounded;
        static Sprite _ring;

        // The most common font asset is found by majority vote over the current UI.
        public static Il2CppTMPro.TMP_FontAsset Font
        {
            get
            {
                // Cached only when a font was found; with no text on screen the getter returns
                // null and searches again on the next call.
                if (_font != null) return _font;
                Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppArrayBase<Il2CppTMPro.TextMeshProUGUI> texts = UnityEngine.Object.FindObjectsOfType<Il2CppTMPro.TextMeshProUGUI>();
                _font = texts.Where(t => t.font != null).GroupBy(t => t.font.name).OrderByDescending(g => g.Count())
                             .Select(g => g.First().font).FirstOrDefault();
                return _font;
            }
        }

        public static Sprite Rounded
        {
            get
            {
                if (_rounded != null) return _rounded;
                try
                {
                    const int S = 16;
                    Texture2D tex = new Texture2D(S, S, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
                    for (int y = 0; y < S; y++) for (int x = 0; x < S; x++)
                    {
                        // Same corner-distance scheme as the phone icon, with a 2-pixel radius on
                        // a 16-pixel texture.
                        float dx = Mathf.Max(0f, Mathf.Max(2 - x - 0.5f, x + 0.5f - (S - 2)));
                        float dy = Mathf.Max(0f, Mathf.Max(2 - y - 0.5f, y + 0.5f - (S - 2)));
                        float a = Mathf.Clamp01(2f - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f);
                        // Edge pixels outside on only one axis are forced opaque, so only the four
                        // corners fade; corner pixel (0,0) gets alpha clamp(2 - 2.12 + 0.5), about
                        // 0.38.
                        if (dx == 0 || dy == 0) a = 1f;
                        tex.SetPixel(x, y, new Color(1, 1, 1, a));
                    }
                    tex.Apply();
                    // 3-pixel borders on every side make it a sliced sprite, so the rounded
                    // corners keep their size while the middle stretches.
                    _rounded = Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(3, 3, 3, 3));
                    UnityEngine.Object.DontDestroyOnLoad(tex);
                    UnityEngine.Object.DontDestroyOnLoad(_rounded);
                }
                catch (System.Exception ex) { Core.ErrorOnce("Rounded sprite unavailable, using square corners: " + ex.Message); }
                return _rounded;
            }
        }

        public static Sprite Ring
        {
            get
            {
                if (_ring != null) return _ring;
                try
                {
                    const int S = 64;
                    float r = 30f, cx = S / 2f;
                    Texture2D tex = new Texture2D(S, S, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
                    for (int y = 0; y < S; y++) for (int x = 0; x < S; x++)
                    {
                        float d = Mathf.Sqrt((x + 0.5f - cx) * (x + 0.5f - cx) + (y + 0.5f - cx) * (y + 0.5f - cx));
                        // Alpha is 2.5 - 1.2 times the distance from the radius-30 circle centred
                        // at 32: fully opaque within 1.25 pixels of the circle and fading to zero
                        // about 2.08 pixels away.
                        tex.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(2.5f - Mathf.Abs(d - r) * 1.2f)));
                    }
                    tex.Apply();
                    _ring = Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f), 100f);
                    UnityEngine.Object.DontDestroyOnLoad(tex);
                    UnityEngine.Object.DontDestroyOnLoad(_ring);
                }
                catch (System.Exception ex) { Core.ErrorOnce("Ring sprite unavailable: " + ex.Message); }
                return _ring;
            }
        }

        public static void ResetCaches() { _font = null; }
    }
}
