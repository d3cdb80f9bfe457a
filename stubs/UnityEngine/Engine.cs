// Stand-in for the Unity engine, not Unity itself: the objects, components and frame loop that the
// plug-in and its host use, with the behaviour the plug-in counts on. Nothing is rendered and there
// are no scenes; a host lays windows out on the screen itself (RectTransform.SetScreenRect) and runs
// the frames (MonoBehaviour.RunFrame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // No scene is ever unloaded here, so every object already outlives scene loads.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> All = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            All.Add(this);
            foreach (Type type in components) if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public void SetActive(bool value) { _active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // Like Unity, calls the new behaviour's Awake before returning it.
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null) behaviour.Awaken();
            return component;
        }

        public T GetComponent<T>() { return _components.OfType<T>().FirstOrDefault(); }

        // Finds only active objects, by name.
        public static GameObject Find(string name) { return All.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        // Looks at this object first, then up its parents.
        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }

        public void SetParent(Transform value)
        {
            if (parent != null) parent._children.Remove(this);
            parent = value;
            if (value != null) value._children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        private Rect _screen;

        // In UI units: the on-screen size divided by the canvas scale.
        public Rect rect { get; private set; }

        // The stand-in's own, not Unity's: places the rect on the screen in pixels, Y up (an overlay
        // canvas's world space), at the given canvas scale (pixels per UI unit).
        public void SetScreenRect(Rect pixels, float scale)
        {
            _screen = pixels;
            rect = new Rect(0f, 0f, pixels.width / scale, pixels.height / scale);
        }

        // Bottom-left, top-left, top-right, bottom-right, as Unity orders them.
        public void GetWorldCorners(Vector3[] corners)
        {
            corners[0] = new Vector3(_screen.x, _screen.y, 0f);
            corners[1] = new Vector3(_screen.x, _screen.yMax, 0f);
            corners[2] = new Vector3(_screen.xMax, _screen.yMax, 0f);
            corners[3] = new Vector3(_screen.xMax, _screen.y, 0f);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : Component
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class Camera : Component { }

    public static class RectTransformUtility
    {
        // Every canvas here is an overlay, whose world space is screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return worldPoint; }
    }

    public class MonoBehaviour : Component
    {
        private static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        internal void Awaken()
        {
            Live.Add(this);
            Send("Awake");
        }

        // The stand-in's own, not Unity's: runs one frame. Update, then OnGUI, of each behaviour
        // whose object is active; then time moves on by a 60th of a second and the frame's input
        // is cleared.
        public static void RunFrame()
        {
            foreach (MonoBehaviour b in Live.ToArray()) if (b.gameObject.activeInHierarchy) b.Send("Update");
            GUI.Rects.Clear();
            GUI.Labels.Clear();
            foreach (MonoBehaviour b in Live.ToArray()) if (b.gameObject.activeInHierarchy) b.Send("OnGUI");
            Time.unscaledTime += 1f / 60f;
            Input.EndFrame();
        }

        // Calls the message method, private or not, declared on this type or a base type.
        private void Send(string message)
        {
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }
}
