// Stand-in for Android.Content (contexts, intents, components, broadcast receivers), Android.Content.PM,
// Android.Net's Uri, Android.Net.Wifi and Android.Provider.Settings, as far as the app calls them.
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string JobSchedulerService = "jobscheduler";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string WifiService = "wifi";

        private static int lastStartId;

        private static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>
        {
            [JobSchedulerService] = new Android.App.Job.JobScheduler(),
            [NotificationService] = new NotificationManager(),
            [PowerService] = new PowerManager(),
            [WifiService] = new Android.Net.Wifi.WifiManager(),
        };

        public string PackageName => AndroidSystem.PackageName;
        public Context ApplicationContext => Application.Context;
        public Java.Lang.Object GetSystemService(string name) => systemServices.GetValueOrDefault(name);

        /// <summary>
        /// Starts the intent's service on the main thread: creates it (with OnCreate) if it is not
        /// running, then calls OnStartCommand. An intent that names no service starts nothing.
        /// </summary>
        public ComponentName StartService(Intent service)
        {
            var type = service.Component?.Type;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                Console.WriteLine($"ActivityManager: Unable to start service {service}: not found");
                return null;
            }
            // Any caller may start a service here, whereas on Android 8 and later an app in the
            // background that calls StartService gets an IllegalStateException.
            AndroidSystem.Post(() => AndroidSystem.GetService(type).OnStartCommand(service, 0, ++lastStartId));
            return service.Component;
        }

        /// <summary>
        /// Starts an intent that names one of the app's activities; of the system's activities only
        /// the battery optimisation request is known here, answered as a user allowing it would,
        /// exempting the package.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Console.WriteLine($"ActivityManager: START {intent}");
            // The intent's Flags are not checked here, whereas Android throws when a context that
            // is not an activity starts an activity without NewTask.
            if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component.Type))
                AndroidSystem.StartActivity(intent.Component.Type);
            var data = intent.Data?.ToString() ?? "";
            if (intent.Action == Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations && data.StartsWith("package:"))
            {
                var package = data.Substring("package:".Length);
                ((PowerManager)GetSystemService(PowerService)).Exempt(package);
                Console.WriteLine($"Settings: the user lets {package} ignore battery optimisations");
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLockedBootCompleted = "android.intent.action.LOCKED_BOOT_COMPLETED";
        public const string CategoryHome = "android.intent.category.HOME";

        private readonly Dictionary<string, IParcelable> extras = new Dictionary<string, IParcelable>();
        private readonly List<string> categories = new List<string>();

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, Java.Lang.Class.FromType(type));
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public ComponentName Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            extras[name] = value;
            return this;
        }

        public IParcelable GetParcelableExtra(string name) => extras.GetValueOrDefault(name);

        public override string ToString()
        {
            return "Intent {" + (Action != null ? " act=" + Action : "") + (categories.Count > 0 ? " cat=[" + string.Join(",", categories) + "]" : "")
                + (Flags != 0 ? $" flg=0x{(int)Flags:x}" : "") + (Data != null ? " dat=" + Data : "") + (Component != null ? " cmp=" + Component.ClassName : "") + " }";
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context pkg, Java.Lang.Class cls)
        {
            // The context's package is dropped, whereas Android's ComponentName keeps the package
            // name together with the class.
            Type = cls.Type;
        }

        internal Type Type { get; }
        public string ClassName => Type.FullName;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo => new WifiInfo();
    }

    /// <summary>
    /// The SSID is the WIFI_SSID environment variable in double quotes, or Android's "&lt;unknown ssid&gt;"
    /// when it is unset; the BSSID is Android's placeholder for an unknown one.
    /// </summary>
    public class WifiInfo : Java.Lang.Object
    {
        public string SSID { get; } = Environment.GetEnvironmentVariable("WIFI_SSID") is string ssid ? "\"" + ssid + "\"" : "<unknown ssid>";
        public string BSSID => "02:00:00:00:00:00";
        public bool HiddenSSID => false;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
    }
}
