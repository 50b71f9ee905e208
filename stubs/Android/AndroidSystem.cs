// Stand-in for the Android system's own part in an app's process: the main thread and its message
// queue, the application context, the launcher starting the app's MainLauncher activity, running
// services, and the broadcast of system intents such as BOOT_COMPLETED. Tests and the host call it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Android
{
    public static class AndroidSystem
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        private static readonly List<Notification> notifications = new List<Notification>();
        private static readonly List<JobParameters> finishedJobs = new List<JobParameters>();
        private static Thread mainThread;

        /// <summary>The app's package, from the manifest beside the app assembly.</summary>
        public static string PackageName { get; private set; }

        /// <summary>Every notification shown (Notify and StartForeground), oldest first.</summary>
        public static IReadOnlyList<Notification> Notifications
        {
            get { lock (notifications) return notifications.ToList(); }
        }

        /// <summary>The parameters of every job that called JobFinished, oldest first.</summary>
        public static IReadOnlyList<JobParameters> FinishedJobs
        {
            get { lock (finishedJobs) return finishedJobs.ToList(); }
        }

        internal static bool IsMainThread => Thread.CurrentThread == mainThread;

        /// <summary>
        /// Starts the app's process: the main thread and the application context, with the package
        /// named by the AndroidManifest.xml beside the app assembly. Later calls change nothing.
        /// </summary>
        public static void Start(Assembly app)
        {
            lock (queue)
            {
                if (mainThread != null)
                    return;
                var manifest = Path.Combine(Path.GetDirectoryName(app.Location), "AndroidManifest.xml");
                PackageName = File.Exists(manifest)
                    ? (string)XDocument.Load(manifest).Root.Attribute("package")
                    : app.GetName().Name.ToLowerInvariant();
                Application.Context = new Application();
                mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
                mainThread.Start();
            }
        }

        /// <summary>
        /// Does what the launcher does when the user taps the app's icon: creates the activity marked
        /// [Activity(MainLauncher = true)] and runs OnCreate(null), OnStart and OnResume on the main thread.
        /// </summary>
        public static Task<Activity> LaunchMainActivity(Assembly app)
        {
            Start(app);
            var type = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Console.WriteLine($"ActivityManager: START {PackageName}/{type.FullName}");
            return StartActivity(type);
        }

        /// <summary>Creates the activity and runs OnCreate(null), OnStart and OnResume on the main thread.</summary>
        internal static Task<Activity> StartActivity(Type type)
        {
            return RunOnMainThread(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                return activity;
            });
        }

        /// <summary>The user leaves the activity: OnPause and OnStop.</summary>
        public static Task StopActivity(Activity activity)
        {
            return RunOnMainThread(() =>
            {
                activity.PerformPause();
                activity.PerformStop();
            });
        }

        /// <summary>The user returns to a stopped activity: OnRestart, OnStart and OnResume.</summary>
        public static Task RestartActivity(Activity activity)
        {
            return RunOnMainThread(() =>
            {
                activity.PerformRestart();
                activity.PerformStart();
                activity.PerformResume();
            });
        }

        /// <summary>
        /// Delivers an intent with the action to a new instance of every BroadcastReceiver in the app
        /// whose IntentFilter lists the action, highest priority first, on the main thread.
        /// </summary>
        public static Task SendBroadcast(Assembly app, string action)
        {
            Start(app);
            var receivers = app.GetTypes()
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (Type: t, Filter: t.GetCustomAttributes<IntentFilterAttribute>().FirstOrDefault(f => f.Actions.Contains(action))))
                .Where(r => r.Filter != null)
                .OrderByDescending(r => r.Filter.Priority)
                .ToList();
            Console.WriteLine($"ActivityManager: broadcast {action} to {receivers.Count} receiver(s)");
            return RunOnMainThread(() =>
            {
                foreach (var r in receivers)
                    ((BroadcastReceiver)Activator.CreateInstance(r.Type)).OnReceive(Application.Context, new Intent(action));
            });
        }

        /// <summary>
        /// What the user does in the system's battery settings: puts the app back under battery
        /// optimisation.
        /// </summary>
        public static void OptimizeBattery()
        {
            ((PowerManager)Application.Context.GetSystemService(Context.PowerService)).Optimize(PackageName);
            Console.WriteLine($"Settings: the user puts {PackageName} back under battery optimisation");
        }

        public static Task RunOnMainThread(Action action)
        {
            return RunOnMainThread(() =>
            {
                action();
                return true;
            });
        }

        public static Task<T> RunOnMainThread<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (System.Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }

        public static Task RunOnMainThread(Func<Task> func) => RunOnMainThread<Task>(func).Unwrap();

        internal static void Post(Action action)
        {
            queue.Add(action);
        }

        internal static void PostDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Post(action));
        }

        /// <summary>The running instance of a service class, created (with OnCreate) if there is none.</summary>
        internal static Service GetService(Type type)
        {
            if (!services.TryGetValue(type, out var service))
            {
                services[type] = service = (Service)Activator.CreateInstance(type);
                service.OnCreate();
            }
            return service;
        }

        internal static void Show(int id, Notification notification)
        {
            lock (notifications)
                notifications.Add(notification);
            Console.WriteLine($"Notification {id}: {notification.Title} | {notification.Text}");
        }

        internal static void Finished(JobParameters parameters)
        {
            lock (finishedJobs)
                finishedJobs.Add(parameters);
            Console.WriteLine($"JobScheduler: job {parameters.JobId} finished");
        }

        /// <summary>
        /// Android's main looper, with a SynchronizationContext so that await continues on it. An
        /// exception that reaches the loop ends the process, as an app crash does on Android.
        /// </summary>
        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (System.Exception ex)
                {
                    Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\n" + ex);
                    throw;
                }
            }
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                AndroidSystem.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                    d(state);
                else
                    RunOnMainThread(() => d(state)).Wait();
            }
        }
    }
}
