// Stand-in for the Unity engine (UnityEngine): the player loop (messages, frames, scenes, Destroy, Instantiate, coroutines), driven by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's handle on the engine: scenes, prefabs and the frame loop.</summary>
    public static class Player
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        private static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static bool building;
        private static string pendingLevel;

        /// <summary>Exceptions thrown by the scripts' messages and coroutines (also printed on stderr, as Unity logs them).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>The scene objects (active or not) in creation order; prefabs are not listed.</summary>
        public static IEnumerable<GameObject> AllObjects => objects.ToArray();

        public static void RegisterScene(string name, Action build)
        {
            scenes.RemoveAll(delegate(KeyValuePair<string, Action> s) { return s.Key == name; });
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>Builds the scene now (then Awake/OnEnable); its level index is its registration order.</summary>
        public static void LoadFirstScene(string name) => LoadScene(name, false);

        /// <summary>Takes the object (and its children, present and future) out of the scene: a prefab gets no
        /// messages and is not found by Find; Instantiate makes live copies of it.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            ChangeActivation(go, delegate { MarkPrefab(go); });
            return go;
        }

        public static void Frame(float deltaTime)
        {
            GUIFrame.BeginFrame();
            Time.Advance(deltaTime);
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started && mb.awoken && Runs(mb))
                {
                    mb.started = true;
                    Send(mb, "Start", null, false);
                }
            }
            // FixedUpdate runs exactly once per frame here; Unity runs it zero or more times a
            // frame on its fixed time step.
            Call("FixedUpdate", null);
            Call("Update", null);
            NavMeshAgent.StepAll(objects);
            StepCoroutines();
            Animation.StepAll(objects);
            Call("LateUpdate", null);
            Camera.current = Camera.main;
            GUIFrame.Run(delegate { Call("OnGUI", null, GUIFrame.BeginOnGUI); });
            foreach (Camera cam in objects.Select(go => go.GetComponent<Camera>()).Where(c => c != null && c.enabled && c.go.Live).ToArray())
            {
                Camera.current = cam;
                Call("OnPostRender", cam.go);
            }
            Camera.current = null;
            ProcessDestroyQueue();
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadScene(level, true);
            }
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy) and forgets scenes, time and settings (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parentT == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            scenes.Clear();
            deferred.Clear();
            pendingLevel = null;
            Errors.Clear();
            Time.Reset();
            Application.loadedLevelName = null;
            AudioListener.volume = 1f;
            PlayerPrefs.Reset();
            Microphone.Reset();
            QualitySettings.SetQualityLevel(QualitySettings.DefaultLevel);
        }

        internal static void LoadLevel(string name)
        {
            if (!scenes.Exists(delegate(KeyValuePair<string, Action> s) { return s.Key == name; }))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingLevel = name;
        }

        // Application.LoadLevel: the roots not kept by DontDestroyOnLoad go, the new scene is built and woken up,
        // then every behaviour gets OnLevelWasLoaded(index).
        private static void LoadScene(string name, bool byLoadLevel)
        {
            int index = scenes.FindIndex(delegate(KeyValuePair<string, Action> s) { return s.Key == name; });
            if (index < 0)
            {
                throw new ArgumentException("No scene registered with the name " + name);
            }
            foreach (GameObject go in byLoadLevel ? objects.ToArray() : new GameObject[0])
            {
                if (go.transform.parentT == null && !go.persistent)
                {
                    DestroyNow(go);
                }
            }
            Application.loadedLevelName = name;
            deferred.Clear();
            building = true;
            try
            {
                scenes[index].Value();
            }
            finally
            {
                building = false;
            }
            MonoBehaviour[] created = deferred.ToArray();
            deferred.Clear();
            foreach (MonoBehaviour mb in created)
            {
                Activate(mb);
            }
            ProcessDestroyQueue();
            foreach (MonoBehaviour mb in byLoadLevel ? behaviours.ToArray() : new MonoBehaviour[0])
            {
                if (mb.awoken && !mb.destroyed && mb.go.Live)
                {
                    Send(mb, "OnLevelWasLoaded", index, true);
                }
            }
        }

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void MarkPrefab(GameObject go)
        {
            foreach (GameObject g in Subtree(go))
            {
                g.prefab = true;
                objects.Remove(g);
            }
        }

        private static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
            {
                list[i].transform.children.ForEach(delegate(Transform t) { list.Add(t.go); });
            }
            return list;
        }

        /// <summary>Runs a change of activity (SetActive, parent, prefab) and sends Awake/OnEnable/OnDisable to what it switched.</summary>
        internal static void ChangeActivation(GameObject root, Action change)
        {
            List<GameObject> sub = Subtree(root);
            bool[] before = sub.ConvertAll(delegate(GameObject g) { return g.Live; }).ToArray();
            change();
            for (int i = 0; i < sub.Count; i++)
            {
                foreach (Component c in before[i] == sub[i].Live ? new Component[0] : sub[i].components.ToArray())
                {
                    if (c is MonoBehaviour && before[i])
                    {
                        Deactivate((MonoBehaviour)c);
                    }
                    else if (c is MonoBehaviour)
                    {
                        Activate((MonoBehaviour)c);
                    }
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                behaviours.Add(mb);
                Woken(mb);
            }
        }

        private static void Woken(MonoBehaviour mb)
        {
            if (building)
            {
                deferred.Add(mb);
            }
            else
            {
                Activate(mb);
            }
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.go.Live || (building && !mb.awoken))
            {
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake", null, false);
            }
            if (!mb.enableSent && Runs(mb))
            {
                mb.enableSent = true;
                Send(mb, "OnEnable", null, false);
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            StopCoroutines(mb);
            if (mb.enableSent)
            {
                mb.enableSent = false;
                Send(mb, "OnDisable", null, false);
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.awoken && !mb.destroyed && mb.go.Live && mb.enabledFlag != mb.enableSent)
            {
                mb.enableSent = mb.enabledFlag;
                Send(mb, mb.enabledFlag ? "OnEnable" : "OnDisable", null, false);
            }
        }

        private static bool Runs(MonoBehaviour mb) => mb.enabledFlag && !mb.destroyed && mb.go.Live;

        // Sends a per-frame message to every started, enabled behaviour that has it (of one object if given).
        private static void Call(string message, GameObject only, Action before = null)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && Runs(mb) && (only == null || mb.go == only) && FindMethod(mb.GetType(), message, false) != null)
                {
                    before?.Invoke();
                    Send(mb, message, null, false);
                }
            }
        }

        private static MethodInfo FindMethod(Type type, string name, bool hasArg)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + hasArg;
            MethodInfo found;
            if (methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && n <= 1 && (found == null || n == (hasArg ? 1 : 0)))
                    {
                        found = m;
                    }
                }
            }
            return methods[key] = found;
        }

        /// <summary>Calls the behaviour's method of that name by reflection (private too); false if it has none.
        /// A method returning IEnumerator runs as a coroutine; an exception is reported and the loop goes on.</summary>
        internal static bool Send(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, hasArg);
            if (m == null)
            {
                return false;
            }
            try
            {
                IEnumerator routine = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { arg }) as IEnumerator;
                if (routine != null)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException, mb.GetType().Name + "." + name);
            }
            return true;
        }

        private static void Report(Exception e, string where)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + " (in " + where + ")\n" + e.StackTrace);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!Object.IsNull(obj) && !destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        private static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] queue = destroyQueue.ToArray();
                destroyQueue.Clear();
                Array.ForEach(queue, DestroyNow);
            }
        }

        // OnDisable then OnDestroy for every behaviour concerned; then the objects compare equal to null.
        internal static void DestroyNow(Object obj)
        {
            // Destroying a Transform is silently ignored here; Unity refuses it and logs an error.
            if (Object.IsNull(obj) || obj is Transform)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go == null && comp == null)
            {
                obj.destroyed = true;
                return;
            }
            List<GameObject> sub = go != null ? Subtree(go) : new List<GameObject>();
            List<Component> gone = new List<Component>();
            sub.ForEach(delegate(GameObject g) { gone.AddRange(g.components); });
            if (comp != null)
            {
                gone.Add(comp);
            }
            foreach (Component c in gone)
            {
                if (c is MonoBehaviour)
                {
                    Deactivate((MonoBehaviour)c);
                }
            }
            foreach (Component c in gone)
            {
                if (c is MonoBehaviour && ((MonoBehaviour)c).awoken)
                {
                    Send((MonoBehaviour)c, "OnDestroy", null, false);
                }
            }
            foreach (Component c in gone)
            {
                c.destroyed = true;
                behaviours.Remove(c as MonoBehaviour);
            }
            if (comp != null)
            {
                comp.go.components.Remove(comp);
            }
            else if (go.transform.parentT != null)
            {
                go.transform.parentT.children.Remove(go.transform);
            }
            foreach (GameObject g in sub)
            {
                g.destroyed = true;
                objects.Remove(g);
            }
        }

        // Instantiate: copies the hierarchy and its components, then wakes the copies (Awake/OnEnable) if active.
        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original is Component ? ((Component)original).go : original as GameObject;
            if (source == null)
            {
                return original.ShallowCopy();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<MonoBehaviour> created = new List<MonoBehaviour>();
            GameObject root = CloneTree(source, null, map, created);
            root.name = source.name + "(Clone)";
            Func<object, object> remap = delegate(object v)
            {
                Object copy;
                return v is Object && map.TryGetValue((Object)v, out copy) ? copy : v;
            };
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    ((Component)pair.Key).CopyTo((Component)pair.Value, remap);
                }
            }
            if (place)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            created.ForEach(Woken);
            return map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<MonoBehaviour> created)
        {
            GameObject go = new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeFlag = src.activeFlag;
            if (parent != null)
            {
                go.transform.parentT = parent;
                parent.children.Add(go.transform);
            }
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.go = go;
                    go.components.Add(copy);
                    map[c] = copy;
                    if (copy is MonoBehaviour)
                    {
                        behaviours.Add((MonoBehaviour)copy);
                        created.Add((MonoBehaviour)copy);
                    }
                }
            }
            foreach (Transform child in src.transform.children.ToArray())
            {
                CloneTree(child.go, go.transform, map, created);
            }
            return go;
        }

        /// <summary>Instantiate's copy of a component: a script's public serializable fields, every field of an engine
        /// component; references into the copied hierarchy point at the copies.</summary>
        internal static void CopyFields(Component src, Component dst, Func<object, object> remap)
        {
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Component).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields marked SerializeField are not copied here; Unity's
                    // Instantiate copies them along with the public ones.
                    if (engine || (f.IsPublic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType)))
                    {
                        f.SetValue(dst, CopyValue(f.GetValue(src), remap));
                    }
                }
            }
            if (src is Behaviour)
            {
                ((Behaviour)dst).enabledFlag = ((Behaviour)src).enabledFlag;
            }
        }

        private static bool Serializable(Type t)
        {
            if (t.IsArray)
            {
                return Serializable(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            }
            // Any value type passes here; Unity copies only primitives, enums, its own structs and
            // structs marked Serializable.
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t));
        }

        // Arrays and lists are copied, with their elements remapped.
        private static object CopyValue(object v, Func<object, object> remap)
        {
            if (v is Array)
            {
                Array copy = (Array)((Array)v).Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(remap(copy.GetValue(i)), i);
                }
                return copy;
            }
            if (v is IList && v.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in (IList)v)
                {
                    copy.Add(remap(item));
                }
                return copy;
            }
            // A Serializable class instance is passed through by reference, so the copy shares it
            // with the original; Unity's serializer gives the clone its own copy of such nested
            // objects.
            return remap(v);
        }

        // Runs to the first yield now; then each frame after Update when what it waits for is over: null (the next
        // frame), a WWW (done), a Coroutine (finished).
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.routine = routine;
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.FindAll(delegate(Coroutine c) { return ReferenceEquals(c.owner, owner); }))
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        private static void Advance(Coroutine co)
        {
            bool more = false;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e, co.owner.GetType().Name + " coroutine");
            }
            if (co.done)
            {
                return;
            }
            if (!more)
            {
                co.done = true;
                coroutines.Remove(co);
                return;
            }
            co.waitingFor = co.routine.Current;
            co.resumeFrame = Time.frameCount + 1;
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.owner.destroyed || !co.owner.go.Live)
                {
                    co.done = true;
                    coroutines.Remove(co);
                    continue;
                }
                object w = co.waitingFor;
                // Any other yielded value waits one frame like null; Unity gives WaitForSeconds,
                // WaitForEndOfFrame and WaitForFixedUpdate their own timing.
                bool ready = w is WWW ? ((WWW)w).isDone
                    : w is Coroutine ? ((Coroutine)w).done
                    : Time.frameCount >= co.resumeFrame;
                if (!co.done && ready)
                {
                    Advance(co);
                }
            }
        }
    }
}
