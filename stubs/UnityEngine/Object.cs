// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour):
// a plain in-memory scene with the engine's life cycle, so the plug-in's code can run outside Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> s_live = new List<Object>();
        private static int s_nextId;
        private readonly int m_instanceId = ++s_nextId;
        private string m_name = "";
        private bool m_destroyed;

        public Object() => s_live.Add(this);

        public virtual string name { get => m_name; set => m_name = value; }

        public int GetInstanceID() => m_instanceId;

        // Destroying a game object destroys its children and their components with it.
        public static void Destroy(Object obj)
        {
            // Removal is immediate here, so the object compares equal to null at once; Unity
            // destroys it only at the end of the frame.
            if (obj is GameObject gameObject)
                foreach (Component component in gameObject.transform.GetComponentsInChildren<Component>(true))
                {
                    component.gameObject.m_destroyed = component.m_destroyed = true;
                    s_live.Remove(component.gameObject);
                    s_live.Remove(component);
                }
            obj.m_destroyed = true;
            s_live.Remove(obj);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            s_live.OfType<T>().Where(o => includeInactive || !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();

        // Like Unity, a destroyed object compares equal to null and is false.
        private static bool IsAlive(Object? o) => !(o is null) && !o.m_destroyed;
        public static implicit operator bool(Object? o) => IsAlive(o);
        public static bool operator ==(Object? a, Object? b) =>
            IsAlive(a) || IsAlive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object? a, Object? b) => !(a == b);
        public override bool Equals(object? other) => other is Object o ? this == o : other is null && !IsAlive(this);
        public override int GetHashCode() => m_instanceId;
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool m_activeSelf = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every game object gets a RectTransform here; Unity gives a new game object a plain
            // Transform.
            transform = new RectTransform();
            transform.Attach(this);
        }

        public Transform transform { get; }
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.Attach(this);
            if (activeInHierarchy)
                component.Wake();
            return component;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();

        /// <summary>
        /// Only activation sends messages here; Unity also calls OnDisable when an object is
        /// deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            if (!wasActive && activeInHierarchy)
                foreach (Component component in transform.GetComponentsInChildren<Component>(false))
                    component.Wake();
        }
    }

    public class Component : Object
    {
        private GameObject? m_gameObject;

        public GameObject gameObject => m_gameObject!;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal void Attach(GameObject owner)
        {
            m_gameObject = owner;
            owner.components.Add(this);
        }

        // Awake once, OnEnable at each activation, Start once: found by name, as the engine does.
        private bool m_awoken, m_started;
        /// <summary>
        /// Start runs straight after OnEnable here, while Unity delays it until just before the
        /// component's first Update.
        /// </summary>
        internal void Wake()
        {
            if (!m_awoken) { m_awoken = true; SendMessage("Awake"); }
            SendMessage("OnEnable");
            if (!m_started) { m_started = true; SendMessage("Start"); }
        }

        private void SendMessage(string message)
        {
            for (Type? type = GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                MethodInfo? method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try { method.Invoke(this, null); }
                catch (TargetInvocationException e) { Console.Error.WriteLine($"[Error  : Unity] {e.InnerException}"); }
                return;
            }
        }

        public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform? t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (T found in t.gameObject.components.OfType<T>()) return found;
            return default!;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(transform, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, found, includeInactive);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Toggling enabled calls neither OnEnable nor OnDisable here, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }
}
