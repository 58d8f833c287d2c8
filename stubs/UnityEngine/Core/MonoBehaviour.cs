// A plain stand-in for Unity's MonoBehaviour: messages found by name, as Unity finds them, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal bool started;

        public static void print(object message) => Debug.Log(message);

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= (name == "OnRenderImage" ? 2 : 1) && !m.IsGenericMethod)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            messageCache[(type, name)] = found;
            return found;
        }

        internal bool HasMessage(string name) => FindMessage(GetType(), name) != null;

        internal object Message(string name, object value = null)
        {
            MethodInfo m = FindMessage(GetType(), name);
            if (m == null)
            {
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            object result = m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
            if (result is IEnumerator routine)
            {
                StartCoroutine(routine);
            }
            return result;
        }

        internal override void OnAwake() => Message("Awake");

        internal override void Enable()
        {
            base.Enable();
            Message("OnEnable");
        }

        internal override void Disable()
        {
            base.Disable();
            if (!gameObject.activeInHierarchy || destroyQueued)
            {
                StopAllCoroutines();
            }
            Message("OnDisable");
        }

        internal override void Destroyed()
        {
            StopAllCoroutines();
            if (awoken)
            {
                Message("OnDestroy");
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            // An inactive object makes this stub throw, unlike Unity, which logs this message as
            // an error and returns null.
            if (!gameObject.activeInHierarchy)
            {
                throw new InvalidOperationException($"Coroutine couldn't be started because the game object '{gameObject.name}' is inactive!");
            }
            coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
                coroutines.Remove(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Runs(routine))
                {
                    StopCoroutine(c);
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.Stop();
            }
            coroutines.Clear();
        }
    }
}
