// Stand-in for the Unity engine: the scene of game objects, their components and transforms, and
// the frame loop (Engine.RunFrame) that Unity runs and the host calls once per frame.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        public virtual string name { get { return objectName; } set { objectName = value; } }

        /// <summary>Clones a GameObject, or a component's GameObject, as a new root; returns the clone or its matching component.</summary>
        public static Object Instantiate(Object original)
        {
            Component component = original as Component;
            GameObject source = component == null ? (GameObject)original : component.gameObject;
            GameObject clone = source.Clone();
            clone.name = source.name + "(Clone)";
            if (component == null) return clone;
            return clone.components[source.components.IndexOf(component)];
        }

        /// <summary>
        /// Takes effect at once in this stub and sends no OnDestroy to scripts. Unity destroys the
        /// object only after the current frame's updates and calls OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Cause: " + obj.name);
                return;
            }
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component component = (Component)obj;
                component.gameObject.components.Remove(component);
                component.Removed();
                return;
            }
            (go.transform.parent == null ? Engine.roots : go.transform.parent.children).Remove(go.transform);
            go.Kill();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        /// <summary>Joins the scene as a root; typeof(RectTransform) among the types makes it a UI object.</summary>
        public GameObject(string name, params System.Type[] types)
        {
            this.name = name;
            Transform t = System.Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            t.gameObject = this;
            components.Add(t);
            Engine.roots.Add(t);
            foreach (System.Type type in types)
            {
                if (type != typeof(RectTransform)) AddComponent(type);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public Component AddComponent(System.Type type)
        {
            Component component = (Component)System.Activator.CreateInstance(type);
            // Unity's serializer leaves no public string field null.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(string) && field.GetValue(component) == null) field.SetValue(component, "");
            }
            Attach(component);
            return component;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            component.Attached();
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T) return (T)(object)c;
            }
            return default(T);
        }

        /// <summary>
        /// Matches names only. A '/' is not read as a path here, whereas Unity walks the hierarchy
        /// for it.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.All())
            {
                if (go.name == name) return go;
            }
            return null;
        }

        /// <summary>Calls the named method on every script of this object.</summary>
        public void SendMessage(string methodName)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour && Engine.Call((MonoBehaviour)c, methodName)) received = true;
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : new System.Type[0]);
            copy.transform.CopyFrom(transform);
            for (int i = 1; i < components.Count; i++)
            {
                copy.Attach(components[i].Copy());
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone().transform.SetParent(copy.transform);
            }
            return copy;
        }

        internal void Kill()
        {
            destroyed = true;
            foreach (Component c in components) c.Removed();
            foreach (Transform child in transform.children) child.gameObject.Kill();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        internal Component Copy() { return (Component)MemberwiseClone(); }
        /// <summary>Called when the component joins an object, added or cloned.</summary>
        internal virtual void Attached() { }
        /// <summary>Called when the component, or its object, leaves the scene.</summary>
        internal virtual void Removed() { }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal override void Attached() { started = false; }
        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 worldPosition;
        /// <summary>
        /// Here the position is stored on its own, so children do not move when their parent moves,
        /// unlike in Unity.
        /// </summary>
        public virtual Vector3 position { get { return worldPosition; } set { worldPosition = value; } }
        public Quaternion rotation { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Transform parent { get { return parentTransform; } }

        /// <summary>Moves this object under the parent (a root when null), keeping its position.</summary>
        public void SetParent(Transform parent)
        {
            (parentTransform == null ? Engine.roots : parentTransform.children).Remove(this);
            parentTransform = parent;
            (parent == null ? Engine.roots : parent.children).Add(this);
        }

        /// <summary>
        /// Checks direct children by exact name only. Unity also accepts a '/' path to go deeper.
        /// </summary>
        public Transform Find(string name)
        {
            foreach (Transform child in children)
            {
                if (child.name == name) return child;
            }
            return null;
        }

        public Transform FindChild(string name) { return Find(name); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        internal virtual void CopyFrom(Transform other)
        {
            worldPosition = other.worldPosition;
            rotation = other.rotation;
            localScale = other.localScale;
        }
    }

    /// <summary>A UI object's transform: its screen centre is the sum of anchoredPosition up its RectTransform chain.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }

        /// <summary>
        /// Only the getter is overridden, so a value set on position is never read back from a
        /// RectTransform. In Unity, setting it moves the rectangle.
        /// </summary>
        public override Vector3 position
        {
            get
            {
                Vector2 centre = anchoredPosition;
                for (RectTransform p = parent as RectTransform; p != null; p = p.parent as RectTransform) centre += p.anchoredPosition;
                return centre;
            }
        }

        /// <summary>sizeDelta times the product of the x and y scales up the chain.</summary>
        internal Vector2 ScreenSize()
        {
            Vector2 size = sizeDelta;
            for (Transform t = this; t is RectTransform; t = t.parent)
            {
                size = new Vector2(size.x * t.localScale.x, size.y * t.localScale.y);
            }
            return size;
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            anchoredPosition = ((RectTransform)other).anchoredPosition;
            sizeDelta = ((RectTransform)other).sizeDelta;
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 size = rect.ScreenSize();
            Vector3 centre = rect.position;
            return size.x > 0 && size.y > 0
                && System.Math.Abs(screenPoint.x - centre.x) <= size.x / 2
                && System.Math.Abs(screenPoint.y - centre.y) <= size.y / 2;
        }
    }

    /// <summary>What Unity's player loop does, and the host's hold on it: frames, quitting, a fresh start.</summary>
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        static readonly Dictionary<System.Type, Dictionary<string, MethodInfo>> messages = new Dictionary<System.Type, Dictionary<string, MethodInfo>>();

        /// <summary>Every object of the scene, depth-first in creation order.</summary>
        internal static IEnumerable<GameObject> All()
        {
            Stack<Transform> pending = new Stack<Transform>();
            for (int i = roots.Count - 1; i >= 0; i--) pending.Push(roots[i]);
            while (pending.Count > 0)
            {
                Transform t = pending.Pop();
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) pending.Push(t.children[i]);
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in All())
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
                }
            }
            return list;
        }

        static bool Alive(MonoBehaviour b) { return !b.gameObject.destroyed && b.gameObject.components.Contains(b); }

        /// <summary>One frame: Start for each script not yet started, then Update for each, in scene order.</summary>
        public static void RunFrame()
        {
            // Only Start and Update are sent. Awake, OnEnable, FixedUpdate and LateUpdate, which
            // Unity also calls, are never sent here.
            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started || !Alive(b)) continue;
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (Alive(b)) Call(b, "Update");
            }
        }

        /// <summary>The application quits: OnApplicationQuit on every script.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in Behaviours()) Call(b, "OnApplicationQuit");
        }

        /// <summary>An empty scene and input, as at the start of the application.</summary>
        public static void Reset()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(null);
            Input.Reset();
            PlayerPrefs.DeleteAll();
            GUIUtility.systemCopyBuffer = "";
            Time.deltaTime = 1 / 60f;
        }

        /// <summary>Calls a message method, public or not, of the script's class or a base class; an exception is printed.</summary>
        internal static bool Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = Message(behaviour.GetType(), method);
            if (info == null) return false;
            try
            {
                info.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            return true;
        }

        static MethodInfo Message(System.Type type, string method)
        {
            Dictionary<string, MethodInfo> known;
            if (!messages.TryGetValue(type, out known)) messages[type] = known = new Dictionary<string, MethodInfo>();
            MethodInfo info;
            if (known.TryGetValue(method, out info)) return info;
            for (System.Type t = type; info == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            }
            return known[method] = info;
        }
    }
}
