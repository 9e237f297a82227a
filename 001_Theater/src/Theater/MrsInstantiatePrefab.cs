/*
 * Wraps an asynchronous prefab instantiation as a coroutine-style enumerator. MoveNext returns
 * true while the subclass's Update returns false, so a yielding coroutine resumes once Update
 * returns true. Current is always null and Reset does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using mrs.STREAM;

namespace Theater
{
    public abstract class MrsInstantiatePrefab : IEnumerator
    {
        public enum State
        {
            NONE,
            WAIT_INSTATIATED,
            SUCCESS,
            FAILD,
        }

        public abstract GameObject InstantiateObject { get; }
        public abstract State Result { get; }

        protected abstract bool Update();

        object IEnumerator.Current
        {
            get { return null; }
        }

        void IEnumerator.Reset()
        {
        }

        bool IEnumerator.MoveNext()
        {
            return Update() == false;
        }
    }
}
