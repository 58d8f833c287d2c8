// A plain stand-in for Unity's coroutines and yield instructions, resumed by the frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private readonly IEnumerator root;
        private object waiting;
        private float resumeTime;
        private int yieldFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal bool Runs(IEnumerator routine) => root == routine;

        internal void Stop()
        {
            done = true;
            stack.Clear();
        }

        // Whether what the routine yielded has elapsed.
        internal bool Ready()
        {
            if (Time.frameCount <= yieldFrame)
            {
                return false;
            }
            switch (waiting)
            {
                case WaitForSeconds _:
                    return Time.time >= resumeTime;
                case Coroutine other:
                    return other.done;
                // Any other yield, such as an AsyncOperation or WaitForEndOfFrame, resumes next
                // frame here. Unity waits for the operation to finish, or for the point in the
                // frame the instruction names.
                default:
                    return true;
            }
        }

        internal void Advance()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    // A routine that deactivated its own object has already been stopped and cleared.
                    if (stack.Count > 0)
                    {
                        stack.Pop();
                    }
                    continue;
                }
                waiting = top.Current;
                yieldFrame = Time.frameCount;
                switch (waiting)
                {
                    case WaitForSeconds w:
                        resumeTime = Time.time + w.seconds;
                        break;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                }
                return;
            }
            if (!done)
            {
                done = true;
                owner.coroutines.Remove(this);
            }
        }
    }
}
