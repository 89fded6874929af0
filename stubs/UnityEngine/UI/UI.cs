/*
 * Stand-in for Unity's UI system (UnityEngine.UI and the Canvas, CanvasGroup, CanvasRenderer and GUISkin
 * of UnityEngine). It draws and lays out nothing: its components hold what the code sets; a Button runs
 * its onClick listeners when clicked (see Host.cs for the host's click).
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object { }

    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }

        /// <summary>Nothing is laid out or drawn, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>The colour a graphic is drawn with on top of its own (set by the cross fades).</summary>
    public sealed class CanvasRenderer : Component
    {
        private Color color_ = Color.white;
        public Color GetColor() { return color_; }
        public void SetColor(Color color) { color_ = color; }
        public float GetAlpha() { return color_.a; }
        public void SetAlpha(float alpha) { color_.a = alpha; }
    }

    public class GUISkin : ScriptableObject { }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultMaterial_;
        private Material material_;

        public static Material defaultGraphicMaterial
        {
            get { return defaultMaterial_ ? defaultMaterial_ : (defaultMaterial_ = new Material { name = "Default UI Material" }); }
        }

        public Color color { get; set; } = Color.white;
        public virtual Material material { get { return material_ ? material_ : defaultGraphicMaterial; } set { material_ = value; } }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

        // the fades take effect at once
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha) targetColor.a = canvasRenderer.GetAlpha();
            canvasRenderer.SetColor(targetColor);
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        private string text_ = string.Empty;
        /// <summary>
        /// Null is stored as given, and every set, even to the same value, reaches
        /// Engine.TextChanged; Unity's Text stores null as an empty string and skips a value equal
        /// to the current one.
        /// </summary>
        public string text { get { return text_; } set { text_ = value; Engine.TextChanged?.Invoke(this); } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public TextAnchor alignment { get; set; }

        /// <summary>An estimate: glyphs half as wide as the font size, lines wrapped at the rect's width.</summary>
        public float preferredHeight
        {
            get
            {
                float perLine = Mathf.Max(1f, rectTransform.rect.width / (fontSize * 0.5f));
                int lines = 0;
                foreach (string line in (text ?? string.Empty).Split('\n')) lines += Mathf.Max(1, Mathf.CeilToInt(line.Length / perLine));
                return lines * fontSize * lineSpacing;
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        /// <summary>Interactable, and so are the CanvasGroups above it.</summary>
        public bool IsInteractable()
        {
            if (!interactable) return false;
            // Every CanvasGroup up to the root counts here, whereas Unity stops climbing at a
            // group set to ignore parent groups, a setting this CanvasGroup does not have.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent onClick_ = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return onClick_; } set { onClick_ = value; } }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick_.Invoke();
        }

        // listeners added in code are not saved with the object: a copy keeps only the wired ones
        protected internal override Object CloneAsset()
        {
            Button copy = (Button)base.CloneAsset();
            copy.onClick_ = new ButtonClickedEvent { calls_ = onClick_.calls_ };
            return copy;
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }
}
