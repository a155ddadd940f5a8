// Stand-in for the game engine's player loop, scene loader and trigger physics. The host builds
// the scene (objects, components, serialized fields), starts it and steps it by fixed frames;
// nothing waits for the wall clock and nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal double wake;
        internal bool done;
    }

    public static class Engine
    {
        public const float FrameTime = 0.02f;
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static bool Running;
        internal static int Frame;
        internal static double Now;
        internal static readonly HashSet<string> Keys = new HashSet<string>();

        private static readonly List<Component> components = new List<Component>();
        private static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly List<Object> doomed = new List<Object>();
        private static List<(Collider, Collider)> contacts = new List<(Collider, Collider)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        #region Host helpers

        /// <summary>Sets a serialized field by name, as the scene loader does: private fields and
        /// [field: SerializeField] properties alike. A list field takes any sequence.</summary>
        public static T Set<T>(this T target, string field, object value) where T : class
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, Fields) ?? type.GetField($"<{field}>k__BackingField", Fields);
                if (info != null)
                {
                    info.SetValue(target, Convert(value, info.FieldType));
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Marks a built hierarchy as an asset: outside the scene, no calls, no frames.</summary>
        public static GameObject MakePrefab(GameObject root)
        {
            foreach (var go in Tree(root))
            {
                go.asset = true;
                components.RemoveAll(c => c.owner == go);
            }
            return root;
        }

        /// <summary>Starts the scene: Awake and OnEnable of every active component in creation order.</summary>
        public static void Start()
        {
            Running = true;
            foreach (var component in components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.destroyed && behaviour.owner.activeInHierarchy)
                {
                    Wake(behaviour);
                }
            }
        }

        public static void PressKey(string key) => Keys.Add(key.ToLowerInvariant());

        /// <summary>One frame: Starts due, Update, agents and animators, coroutines, LateUpdate,
        /// tweens, triggers, then the objects destroyed in it.</summary>
        public static void Step()
        {
            Frame++;
            Now += FrameTime;
            var snapshot = components.ToArray();
            foreach (var component in snapshot)
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken && !behaviour.started && Live(behaviour))
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            // Only Update and LateUpdate are broadcast each frame. This stub never sends
            // FixedUpdate, which Unity calls on its own fixed timestep.
            Broadcast(snapshot, "Update");
            foreach (var component in snapshot)
            {
                if (component is Behaviour behaviour && !(component is MonoBehaviour) && Live(behaviour))
                {
                    behaviour.Tick();
                }
            }
            foreach (var routine in routines.ToArray())
            {
                if (!routine.done && routine.frame < Frame && Now >= routine.wake - 1e-9)
                {
                    Advance(routine);
                }
            }
            routines.RemoveAll(r => r.done);
            Broadcast(snapshot, "LateUpdate");
            DG.Tweening.TweenRunner.Step(FrameTime);
            Triggers();
            foreach (var target in doomed.ToArray())
            {
                Kill(target);
            }
            doomed.Clear();
            components.RemoveAll(c => c.destroyed);
            Keys.Clear();
        }

        /// <summary>Sends OnApplicationQuit to every component, as the engine does when it stops.</summary>
        public static void Quit()
        {
            foreach (var component in components.ToArray())
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken && !behaviour.destroyed)
                {
                    Send(behaviour, "OnApplicationQuit");
                }
            }
        }

        /// <summary>Destroys every object, so that a fresh scene can be built in the same process.</summary>
        public static void Unload()
        {
            foreach (var go in components.Select(c => c.owner).Where(go => go.transform.parent is null).Distinct().ToArray())
            {
                Kill(go);
            }
            components.Clear();
            routines.Clear();
            doomed.Clear();
            contacts.Clear();
            Keys.Clear();
            DG.Tweening.TweenRunner.Clear();
            Running = false;
            Frame = 0;
            Now = 0;
        }

        #endregion

        #region Lifecycle

        internal static void Register(Component component)
        {
            if (!component.owner.asset)
            {
                components.Add(component);
            }
        }

        internal static void Added(Component component)
        {
            if (Running && component is MonoBehaviour behaviour && !component.owner.asset && component.owner.activeInHierarchy)
            {
                Wake(behaviour);
            }
        }

        internal static void Activate(GameObject root)
        {
            if (!Running || root.asset)
            {
                return;
            }
            foreach (var behaviour in Tree(root, true).SelectMany(go => go.components).OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour.destroyed && behaviour.owner.activeInHierarchy)
                {
                    Wake(behaviour);
                }
            }
        }

        internal static void Deactivate(GameObject root)
        {
            if (!Running || root.asset)
            {
                return;
            }
            var behaviours = new List<MonoBehaviour>();
            foreach (var go in Tree(root, true, false))
            {
                behaviours.AddRange(go.components.OfType<MonoBehaviour>());
            }
            foreach (var behaviour in behaviours)
            {
                StopCoroutines(behaviour);
                if (behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = false;
                    Send(behaviour, "OnDisable");
                }
            }
        }

        internal static void EnabledChanged(Behaviour target)
        {
            if (!Running || !(target is MonoBehaviour behaviour) || !behaviour.awoken || !behaviour.owner.activeInHierarchy)
            {
                return;
            }
            if (behaviour.enabled)
            {
                Wake(behaviour);
            }
            else if (behaviour.onEnableCalled)
            {
                behaviour.onEnableCalled = false;
                Send(behaviour, "OnDisable");
            }
        }

        private static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.onEnableCalled && !behaviour.destroyed && behaviour.owner.activeInHierarchy)
            {
                behaviour.onEnableCalled = true;
                Send(behaviour, "OnEnable");
            }
        }

        internal static void Destroy(Object target)
        {
            if (!(target is null) && !doomed.Contains(target))
            {
                doomed.Add(target);
            }
        }

        private static void Kill(Object target)
        {
            var root = target as GameObject ?? ((Component)target).owner;
            var whole = target is GameObject;
            if (target.destroyed)
            {
                return;
            }
            if (whole && root.activeInHierarchy)
            {
                Deactivate(root);
            }
            foreach (var component in Tree(root).SelectMany(go => go.components).Where(c => whole || c == target).ToArray())
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken && Running)
                {
                    if (behaviour.onEnableCalled)
                    {
                        behaviour.onEnableCalled = false;
                        Send(behaviour, "OnDisable");
                    }
                    StopCoroutines(behaviour);
                    Send(behaviour, "OnDestroy");
                }
                component.destroyed = true;
                component.owner.destroyed |= whole;
            }
            if (whole)
            {
                root.transform.parent?.children.Remove(root.transform);
            }
        }

        /// <summary>The hierarchy under root in pre-order; activeOnly skips inactive children.</summary>
        private static List<GameObject> Tree(GameObject root, bool activeOnly = false, bool checkRoot = true)
        {
            var result = new List<GameObject>();
            void Walk(GameObject go, bool isRoot)
            {
                if (activeOnly && !go.activeSelf && !(isRoot && !checkRoot))
                {
                    return;
                }
                result.Add(go);
                foreach (var child in go.transform.children.ToArray())
                {
                    Walk(child.gameObject, false);
                }
            }
            Walk(root, true);
            return result;
        }

        internal static T[] Find<T>() where T : Object =>
            components.OfType<T>().Where(c => !c.destroyed && ((c as Component)?.owner.activeInHierarchy ?? true)).ToArray();

        private static bool Live(Behaviour behaviour) => !behaviour.destroyed && behaviour.enabled && behaviour.owner.activeInHierarchy;

        private static void Broadcast(Component[] snapshot, string message)
        {
            foreach (var component in snapshot)
            {
                if (component is MonoBehaviour behaviour && behaviour.started && Live(behaviour))
                {
                    Send(behaviour, message);
                }
            }
        }

        /// <summary>Calls the method of that name (public or not, own or inherited) if there is one;
        /// an exception is printed and the frame goes on, as in the engine.</summary>
        internal static void Send(MonoBehaviour behaviour, string message, object argument = null)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = key.Item1; method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethods(Fields).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == (argument == null ? 0 : 1));
                }
                messages[key] = method;
            }
            try
            {
                method?.Invoke(behaviour, argument == null ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        private static void Report(Exception e) =>
            Console.WriteLine($"[exception] {e.GetType().Name}: {e.Message} {e.StackTrace?.Split('\n').FirstOrDefault()?.Trim()}");

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.owner.activeInHierarchy)
            {
                Debug.Log($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = owner, routine = routine };
            routines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        private static void Advance(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e);
                more = false;
            }
            coroutine.done |= !more;
            coroutine.frame = Frame;
            // Only WaitForSeconds delays by time here. Any other yielded value, such as a
            // Coroutine from StartCoroutine or WaitForEndOfFrame, just resumes on the next frame
            // after Update. Unity instead waits for that inner coroutine to finish, or for the end
            // of the frame.
            coroutine.wake = coroutine.routine.Current is WaitForSeconds wait ? Now + wait.seconds : 0;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var routine in routines.Where(r => r.owner == owner))
            {
                routine.done = true;
            }
        }

        #endregion

        #region Triggers

        /// <summary>Every enabled collider of an active object is a sphere at its object's position;
        /// the messages go out in the scene's creation order.</summary>
        private static void Triggers()
        {
            // Overlap is tested once per frame, after LateUpdate, between any two enabled
            // colliders on different objects, with no isTrigger flag and no layer check. Unity
            // sends trigger messages from its physics step, which runs before Update, and only
            // when at least one of the two colliders is a trigger.
            var live = components.OfType<Collider>().Where(c => !c.destroyed && c.enabled && c.owner.activeInHierarchy).ToArray();
            var now = new List<(Collider, Collider)>();
            for (var i = 0; i < live.Length; i++)
            {
                for (var j = i + 1; j < live.Length; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (a.owner != b.owner && Vector3.Distance(a.transform.position, b.transform.position) < a.Radius + b.Radius)
                    {
                        now.Add((a, b));
                    }
                }
            }
            var before = new HashSet<(Collider, Collider)>(contacts);
            var after = new HashSet<(Collider, Collider)>(now);
            foreach (var (a, b) in now.Where(p => !before.Contains(p)))
            {
                Notify(a, "OnTriggerEnter", b);
                Notify(b, "OnTriggerEnter", a);
            }
            // A collider that is destroyed, disabled or deactivated drops out of the pairs here,
            // so the other object still gets OnTriggerExit. Unity sends no exit event when a
            // collider inside a trigger is deactivated or destroyed.
            foreach (var (a, b) in contacts.Where(p => !after.Contains(p)))
            {
                Notify(a, "OnTriggerExit", b);
                Notify(b, "OnTriggerExit", a);
            }
            contacts = now;
        }

        private static void Notify(Collider receiver, string message, Collider other)
        {
            if (receiver.destroyed || !receiver.owner.activeInHierarchy)
            {
                return;
            }
            foreach (var behaviour in receiver.owner.components.OfType<MonoBehaviour>().ToArray())
            {
                if (behaviour.awoken && !behaviour.destroyed)
                {
                    Send(behaviour, message, other);
                }
            }
        }

        #endregion

        #region Instantiate

        /// <summary>Deep-copies the original's hierarchy: serialized fields are copied, references into
        /// the hierarchy point at the copy, other references are shared.</summary>
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).owner;
            var map = new Dictionary<object, object>();
            var root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, pair.Value, from.GetType(), map);
                }
            }
            root.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            if (root.activeInHierarchy)
            {
                Activate(root);
            }
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = source.tag,
                activeSelf = source.activeSelf
            };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(clone);
                map[component] = clone;
            }
            foreach (var child in source.transform.children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>The engine's own types copy every field not marked NonSerialized; the game's types
        /// copy public and [SerializeField] fields.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(object); type = type.BaseType)
            {
                var engine = type.Assembly == typeof(Engine).Assembly;
                foreach (var field in type.GetFields(Fields))
                {
                    if (!field.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(field.FieldType) &&
                        (engine || field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            foreach (var field in SerializedFields(type))
            {
                field.SetValue(to, Map(field.GetValue(from), map));
            }
        }

        private static object Map(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                case string _:
                    return value;
                case Object reference:
                    return map.TryGetValue(reference, out var copy) ? copy : reference;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Map(array.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Map(item, map));
                    }
                    return newList;
            }
            var type = value.GetType();
            // A reference object whose class lacks [Serializable] is shared between the original
            // and the copy. Unity does not serialize such fields, so its clone keeps the value its
            // own initializer or constructor gives.
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false))
            {
                return value;
            }
            var instance = New(type);
            CopyFields(value, instance, type, map);
            return instance;
        }

        /// <summary>A new instance through its parameterless constructor, or without one.</summary>
        internal static object New(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        private static object Convert(object value, Type type)
        {
            if (value is IConvertible && type.IsPrimitive)
            {
                return System.Convert.ChangeType(value, type);
            }
            if (value is IEnumerable sequence && !type.IsInstanceOfType(value) && typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in sequence)
                {
                    list.Add(item);
                }
                return list;
            }
            return value;
        }

        #endregion
    }
}
