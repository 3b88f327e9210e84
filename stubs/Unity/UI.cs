// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events, Canvas,
// Font, Resources, RectTransformUtility): the components hold the values the code sets; there is
// no renderer and no layout engine. The host calls the pointer interfaces and invokes a button's
// onClick or a field's onEndEdit, as Unity's EventSystem would.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class Font : Object { }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_builtin = new Dictionary<string, Object>();

        /// <summary>
        /// Any path yields an object, created once and cached under that name; Unity gives null for
        /// a path that is not built in.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            if (!s_builtin.TryGetValue(path, out Object resource))
            {
                resource = s_builtin[path] = new T { name = path };
            }
            return (T)resource;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>For a screen-space canvas, which covers the screen: the point relative to its pivot.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(screenPoint.x - Screen.width * rect.pivot.x, screenPoint.y - Screen.height * rect.pivot.y);
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action m_calls;

        public void AddListener(Action call) => m_calls += call;
        public void Invoke() => m_calls?.Invoke();
    }

    public class UnityEvent<T>
    {
        private Action<T> m_calls;

        public void AddListener(Action<T> call) => m_calls += call;
        public void Invoke(T arg) => m_calls?.Invoke(arg);
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour { }
    public class GraphicRaycaster : MonoBehaviour { }
    public class RectMask2D : MonoBehaviour { }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public string text;
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class InputField : MonoBehaviour
    {
        public Text textComponent;
        public string text;
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
    }

    public class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth;
        public bool childControlHeight;
        public bool childForceExpandWidth;
        public bool childForceExpandHeight;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit;
        public FitMode verticalFit;
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        /// <summary>
        /// horizontal, vertical and scrollSensitivity start as false, false and 0 here; Unity's
        /// ScrollRect starts them as true, true and 1.
        /// </summary>
        public bool horizontal;
        public bool vertical;
        public float scrollSensitivity;
    }

    public class LayoutElement : MonoBehaviour
    {
        /// <summary>
        /// These sizes start at 0 here; in Unity each starts at -1, which means unset.
        /// </summary>
        public float minWidth;
        public float minHeight;
        public float preferredWidth;
        public float preferredHeight;
        public float flexibleWidth;
    }
}
