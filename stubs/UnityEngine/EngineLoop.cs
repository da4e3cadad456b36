// Stand-in for the Unity player loop (Unity engine), headless. Extra public API for the example program and tests:
//   EngineLoop.Frame(float deltaTime)     one frame: time advances, Input edges, Post()ed actions, beforeUpdate,
//                                         Start for new scripts, FixedUpdate (fixed steps), Update, NavMeshAgent moves,
//                                         coroutines, LateUpdate, Destroy()s, then a pending SceneManager.LoadScene.
//   EngineLoop.RunUntil(Func<bool> done, float deltaTime = 0.02f, int maxFrames = 100000, bool realTime = false)
//                                         frames until done() or Application.quitRequested; returns done(). With
//                                         realTime each frame gets the real elapsed time and frames are paced to
//                                         deltaTime (the programs' main loop); without, every frame advances deltaTime.
//   EngineLoop.Build(Action build)        runs build with Awake/OnEnable held back, then wakes the built objects in
//                                         creation order (so inspector fields can be filled before Awake). Scene
//                                         builders registered with SceneManager.RegisterScene run inside Build.
//   EngineLoop.NewPrefab(string name)     a GameObject that is a prefab asset: it and its children never wake, are not
//                                         found by FindObjectOfType and survive scene loads; Instantiate makes live copies.
//   EngineLoop.Post(Action action)        thread-safe: runs the action at the start of the next frame.
//   EngineLoop.beforeUpdate               event run every frame before Start/Update (for stand-ins that poll).
//   EngineLoop.Reset()                    destroys every object and clears coroutines, pending loads, Time, Input,
//                                         Application.quitRequested and Application.openedURLs (for tests).
// Instantiate copies, as Unity serializes: in scripts the public and [SerializeField] fields (Lists, arrays and
// [Serializable] classes deeply, Dictionaries and other classes not); in types of the UnityEngine*/TMPro namespaces
// every field that is not [NonSerialized]. References into the copied hierarchy point to the copies.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Object> destroyQueue = new List<Object>();
        static ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static Dictionary<(Type, string, Type), MethodInfo> messages = new Dictionary<(Type, string, Type), MethodInfo>();
        static int building;
        static List<GameObject> built = new List<GameObject>();
        static float fixedAccumulator;

        public static event Action beforeUpdate;

        public static void Post(Action action) { posted.Enqueue(action); }

        public static GameObject NewPrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.isPrefab = true;
            return go;
        }

        public static void Build(Action build)
        {
            int first = objects.Count;
            building++;
            try
            {
                build();
            }
            finally
            {
                building--;
            }
            if (building == 0)
            {
                List<GameObject> wake = new List<GameObject>(built);
                built.Clear();
                foreach (GameObject go in wake)
                {
                    if (go)
                    {
                        Activate(go);
                    }
                }
            }
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();
            while (posted.TryDequeue(out Action a))
            {
                Guard(a);
            }
            if (beforeUpdate != null)
            {
                foreach (Action a in beforeUpdate.GetInvocationList())
                {
                    Guard(a);
                }
            }
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            // At most five FixedUpdate steps run per frame, and a remainder above one step is then
            // dropped, so time is lost: a 0.25 s frame with fixedDeltaTime 0.02 runs five steps,
            // leaves 0.15 and resets it to 0; Unity caps catch-up by Time.maximumDeltaTime
            // instead.
            for (int i = 0; i < 5 && fixedAccumulator >= Time.fixedDeltaTime; i++)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Broadcast("FixedUpdate");
                Time.inFixedStep = false;
            }
            if (fixedAccumulator > Time.fixedDeltaTime)
            {
                fixedAccumulator = 0f;
            }
            Broadcast("Update");
            // Agents and rigidbodies move once per frame, after Update, by the frame's deltaTime;
            // Unity moves rigidbodies in the fixed steps just after FixedUpdate.
            UnityEngine.AI.NavMeshAgent.StepAll(Time.deltaTime);
            Rigidbody.StepAll(Time.deltaTime);
            StepCoroutines();
            Broadcast("LateUpdate");
            ProcessDestroys();
            UnityEngine.SceneManagement.SceneManager.ProcessPendingLoad();
        }

        public static bool RunUntil(Func<bool> done, float deltaTime = 0.02f, int maxFrames = 100000, bool realTime = false)
        {
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            for (int i = 0; i < maxFrames && !Application.quitRequested; i++)
            {
                if (done())
                {
                    return true;
                }
                if (!realTime)
                {
                    Frame(deltaTime);
                    continue;
                }
                double now = clock.Elapsed.TotalSeconds;
                Frame((float)Math.Min(i == 0 ? deltaTime : now - last, 0.25));
                last = now;
                double rest = last + deltaTime - clock.Elapsed.TotalSeconds;
                if (rest > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
                }
            }
            return done();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go && go.transform.parentTransform == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            startQueue.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            built.Clear();
            building = 0;
            fixedAccumulator = 0f;
            while (posted.TryDequeue(out Action a))
            {
            }
            UnityEngine.SceneManagement.SceneManager.ResetState();
            Time.ResetState();
            Input.ResetState();
            Application.quitRequested = false;
            Application.openedURLs.Clear();
        }

        static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, bool withArgument = false, object argument = null)
        {
            var key = (type, name, withArgument ? argument?.GetType() ?? typeof(object) : null);
            if (messages.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (withArgument && ps.Length == 1 && (argument == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(argument)))
                    {
                        found = m;
                        break;
                    }
                    if (ps.Length == 0)
                    {
                        found = m;
                    }
                }
            }
            messages[key] = found;
            return found;
        }

        internal static void Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                object r = m.Invoke(target, args);
                if (r is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMessage(mb.GetType(), message);
            if (m != null)
            {
                Call(mb, m, null);
            }
        }

        static void Broadcast(string message)
        {
            // Scripts run in the order of the behaviours list; Unity also applies its Script
            // Execution Order settings.
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, message);
                }
            }
        }

        static void RunStarts()
        {
            for (int round = 0; round < 10 && startQueue.Count > 0; round++)
            {
                List<MonoBehaviour> ready = startQueue.FindAll(mb => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy);
                if (ready.Count == 0)
                {
                    break;
                }
                startQueue.RemoveAll(mb => mb.destroyed || ready.Contains(mb));
                foreach (MonoBehaviour mb in ready)
                {
                    if (!mb.started)
                    {
                        mb.started = true;
                        Send(mb, "Start");
                    }
                }
            }
        }

        internal static void AwakeNew(MonoBehaviour mb)
        {
            if (building > 0)
            {
                if (!built.Contains(mb.gameObject))
                {
                    built.Add(mb.gameObject);
                }
                return;
            }
            WakeBehaviour(mb);
        }

        static void WakeBehaviour(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                Enable(mb);
            }
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Send(mb, "OnEnable");
            }
            if (!mb.started && !startQueue.Contains(mb))
            {
                startQueue.Add(mb);
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Send(mb, "OnDisable");
            }
        }

        static void WakeObject(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy)
                {
                    WakeBehaviour(mb);
                }
            }
        }

        internal static void Activate(GameObject go)
        {
            if (building > 0)
            {
                if (!built.Contains(go))
                {
                    built.Add(go);
                }
                return;
            }
            if (!go.activeInHierarchy)
            {
                return;
            }
            WakeObject(go);
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Step(c);
            if (!c.done)
            {
                coroutines.Add(c);
            }
            return c;
        }

        static void StepCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && (!c.owner || !c.owner.gameObject.activeInHierarchy))
                {
                    c.done = true;
                }
                if (!c.done && Ready(c))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c)
        {
            if (c.wait is WaitForSeconds)
            {
                return Time.time >= c.resumeAt;
            }
            if (c.wait is Coroutine other)
            {
                return other.done;
            }
            // Anything else yielded, whether null, WaitForEndOfFrame or WaitForFixedUpdate,
            // resumes at the next frame's coroutine step; Unity resumes the last two at the end of
            // the frame and after FixedUpdate.
            return true;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = y;
                if (y is WaitForSeconds w)
                {
                    c.resumeAt = Time.time + w.seconds;
                }
                return;
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(g => g.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            // A Transform matches none of the branches below and is left as it is; Unity refuses
            // to destroy a Transform and logs an error.
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                MarkDestroyed(go);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            else if (obj is Component c && !(obj is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    if (mb.awoken)
                    {
                        Send(mb, "OnDestroy");
                    }
                }
                c.gameObject?.components.Remove(c);
                c.destroyed = true;
            }
            else if (!(obj is Transform))
            {
                obj.destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
            {
                MarkDestroyed(child.gameObject);
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    Send(mb, "OnDestroy");
                }
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        internal static void UnloadScene()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go && go.transform.parentTransform == null && !go.dontDestroyOnLoad && !go.isPrefab)
                {
                    DestroyNow(go);
                }
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(g => g.destroyed);
            startQueue.RemoveAll(b => b.destroyed);
        }
    }

    static class Cloner
    {
        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneObject(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation.Value;
            }
            else
            {
                clone.transform.localPosition = source.transform.position;
                clone.transform.localRotation = source.transform.rotation;
            }
            EngineLoop.Activate(clone);
            return (T)map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            Transform t = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            t.CopyFrom(source.transform);
            GameObject clone = new GameObject(source.name, t);
            clone.activeFlag = source.activeFlag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    clone.Attach(copy);
                    map[c] = copy;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneObject(child.gameObject, map);
                childClone.transform.parentTransform = t;
                t.children.Add(childClone.transform);
            }
            return clone;
        }

        static bool IsEngineType(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro");
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Transform).IsAssignableFrom(t) && t.Namespace == "UnityEngine")
                    {
                        continue;
                    }
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    object value = f.GetValue(source);
                    if (CopyValue(value, engine, map, depth, out object copy))
                    {
                        f.SetValue(target, copy);
                    }
                }
            }
        }

        static bool CopyValue(object value, bool engine, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // Every value type is copied, even a struct without [Serializable] that Unity's
            // serializer skips, and a null stays null, where Unity gives a script's field of a
            // [Serializable] class a new instance.
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return true;
            }
            if (value is Object o)
            {
                if (map.TryGetValue(o, out Object mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            Type type = value.GetType();
            if (value is Array array && array.Rank == 1)
            {
                Array a = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    // An element Unity could not serialize, such as an instance of a class without
                    // [Serializable], goes into the copy as the same reference; Unity would not
                    // serialize such an array or list at all.
                    CopyValue(array.GetValue(i), true, map, depth + 1, out object e);
                    a.SetValue(e, i);
                }
                copy = a;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    CopyValue(item, true, map, depth + 1, out object e);
                    list.Add(e);
                }
                copy = list;
                return true;
            }
            // Classes nested deeper than depth 8 are not copied, where Unity's serializer goes ten
            // levels; non-Object classes of UnityEngine such as AnimationCurve or Gradient fall
            // through to the last line, so a script's field of them is left uncopied, while Unity
            // copies them.
            if (!type.IsGenericType && type.IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate) && depth < 8 && !IsEngineType(type))
            {
                object inst = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, inst, map, depth + 1);
                copy = inst;
                return true;
            }
            return engine;
        }
    }
}
