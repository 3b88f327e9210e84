// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour,
// Transform, RectTransform): a plain world of live objects kept in creation order, with no
// renderer. Engine.cs runs its frames.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// No == operator is defined here, unlike UnityEngine.Object, so a destroyed object does not
    /// equal null; m_destroyed marks it instead.
    /// </summary>
    public class Object
    {
        internal static readonly List<Object> s_live = new List<Object>();
        internal bool m_destroyed;

        public string name { get; set; }

        public Object()
        {
            s_live.Add(this);
        }

        /// <summary>
        /// Does nothing here, as no scenes are loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Runs OnDisable and OnDestroy on the object's behaviours and its children's, and takes
        /// them out of the world at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null || obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray()) Destroy(child.gameObject);
                foreach (Component c in go.m_components.ToArray()) Destroy(c);
                go.transform.SetParent(null);
            }
            else if (obj is Component component)
            {
                if (component.gameObject.activeInHierarchy) Engine.Send(component, "OnDisable");
                Engine.Send(component, "OnDestroy");
                component.gameObject.m_components.Remove(component);
            }
            obj.m_destroyed = true;
            s_live.Remove(obj);
        }

        /// <summary>
        /// sortMode is ignored and inactive objects are included, unlike Unity, which leaves them
        /// out by default.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return s_live.OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        /// <summary>Every object's transform is a RectTransform here.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<RectTransform>();
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; Unity would also call OnEnable or OnDisable on the
        /// behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>Runs Awake on the new component before returning it.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            // Unity calls OnEnable after Awake; here only Awake runs.
            T component = new T();
            component.gameObject = this;
            m_components.Add(component);
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T component = t.gameObject.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            return s_live.OfType<GameObject>().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 position;
        public Transform parent { get; private set; }
        public int childCount => m_children.Count;

        /// <summary>
        /// worldPositionStays is ignored: position is a plain field that parenting never changes.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }

        public Transform GetChild(int index) => m_children[index];

        public void SetAsLastSibling()
        {
            if (parent == null) return;
            parent.m_children.Remove(this);
            parent.m_children.Add(this);
        }

        /// <summary>Finds a descendant by a path of names such as "Panel/Button".</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.m_children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;

        /// <summary>
        /// A screen-space canvas is the size of the screen; anything else is its sizeDelta, since
        /// no layout pass runs here.
        /// </summary>
        public Rect rect
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                Vector2 size = canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? new Vector2(Screen.width, Screen.height) : sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
