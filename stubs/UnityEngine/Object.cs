// Stand-in for Unity's object model (UnityEngine.CoreModule): Object, GameObject, Component,
// Transform, RectTransform, Behaviour and MonoBehaviour. Plain C# objects with no engine behind
// them; a destroyed object compares equal to null, as in Unity, and AddComponent runs Awake at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public enum FindObjectsSortMode
    {
        None
    }

    public class Object
    {
        /// <summary>
        /// Every object not yet destroyed, in creation order; the finds read it.
        /// </summary>
        internal static readonly List<Object> Live = new List<Object>();

        private static int _nextId;

        private readonly int _id = ++_nextId;
        private bool _destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public virtual string name { get; set; }

        public int GetInstanceID()
        {
            return _id;
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return Live.OfType<T>()
                .Where(o => findObjectsInactive == FindObjectsInactive.Include || IsActive(o))
                .ToArray();
        }

        /// <summary>
        /// Marks a GameObject so that SceneManager.LoadScene keeps it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).KeepOnLoad = true;
        }

        internal static void DestroyImmediate(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (obj is GameObject go)
            {
                go.DestroyHierarchy();
            }

            obj._destroyed = true;
            Live.Remove(obj);
        }

        private static bool IsActive(Object o)
        {
            if (o is GameObject go)
            {
                return go.activeInHierarchy;
            }

            return !(o is Component c) || c.gameObject.activeInHierarchy;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return _id;
        }
    }

    public enum PrimitiveType
    {
        Cube
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        internal bool KeepOnLoad;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = (Transform)Attach(rect ? typeof(RectTransform) : typeof(Transform));

            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get; }

        public string tag { get; set; } = "Untagged";

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// A cube is a one-unit box collider here; there is no mesh to render.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            return new GameObject(type.ToString(), typeof(BoxCollider));
        }

        public void SetActive(bool value)
        {
            // Only the flag changes here; in Unity, a change of active state also runs OnEnable or
            // OnDisable on the object's scripts.
            _activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = Attach(type);
            EngineHost.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return _components.OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }

            found.AddRange(_components.OfType<T>());
            foreach (Transform child in transform.Children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        private Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        internal void DestroyHierarchy()
        {
            foreach (Transform child in transform.Children.ToArray())
            {
                DestroyImmediate(child.gameObject);
            }

            transform.SetParent(null, true);
            foreach (Component component in _components)
            {
                EngineHost.Call(component, "OnDestroy");
                DestroyImmediate(component);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    /// <summary>
    /// Position and rotation are kept in world space for each object; a parent's move does not
    /// carry its children.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 position { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Transform parent { get; private set; }

        public int childCount => Children.Count;

        public Transform GetChild(int index)
        {
            return Children[index];
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored, and since positions are kept in world space nothing
            // moves; in Unity, false keeps the local position, so the world position follows the
            // new parent.
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        public void SetAsLastSibling()
        {
            SetParent(parent, true);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 pivot { get; set; }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain property here; in Unity, changing enabled also runs OnEnable or OnDisable on the
        /// script.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            // The size argument is ignored and only the name is kept; Unity uses the size as the
            // font's default size.
            return new Font { name = fontname };
        }
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            // Each call makes a new empty object named after the file; Unity returns the engine's
            // built-in asset for that path.
            return new T { name = Path.GetFileNameWithoutExtension(path) };
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }
    }
}
