// Stand-in for Unity's RectTransform, RectTransformUtility, Canvas and CanvasGroup: rects follow
// Unity's anchor rules through the tree, a root screen-space canvas covers the screen in pixels.
// No layout engine, no drawing.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private float _z;

        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100, 100);

        /// <summary>The parent's rect in the parent's space; none (a zero rect) under a plain Transform.</summary>
        private Rect ParentRect => Parent is RectTransform p ? p.rect : default;

        /// <summary>Where anchoredPosition is measured from: the anchors' box, at the pivot.</summary>
        private Vector2 AnchorPoint
        {
            get
            {
                var r = ParentRect;
                var at = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return r.min + Vector2.Scale(r.size, at);
            }
        }

        public override Vector3 localPosition
        {
            get { var p = AnchorPoint + anchoredPosition; return new Vector3(p.x, p.y, _z); }
            set { anchoredPosition = (Vector2)value - AnchorPoint; _z = value.z; }
        }

        /// <summary>In the object's own space, around its pivot.</summary>
        public Rect rect
        {
            get
            {
                if (ScreenRoot(out var s))
                    return new Rect(-Screen.width / 2f / s, -Screen.height / 2f / s, Screen.width / s, Screen.height / s);
                var size = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>For screen-space canvases, whose world space is screen pixels.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        internal override bool NeedsRect => true;

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>From a CanvasScaler on the same object that scales with the screen size, else 1.</summary>
        public float scaleFactor
        {
            get
            {
                var scaler = gameObject.GetComponent<UI.CanvasScaler>();
                if (scaler is null || scaler.uiScaleMode != UI.CanvasScaler.ScaleMode.ScaleWithScreenSize) return 1f;
                var reference = scaler.referenceResolution;
                float w = System.MathF.Log2(Screen.width / reference.x), h = System.MathF.Log2(Screen.height / reference.y);
                return System.MathF.Pow(2f, w + (h - w) * scaler.matchWidthOrHeight);
            }
        }

        /// <summary>No canvas above it.</summary>
        internal bool IsRoot
        {
            get
            {
                for (var p = transform.parent; p is not null; p = p.parent)
                    if (p.gameObject.GetComponent<Canvas>() is not null) return false;
                return true;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
