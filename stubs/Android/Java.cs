// Stand-in for Java.Lang as Xamarin.Android binds it: the base of every Android object, the class
// handle used to name components, and Java's exceptions (which are .NET exceptions there too).
using System;

namespace Java.Lang
{
    public class Object { }

    public sealed class Class : Object
    {
        internal Type Type { get; private set; }

        public string Name => Type.FullName;
        public static Class FromType(Type type) => new Class { Type = type };
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception(string message = null) : base(message) { }
    }
}
