// Stand-in for Unity's frame loop, input, cursor, time and immediate-mode GUI (UnityEngine's
// CoreModule, InputLegacyModule and IMGUIModule), plus the enums and Canvas that uGUI code uses.
// Nothing is rendered: each GUI call is recorded for the frame. EngineHost holds the host's own
// controls that a real engine keeps to itself: step a frame, press a key, read what was drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        F5,
        F6,
        F7,
        F8,
        F9,
        F10
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public enum TextAnchor
    {
        MiddleLeft,
        MiddleCenter
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum HorizontalWrapMode
    {
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate
    }

    public static class Time
    {
        public static float unscaledTime => EngineHost.FrameCount * EngineHost.FrameSeconds;
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return EngineHost.Pressed.Contains(key);
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public int sortingOrder { get; set; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private static Texture2D _whiteTexture;

        public static Texture2D whiteTexture => _whiteTexture ?? (_whiteTexture = new Texture2D { name = "UnityWhite" });
    }

    /// <summary>
    /// Each call is recorded with the GUI colour at the time it was made.
    /// </summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawTexture(Rect position, Texture image)
        {
            EngineHost.GuiCalls.Add(new GuiCall("DrawTexture", position, color, image.name));
        }

        public static void Label(Rect position, string text)
        {
            EngineHost.GuiCalls.Add(new GuiCall("Label", position, color, text));
        }
    }

    public sealed class GuiCall
    {
        public GuiCall(string kind, Rect rect, Color color, string text)
        {
            Kind = kind;
            Rect = rect;
            Color = color;
            Text = text;
        }

        public string Kind { get; }
        public Rect Rect { get; }
        public Color Color { get; }
        public string Text { get; }

        public override string ToString() => $"{Kind} {Rect} {Color} {Text}";
    }

    /// <summary>
    /// The host's side of the engine. A frame advances unscaled time by FrameSeconds, runs Update
    /// and then OnGUI on every enabled behaviour of an active object, with the given keys down
    /// for that frame only.
    /// </summary>
    public static class EngineHost
    {
        public const float FrameSeconds = 0.05f;

        internal static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        internal static int FrameCount { get; private set; }

        /// <summary>
        /// What the last frame's OnGUI calls drew.
        /// </summary>
        public static List<GuiCall> GuiCalls { get; } = new List<GuiCall>();

        public static void Frame(params KeyCode[] keys)
        {
            FrameCount++;
            Pressed.UnionWith(keys);
            RunOnBehaviours("Update");
            GuiCalls.Clear();
            GUI.color = Color.white;
            RunOnBehaviours("OnGUI");
            Pressed.Clear();
        }

        public static void Run(float seconds)
        {
            for (float t = 0f; t < seconds; t += FrameSeconds)
            {
                Frame();
            }
        }

        /// <summary>
        /// Destroys every object, scene-kept ones too, and starts time, input, cursor and GUI
        /// afresh, so that each run or test begins from an empty engine.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                Object.DestroyImmediate(go);
            }

            Object.Live.Clear();
            FrameCount = 0;
            Pressed.Clear();
            GuiCalls.Clear();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private static void RunOnBehaviours(string method)
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, method);
                }
            }
        }

        /// <summary>
        /// Runs a Unity message such as Awake or Update, private or not, when the object's class
        /// or one of its bases declares it.
        /// </summary>
        internal static void Call(object target, string method)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    info.Invoke(target, null);
                    return;
                }
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private UnityAction _listeners;

        public void AddListener(UnityAction call) => _listeners += call;

        public void Invoke() => _listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> _listeners;

        public void AddListener(UnityAction<T0> call) => _listeners += call;

        public void Invoke(T0 arg0) => _listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Destroys every root object not marked DontDestroyOnLoad, with its children, then
        /// raises sceneLoaded. Unlike Unity it loads at once instead of at the end of the frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (go != null && go.transform.parent == null && !go.KeepOnLoad)
                {
                    Object.DestroyImmediate(go);
                }
            }

            sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single);
        }
    }
}
