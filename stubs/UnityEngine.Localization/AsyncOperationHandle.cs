// Stand-in for Unity's Addressables / ResourceManager (UnityEngine.ResourceManagement.AsyncOperations):
// the handle that Unity Localization answers with. The stand-in's string tables are read synchronously,
// so every handle it hands out is already done; it is still an IEnumerator, so a coroutine can yield it.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly TObject itsResult;
        private readonly AsyncOperationStatus itsStatus;
        private readonly bool itsIsValid;

        internal AsyncOperationHandle(TObject theResult, AsyncOperationStatus theStatus)
        {
            itsResult = theResult;
            itsStatus = theStatus;
            itsIsValid = true;
        }

        public bool IsDone
        {
            get { return itsIsValid; }
        }

        public TObject Result
        {
            get { return itsResult; }
        }

        public AsyncOperationStatus Status
        {
            get { return itsStatus; }
        }

        public float PercentComplete
        {
            get { return itsIsValid ? 1f : 0f; }
        }

        public bool IsValid()
        {
            return itsIsValid;
        }

        public TObject WaitForCompletion()
        {
            return itsResult;
        }

        /// <summary>The operation is done already: a handler added is called at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (value != null)
                {
                    value(this);
                }
            }
            remove
            {
            }
        }

        object IEnumerator.Current
        {
            get { return null; }
        }

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}
