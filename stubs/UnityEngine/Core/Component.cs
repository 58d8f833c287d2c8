// A plain stand-in for Unity's Component, Behaviour and the component lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject => gameObjectRef;

        public override string name
        {
            get => gameObjectRef.name;
            set => gameObjectRef.name = value;
        }

        public Transform transform => gameObjectRef.transform;

        /// <summary>
        /// Getter only in this stub, while Unity's Component.tag can also be set.
        /// </summary>
        public string tag => gameObjectRef.tag;

        /// <summary>
        /// An undefined tag simply gives false here, while Unity reports an error for a tag that is
        /// not defined.
        /// </summary>
        public bool CompareTag(string t) => gameObjectRef.tag == t;

        internal virtual void Awaken()
        {
        }

        internal virtual void Deactivated()
        {
        }

        internal virtual void Destroyed()
        {
        }

        public T GetComponent<T>()
        {
            foreach (Component c in gameObjectRef.components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in gameObjectRef.components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            Collect(gameObjectRef, found);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectChildren(gameObjectRef, found, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy && t.TryGetComponent(out T found))
                {
                    return found;
                }
            }
            return default;
        }

        private static void Collect<T>(GameObject go, List<T> found)
        {
            foreach (Component c in go.components)
            {
                if (c is T t && !c.destroyed)
                {
                    found.Add(t);
                }
            }
        }

        private static void CollectChildren<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            Collect(go, found);
            foreach (Transform child in go.transform.children)
            {
                CollectChildren(child.gameObject, found, includeInactive);
            }
        }

        public void SendMessage(string methodName) => gameObjectRef.SendMessage(methodName);

        public void SendMessage(string methodName, object value) => gameObjectRef.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true;
        internal bool awoken;
        internal bool running;

        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf == value)
                {
                    return;
                }
                enabledSelf = value;
                if (!awoken || destroyed || !gameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    Enable();
                }
                else
                {
                    Disable();
                }
            }
        }

        public bool isActiveAndEnabled => enabledSelf && running;

        internal override void Awaken()
        {
            if (!awoken)
            {
                awoken = true;
                OnAwake();
            }
            if (enabledSelf && !running)
            {
                Enable();
            }
        }

        internal override void Deactivated()
        {
            if (running)
            {
                Disable();
            }
        }

        internal virtual void OnAwake()
        {
        }

        internal virtual void Enable()
        {
            running = true;
        }

        internal virtual void Disable()
        {
            running = false;
        }
    }
}
