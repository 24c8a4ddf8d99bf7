// Stand-in for Unity's Input System (UnityEngine.InputSystem.InputBinding, Utilities.ReadOnlyArray): a
// binding of an action to a control path, with the override that a rebinding sets.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] itsArray;

        public ReadOnlyArray(TValue[] theArray)
        {
            itsArray = theArray;
        }

        public int Count
        {
            get { return itsArray == null ? 0 : itsArray.Length; }
        }

        public TValue this[int theIndex]
        {
            get { return itsArray[theIndex]; }
        }

        public TValue[] ToArray()
        {
            return itsArray == null ? new TValue[0] : (TValue[])itsArray.Clone();
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return ((IEnumerable<TValue>)(itsArray ?? new TValue[0])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        /// <summary>The override path where one is set, else the path.</summary>
        public string effectivePath
        {
            // Here an empty override falls back to the path. In Unity only a null override does
            // that, and an empty override path disables the binding.
            get { return string.IsNullOrEmpty(overridePath) ? path : overridePath; }
        }

        /// <summary>True if the fields that theMask sets (path, action, name) are the same here.</summary>
        public bool Matches(InputBinding theMask)
        {
            if (theMask.path != null && !string.Equals(theMask.path, path, StringComparison.OrdinalIgnoreCase) && !string.Equals(theMask.path, effectivePath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (theMask.action != null && !string.Equals(theMask.action, action, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (theMask.name != null && !string.Equals(theMask.name, name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            string aText = string.IsNullOrEmpty(action) ? path : action + ":" + path;
            if (!string.IsNullOrEmpty(overridePath))
            {
                aText += "[" + overridePath + "]";
            }
            return aText;
        }
    }
}
