// A stand-in for Xamarin.Mac: ObjCRuntime (Class names and assembly registration, both plain).
using System;
using System.Reflection;

namespace ObjCRuntime
{
    public class Class
    {
        public string Name { get; private set; }

        public Class(string name)
        {
            Name = name;
        }
    }

    public static class Runtime
    {
        public static void RegisterAssembly(Assembly a)
        {
        }
    }
}
