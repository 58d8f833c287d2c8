// A plain stand-in for Unity's GameObject: components, activation and messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private Transform transformComponent;
        internal bool keptOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transformComponent = rect ? new RectTransform() : new Transform();
            Attach(transformComponent, false);
            EngineLoop.objects.Add(this);
        }

        public Transform transform => transformComponent;

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is kept as the layer in this stub, unlike Unity, whose setter only accepts
        /// layers 0 to 31 and logs an error for any other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is kept as the tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && (transformComponent.parent == null || transformComponent.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value) => Activate(value);

        internal void Activate(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (!wasActive && activeInHierarchy)
            {
                AwakeAll();
            }
            else if (wasActive && !activeInHierarchy)
            {
                DisableAll();
            }
        }

        // Awake and OnEnable run for each component of this object and of its active children.
        internal void AwakeAll()
        {
            foreach (Component c in components.ToArray())
            {
                c.Awaken();
            }
            foreach (Transform child in transformComponent.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.AwakeAll();
                }
            }
        }

        internal void DisableAll()
        {
            foreach (Component c in components.ToArray())
            {
                c.Deactivated();
            }
            foreach (Transform child in transformComponent.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.DisableAll();
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            if (type == typeof(RectTransform))
            {
                return transformComponent is RectTransform ? transformComponent : ReplaceTransform();
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component, true);
            return component;
        }

        private RectTransform ReplaceTransform()
        {
            var rect = new RectTransform();
            Transform old = transformComponent;
            rect.localPosition = old.localPosition;
            rect.localRotation = old.localRotation;
            rect.localScale = old.localScale;
            Transform parent = old.parent;
            foreach (Transform child in old.children.ToArray())
            {
                child.SetParent(rect, false);
            }
            old.SetParent(null, false);
            components[components.IndexOf(old)] = rect;
            rect.gameObjectRef = this;
            transformComponent = rect;
            rect.SetParent(parent, false);
            return rect;
        }

        internal void Attach(Component component, bool awaken)
        {
            component.gameObjectRef = this;
            components.Add(component);
            EngineLoop.components.Add(component);
            if (awaken && activeInHierarchy)
            {
                component.Awaken();
            }
        }

        public T GetComponent<T>() => transformComponent.GetComponent<T>();

        public Component GetComponent(Type type) => transformComponent.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => transformComponent.TryGetComponent(out component);

        public T[] GetComponents<T>() => transformComponent.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => transformComponent.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transformComponent.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => transformComponent.GetComponentInParent<T>();

        public void SendMessage(string methodName) => SendMessage(methodName, null);

        // Calls the named method, private or inherited, on every MonoBehaviour of this object.
        public void SendMessage(string methodName, object value)
        {
            // When no MonoBehaviour has the method, nothing happens in this stub, unlike Unity,
            // where this overload requires a receiver and logs an error; an inactive object still
            // gets the message here, while Unity does not send messages to inactive objects.
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    mb.Message(methodName, value);
                }
            }
        }
    }
}
