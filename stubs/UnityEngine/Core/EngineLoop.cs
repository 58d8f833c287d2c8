// A plain stand-in for Unity's player loop: the host steps it frame by frame, as Unity runs a scene.
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        private static readonly List<(Object target, float time)> destroys = new List<(Object, float)>();

        /// <summary>Runs one frame of dt seconds: Start, the fixed steps, Update, coroutines, LateUpdate, rendering, destroys.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.BeginFrame(dt);
            RunStarts();
            // A long dt runs every fixed step it covers, with no cap. Unity limits the fixed steps
            // in one frame by Time.maximumDeltaTime.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.frameTime + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Send("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            Send("Update");
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    foreach (Coroutine routine in mb.coroutines.ToArray())
                    {
                        if (!routine.done && routine.Ready())
                        {
                            routine.Advance();
                        }
                    }
                }
            }
            Send("LateUpdate");
            SceneManager.Tick();
            Camera.RenderAll();
            // Destroys run after rendering here, so Camera.RenderAll still sees objects destroyed
            // this frame. Unity finishes destruction after the Update loop but before rendering.
            RunDestroys();
        }

        /// <summary>Runs frames of dt seconds until the given time has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += dt)
            {
                Step(dt);
            }
        }

        /// <summary>Ends the run, as quitting does (OnDisable and OnDestroy on every object), and restarts the clock.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                try
                {
                    DestroyNow(go);
                }
                catch (System.Exception)
                {
                    // A half-built scene may throw while it shuts down; the next run starts clean regardless.
                }
                go.destroyed = true;
            }
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            objects.Clear();
            components.Clear();
            destroys.Clear();
            Time.Reset();
            Resources.Clear();
            SceneManager.Reset();
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (Component c in components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                    {
                        mb.started = true;
                        any = true;
                        mb.Message("Start");
                    }
                }
            }
        }

        private static void Send(string message)
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.started && !mb.destroyed && mb.isActiveAndEnabled && mb.HasMessage(message))
                {
                    mb.Message(message);
                }
            }
        }

        // A scene load destroys every root object that DontDestroyOnLoad did not keep.
        internal static void EndScene()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null && !go.keptOnLoad)
                {
                    QueueDestroy(go, 0f);
                }
            }
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            destroys.Add((target, Time.time + delay));
        }

        private static void RunDestroys()
        {
            foreach (var entry in destroys.ToArray())
            {
                if (entry.time <= Time.time + 1e-5f)
                {
                    destroys.Remove(entry);
                    DestroyNow(entry.target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (Object.IsNull(target))
            {
                return;
            }
            if (target is GameObject go)
            {
                target.destroyQueued = true;
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                if (go.activeInHierarchy)
                {
                    go.DisableAll();
                }
                foreach (Component c in go.components.ToArray())
                {
                    c.destroyQueued = true;
                    c.Destroyed();
                    c.destroyed = true;
                    components.Remove(c);
                }
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (target is Component c && !(c is Transform))
            {
                c.destroyQueued = true;
                c.Deactivated();
                c.Destroyed();
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                components.Remove(c);
            }
            else
            {
                // A Transform passed to Destroy lands here and is only marked destroyed, while
                // Unity refuses to destroy a Transform and logs an error.
                target.destroyed = true;
            }
        }
    }
}
