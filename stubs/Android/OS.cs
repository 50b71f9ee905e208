// Stand-in for Android.OS (bundles, the build version, handlers and messengers delivering on the main
// thread, the power manager's battery optimisation exemptions), Android.Runtime and Android.Util.Log.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes
    {
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public interface IParcelable { }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public Java.Lang.Object Obj { get; set; }

        public static Message Obtain() => new Message();
    }

    /// <summary>Handles messages on the main thread (the only looper here).</summary>
    public class Handler : Java.Lang.Object
    {
        public virtual void HandleMessage(Message msg) { }
    }

    public sealed class Messenger : Java.Lang.Object, IParcelable
    {
        private readonly Handler target;

        public Messenger(Handler target)
        {
            this.target = target;
        }

        public void Send(Message message)
        {
            AndroidSystem.Post(() => target.HandleMessage(message));
        }
    }

    public class RemoteException : Java.Lang.Exception { }

    /// <summary>A new app is not exempt from battery optimisation until the user allows it.</summary>
    public sealed class PowerManager : Java.Lang.Object
    {
        private readonly HashSet<string> exempt = new HashSet<string>();

        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            lock (exempt)
                return exempt.Contains(packageName);
        }

        internal void Exempt(string packageName)
        {
            lock (exempt)
                exempt.Add(packageName);
        }

        internal void Optimize(string packageName)
        {
            lock (exempt)
                exempt.Remove(packageName);
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are the ones compiled in here, so there is nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    /// <summary>Prints each entry as logcat's brief format does: level/tag: message.</summary>
    public static class Log
    {
        public static int Info(string tag, string msg) => Print('I', tag, msg);
        public static int Error(string tag, string msg) => Print('E', tag, msg);
        public static int Error(string tag, Java.Lang.Throwable tr, string msg) => Print('E', tag, msg + "\n" + tr);

        private static int Print(char level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            Console.WriteLine(line);
            return line.Length;
        }
    }
}
