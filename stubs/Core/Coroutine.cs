// Stand-in for the engine's coroutines: null waits a frame, WaitForSeconds waits in scaled time,
// a nested IEnumerator or Coroutine is waited for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        float resumeTime = float.MinValue;
        bool realtime;
        Coroutine waitingFor;
        internal int lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        bool Waiting()
        {
            if (waitingFor != null)
            {
                if (!waitingFor.done) return true;
                waitingFor = null;
            }
            return (realtime ? Time.unscaledTime : Time.time) < resumeTime;
        }

        /// Runs the routine to its next yield unless it is still waiting.
        internal void Step()
        {
            if (done || Waiting()) return;
            lastStepFrame = Time.frameCount;
            resumeTime = float.MinValue;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    // The engine logs the exception and ends the coroutine.
                    Debug.LogException(e);
                    break;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                var value = top.Current;
                if (value is WaitForSeconds w)
                {
                    realtime = false;
                    resumeTime = Time.time + w.seconds;
                    return;
                }
                if (value is WaitForSecondsRealtime r)
                {
                    realtime = true;
                    resumeTime = Time.unscaledTime + r.seconds;
                    return;
                }
                if (value is Coroutine c)
                {
                    waitingFor = c;
                    if (!c.done) return;
                    waitingFor = null;
                    continue;
                }
                if (value is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                // Any other value, WaitForEndOfFrame included, resumes at the next frame's
                // coroutine step in this stub. Unity resumes a WaitForEndOfFrame at the end of the
                // same frame, after rendering.
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }
}
