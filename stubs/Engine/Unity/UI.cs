// Stand-in for Unity's UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems: the UI
// components are plain data, a click is the start invoking Button.onClick. No layout engine, no
// drawing, no raycasting.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _calls = new();

        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke() { foreach (var call in _calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _calls = new();

        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke(T0 arg0) { foreach (var call in _calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components; they bring a RectTransform with them.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        internal override bool NeedsRect => true;
    }

    public class EventSystem : Behaviour
    {
        /// <summary>The last enabled one on an active object.</summary>
        public static EventSystem current => Object.FindObjectsOfType<EventSystem>().LastOrDefault(e => e.enabled);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }

        public Mode mode { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable { get; set; } = true;
        /// <summary>
        /// Starts as an all-zero ColorBlock in this stub, with every colour, the multiplier and the
        /// fade duration at zero. Unity's Selectable starts from ColorBlock.defaultColorBlock
        /// instead.
        /// </summary>
        public ColorBlock colors { get; set; }
        /// <summary>
        /// Starts with mode None here, because None is the enum's zero value. Unity's Selectable
        /// starts with Automatic navigation.
        /// </summary>
        public Navigation navigation { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }

        /// <summary>Interactable, and no CanvasGroup on it or above it turns interaction off.</summary>
        public bool IsInteractable()
        {
            if (!interactable) return false;
            // In this stub every CanvasGroup up to the root counts. Unity stops climbing at a
            // group that ignores parent groups.
            for (var t = transform; t is not null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is { interactable: false }) return false;
            return true;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new();
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
        public bool ignoreLayout { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new();
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new(100, 100);
        public Vector2 spacing { get; set; }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform viewport { get; set; }
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public bool inertia { get; set; } = true;

        /// <summary>Nothing moves on its own here.</summary>
        public void StopMovement() { }
    }

    public class RectMask2D : UIBehaviour { }

    public class Mask : UIBehaviour { }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new(1, -1);
    }

    public class Outline : Shadow { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour { }
}
