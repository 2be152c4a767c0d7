// Stand-in for the Unity engine (UnityEngine): Object (fake null), GameObject, Component, Behaviour, MonoBehaviour, RequireComponent, yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// This stub takes one type only, while Unity also has constructors for two or three
        /// required types, kept in m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    /// <summary>Base of every engine object. A destroyed object compares equal to null and converts to false.</summary>
    public class Object
    {
        internal bool destroyed;
        private string objectName = string.Empty;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public override bool Equals(object o) => o is Object ? this == (Object)o : o == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";
        internal Object ShallowCopy() => (Object)MemberwiseClone();

        /// <summary>Destroyed at the end of the current frame.</summary>
        public static void Destroy(Object obj) => Player.QueueDestroy(obj);
        public static void DestroyImmediate(Object obj) => Player.DestroyNow(obj);
        public static Object Instantiate(Object original) => Player.Clone(original, false, Vector3.zero, Quaternion.identity);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Player.Clone(original, true, position, rotation);

        /// <summary>Keeps the whole root hierarchy of the object across Application.LoadLevel.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (go != null)
            {
                go.transform.root.gameObject.persistent = true;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool prefab;
        internal bool persistent;

        /// <summary>
        /// This stub takes any string as a tag, while Unity throws when it is given a tag that is
        /// not defined in the tag manager.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.go = this;
            components.Add(transform);
            Player.Register(this);
        }

        public Transform transform { get; private set; }
        public bool activeInHierarchy => activeFlag && (transform.parentT == null || transform.parentT.go.activeInHierarchy);

        /// <summary>True when the engine sends messages to this object: alive, in the scene (not a prefab) and active.</summary>
        internal bool Live => !destroyed && !prefab && activeInHierarchy;

        /// <summary>Old API: reads activeInHierarchy, writes like SetActive.</summary>
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (value != activeFlag)
            {
                Player.ChangeActivation(this, delegate { activeFlag = value; });
            }
        }

        public Animation animation => GetComponent<Animation>();
        public Renderer renderer => GetComponent<Renderer>();
        public Camera camera => GetComponent<Camera>();
        public GUIText guiText => GetComponent<GUIText>();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(rc.m_Type0) == null)
                {
                    AddComponent(rc.m_Type0);
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Player.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() where T : class => GetComponent(typeof(T)) as T;

        public Component GetComponent(Type type)
        {
            return components.Find(delegate(Component c) { return !c.destroyed && type.IsInstanceOfType(c); });
        }

        public T[] GetComponents<T>() where T : class => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        /// <summary>This object's and its descendants' components, skipping inactive objects unless includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class =>
            (includeInactive || activeInHierarchy ? GetComponents<T>() : new T[0])
                .Concat(transform.children.SelectMany(t => t.go.GetComponentsInChildren<T>(includeInactive))).ToArray();

        /// <summary>Calls every method of that name (public or not) on the behaviours of this object.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    received |= Player.Send((MonoBehaviour)c, methodName, value, true);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>The first active object with that name, or at that path ("a/b") from a root.</summary>
        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (GameObject go in Player.AllObjects)
            {
                if (slash < 0 && go.name == path && go.activeInHierarchy)
                {
                    return go;
                }
                Transform t = slash < 0 || go.transform.parentT != null || go.name != path.Substring(0, slash) ? null : go.transform.Find(path.Substring(slash + 1));
                if (t != null && t.go.activeInHierarchy)
                {
                    return t.go;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, while Unity throws a
        /// UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Player.AllObjects.Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public Animation animation => go.animation;
        public Renderer renderer => go.renderer;
        public Camera camera => go.camera;
        public GUIText guiText => go.guiText;

        public override string name
        {
            get { return go.name; }
            set { go.name = value; }
        }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        public T GetComponent<T>() where T : class => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() where T : class => go.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => go.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);

        /// <summary>Fills the fresh copy made by Instantiate; the default copies the fields (see Player.CopyFields).</summary>
        internal virtual void CopyTo(Component copy, Func<object, object> remap) => Player.CopyFields(this, copy, remap);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        /// <summary>Turning a MonoBehaviour on or off calls its OnEnable/OnDisable when its object is active and awake.</summary>
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (value != enabledFlag)
                {
                    enabledFlag = value;
                    EnabledFlagChanged();
                }
            }
        }

        internal virtual void EnabledFlagChanged()
        {
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingFor;
        internal int resumeFrame;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        internal override void EnabledFlagChanged() => Player.EnabledChanged(this);
        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Player.StopCoroutines(this);
    }
}
