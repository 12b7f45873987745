// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform,
// MonoBehaviour), its player loop, Time and Input: the engine can't be had here.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    public enum KeyCode
    {
        None = 0,
        L = 108
    }

    public class Object
    {
        // Every live object, so FindObjectsOfType, overlaps and the player loop see the scene.
        private static readonly List<Object> s_live = new List<Object>();
        private bool m_destroyed;
        private string m_name;

        public HideFlags hideFlags;

        protected Object()
        {
            s_live.Add(this);
        }

        public virtual string name
        {
            get => m_name;
            set => m_name = value;
        }

        /// <summary>
        /// Destroys at once, with the object's children and components, and runs OnDestroy straight
        /// away. Unity delays the destruction to the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.m_destroyed)
                return;
            obj.m_destroyed = true;
            s_live.Remove(obj);
            obj.OnDestroyed();
        }

        /// <summary>Nothing unloads here, so this only keeps Unity's call.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>
        /// Includes objects on inactive GameObjects, in the order they were created. Unity's
        /// FindObjectsOfType leaves inactive ones out unless asked to include them.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object obj in s_live)
                if (obj is T t)
                    found.Add(t);
            return found.ToArray();
        }

        internal virtual void OnDestroyed()
        {
        }

        // A destroyed object compares equal to null; Equals and GetHashCode stay by reference.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        internal static void CallMessage(object target, string method)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null)?.Invoke(target, null);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;

        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public bool activeSelf => m_active;

        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only flips the flag. Unity also runs OnEnable or OnDisable on the object's behaviours.
        /// </summary>
        public void SetActive(bool value) => m_active = value;

        /// <summary>Creates the component and runs its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.m_gameObject = this;
            m_components.Add(component);
            // Only Awake runs. Unity also runs OnEnable at once and Start before the first Update,
            // and this stub calls neither.
            CallMessage(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
                if (component is T t)
                    return t;
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        internal void RemoveComponent(Component component) => m_components.Remove(component);

        internal override void OnDestroyed()
        {
            transform.SetParent(null, true);
            foreach (Transform child in transform.m_children.ToArray())
                Destroy(child.gameObject);
            foreach (Component component in m_components.ToArray())
                Destroy(component);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject.transform;

        public override string name
        {
            get => m_gameObject.name;
            set => m_gameObject.name = value;
        }

        internal override void OnDestroyed() => m_gameObject.RemoveComponent(this);
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            CallMessage(this, "OnDestroy");
        }
    }

    /// <summary>Positions without rotation: a world position is the parent's plus the local one.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent => m_parent;

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + localPosition;
            set => localPosition = m_parent == null ? value : value - m_parent.position;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            m_parent?.m_children.Add(this);
            if (worldPositionStays)
                position = world;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();

        /// <summary>Host side: the key counts as pressed in the next frame only.</summary>
        public static void PressKey(KeyCode key) => s_pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => s_pressed.Contains(key);
    }

    /// <summary>Host side: the engine's frame, run by the host or a test.</summary>
    public static class PlayerLoop
    {
        public static void RunFrame(float deltaTime = 0.02f)
        {
            Time.time += deltaTime;
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                if (behaviour != null && behaviour.gameObject.activeInHierarchy)
                    Object.CallMessage(behaviour, "Update");
            Input.s_pressed.Clear();
        }
    }
}
