// Stand-in for Unity's AOT.MonoPInvokeCallbackAttribute (marks a static method called back from native
// code under IL2CPP). TTDisplayManager imports the namespace.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
