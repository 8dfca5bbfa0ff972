// Stand-in for Unity's uGUI (the UnityEngine.UI assembly, with its EventSystems types). The
// components are property bags with nothing laid out or drawn; Button.onClick,
// Toggle.onValueChanged (raised when isOn changes) and InputField.onEndEdit are working events,
// so a host can click, tick and type.
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }

    public class StandaloneInputModule : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        private bool _isOn;

        public Graphic graphic { get; set; }

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }

                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public Text textComponent { get; set; }
        public string text { get; set; }
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; }
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; }
        public bool childForceExpandHeight { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class LayoutElement : MonoBehaviour
    {
        /// <summary>
        /// These sizes start at 0 here, unlike Unity, where -1 marks a size as unused.
        /// </summary>
        public float minWidth { get; set; }
        public float preferredWidth { get; set; }
        public float preferredHeight { get; set; }
        public float flexibleWidth { get; set; }
        public float flexibleHeight { get; set; }
    }

    public class ScrollRect : MonoBehaviour
    {
        /// <summary>
        /// Both axes start off here, unlike Unity, where a new ScrollRect scrolls both ways.
        /// </summary>
        public bool horizontal { get; set; }
        public bool vertical { get; set; }
        public float scrollSensitivity { get; set; }
        public RectTransform viewport { get; set; }
        public RectTransform content { get; set; }
    }

    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic { get; set; }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode
        {
            PreferredSize
        }

        /// <summary>
        /// With PreferredSize as the only mode, a new fitter already fits its height here, unlike
        /// Unity, where the default is Unconstrained.
        /// </summary>
        public FitMode verticalFit { get; set; }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize
        }

        /// <summary>
        /// A new scaler here already scales with screen size, unlike Unity, which starts at
        /// ConstantPixelSize.
        /// </summary>
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }
}
