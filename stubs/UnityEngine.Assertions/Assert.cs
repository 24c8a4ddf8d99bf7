// Stand-in for Unity (UnityEngine.Assertions.Assert): src/ imports the namespace and uses nothing from it.
// IsTrue fails as Unity's does with raiseExceptions set: by throwing an AssertionException.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : userMessage + "\n" + message)
        {
        }
    }

    public static class Assert
    {
        public static void IsTrue(bool condition) { IsTrue(condition, null); }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition) throw new AssertionException("Value was False", message);
        }
    }
}
