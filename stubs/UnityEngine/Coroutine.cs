// Stand-in for UnityEngine.Coroutine (Unity engine running coroutine): steps a stack of nested enumerators.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal object wait;
        internal float until;
        internal int lastFrame = -1;
        internal bool done;
        // Stopped (StopCoroutine, or its object made inactive or destroyed): as in Unity, a coroutine waiting on it is not resumed.
        internal bool stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; this.root = root; stack.Push(root); }

        // True while the current wait holds; WaitForEndOfFrame/WaitForFixedUpdate are released by their own passes.
        internal bool Waiting => wait switch
        {
            WaitForSeconds _ => Time.time < until,
            Coroutine c => !c.done || c.stopped,
            AsyncOperation op => !op.isDone,
            WaitForEndOfFrame _ => true,
            WaitForFixedUpdate _ => true,
            _ => false
        };

        // Runs until the next yield; returns false when finished.
        internal bool Step()
        {
            wait = null;
            lastFrame = Time.frameCount;
            while (stack.Count > 0 && !done)
            {
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, owner); break; }
                if (!more) { stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator inner) { stack.Push(inner); continue; }
                // As in Unity, a coroutine that has already ended holds nothing up: this one goes on at once.
                if (y is Coroutine ended && ended.done && !ended.stopped) continue;
                wait = y;
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                return true;
            }
            done = true;
            return false;
        }
    }
}
