// A plain stand-in for Unity's UnityEvent: listeners added in code, and the persistent listeners a scene stores.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // A scene stores a listener as a target object, a method name and fixed arguments, so Instantiate copies it
        // and points the target at the copy. Listeners added in code are delegates and are not copied.
        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public object[] arguments;
        }

        [SerializeField] private List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>For the host: a listener as a scene wires it (with no arguments the event's own argument is passed on).</summary>
        public void AddPersistentListener(Object target, string methodName, params object[] arguments)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, arguments = arguments });
        }

        public int GetPersistentEventCount() => persistentCalls.Count;

        protected void InvokePersistent(object[] eventArguments)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                object[] args = call.arguments.Length > 0 ? call.arguments : eventArguments;
                MethodInfo method = FindMethod(call.target.GetType(), call.methodName, args.Length);
                if (method.GetParameters().Length == 0)
                {
                    args = null;
                }
                method.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }

        private static MethodInfo FindMethod(Type type, string name, int argumentCount)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int count = m.GetParameters().Length;
                    if (m.Name == name && (count == argumentCount || count == 0))
                    {
                        return m;
                    }
                }
            }
            throw new MissingMethodException(type.Name, name);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (UnityAction listener in listeners.ToArray())
            {
                listener();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> listener in listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}
