// Stand-in for the game engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform and RectTransform. The lifecycle calls they trigger
// (Awake, OnEnable, OnDisable, OnDestroy) run through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        [NonSerialized] internal readonly int id = ++lastId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>A destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        private static bool IsNull(Object o) => o is null || o.destroyed;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Engine.Clone(original, parent, position, rotation);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        /// <summary>The live components of that type on active objects of the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find<T>();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool asset;
        private bool active = true;

        public string tag = "Untagged";

        public GameObject(string name = "GameObject", params Type[] componentTypes)
        {
            this.name = name;
            // Of the listed types only RectTransform is used, to pick the transform; unlike Unity,
            // no other listed component is added.
            Attach(componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get => active; internal set => active = value; }
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            var was = activeInHierarchy;
            active = value;
            if (value && activeInHierarchy)
            {
                Engine.Activate(this);
            }
            else if (was && !value)
            {
                Engine.Deactivate(this);
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            Engine.Added(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            Engine.Register(component);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag => owner.tag;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();

        /// <summary>Per-frame work of an engine component (agents, animators).</summary>
        internal virtual void Tick() { }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    Engine.EnabledChanged(this);
                }
            }
        }

        public bool isActiveAndEnabled => isEnabled && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnableCalled;

        /// <summary>Runs the first step at once; later steps run in the frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, with no Awake or OnEnable call, unlike Unity's
        /// CreateInstance, which runs them.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    /// <summary>Position of a child is its parent's position plus its rotated local position;
    /// scale does not move children.</summary>
    public class Transform : Component
    {
        [NonSerialized] private Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        public void LookAt(Transform target, Vector3 worldUp) => rotation = Quaternion.LookRotation(target.position - position, worldUp);

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }
}
