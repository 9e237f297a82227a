// Stand-in for UnityEngine.AsyncOperation (Unity engine background operation): finished by EngineLoop on a later frame.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action finish;
        Action<AsyncOperation> onCompleted;
        public bool isDone { get; private set; }
        /// <summary>
        /// A fixed 0.9 until done; Unity's progress rises from 0 as the work goes on.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed { add { if (isDone) value(this); else onCompleted += value; } remove => onCompleted -= value; }

        internal AsyncOperation(Action finish = null) { this.finish = finish; EngineLoop.operations.Add(this); }
        // Returns true once done.
        internal bool TryFinish()
        {
            if (!allowSceneActivation) return false;
            isDone = true;
            try { finish?.Invoke(); onCompleted?.Invoke(this); } catch (Exception ex) { Debug.LogException(ex); }
            return true;
        }
    }
}
