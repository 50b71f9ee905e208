// Stand-in for Android.App and Android.App.Job: activities, services, notifications, the manifest
// attributes, and the job scheduler that runs a job service's OnStartJob on its JobInfo's period.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
    }

    public class Service : Context
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public void StartForeground(int id, Notification notification)
        {
            // Unlike Notify, this shows the notification without checking its channel, whereas on
            // Android 8 and later a foreground service notification on a channel that was not
            // created crashes the app.
            AndroidSystem.Show(id, notification);
        }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            // The name and importance are dropped here, whereas Android keeps them and shows the
            // name in the app's notification settings.
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>A notification whose channel was not created is not shown, as on Android 8 and later.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly HashSet<string> channels = new HashSet<string>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
                channels.Add(channel.Id);
        }

        public void Notify(int id, Notification notification)
        {
            lock (channels)
            {
                if (!channels.Contains(notification.ChannelId))
                {
                    Console.WriteLine($"NotificationService: No Channel found for channelId={notification.ChannelId}");
                    return;
                }
            }
            AndroidSystem.Show(id, notification);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool DirectBootAware { get; set; }
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public int Priority { get; set; }
    }
}

namespace Android.App.Job
{
    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters args);

        public abstract bool OnStopJob(JobParameters args);

        public void JobFinished(JobParameters args, bool wantsReschedule)
        {
            // wantsReschedule is ignored here, whereas on Android true makes the scheduler run the
            // job again after its backoff delay.
            AndroidSystem.Finished(args);
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(int jobId)
        {
            JobId = jobId;
        }

        public int JobId { get; }
    }

    public class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }
        public ComponentName Service { get; private set; }
        public long IntervalMillis { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly JobInfo info = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                info.Id = jobId;
                info.Service = jobService;
            }

            public Builder SetPeriodic(long intervalMillis)
            {
                // Any interval is kept as given here, whereas Android raises a period under 15
                // minutes to 15 minutes.
                info.IntervalMillis = intervalMillis;
                return this;
            }

            public JobInfo Build() => info;
        }
    }

    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultFailure = 0;
        public const int ResultSuccess = 1;

        private readonly Dictionary<int, JobInfo> jobs = new Dictionary<int, JobInfo>();

        /// <summary>
        /// Replaces any job with the same id. The job first runs about a second from now, then on its
        /// period, each run on the main thread in the running instance of its service.
        /// </summary>
        public int Schedule(JobInfo job)
        {
            if (!typeof(JobService).IsAssignableFrom(job.Service.Type))
                return ResultFailure;
            lock (jobs)
                jobs[job.Id] = job;
            Console.WriteLine($"JobScheduler: job {job.Id} for {job.Service.ClassName} every {job.IntervalMillis / 1000} s");
            // The first run comes after a fixed second here, whereas Android may start a periodic
            // job at any point within its interval.
            AndroidSystem.PostDelayed(TimeSpan.FromSeconds(1), () => Run(job));
            return ResultSuccess;
        }

        private void Run(JobInfo job)
        {
            lock (jobs)
            {
                if (jobs[job.Id] != job)
                    return;
            }
            Console.WriteLine($"JobScheduler: start job {job.Id}");
            ((JobService)AndroidSystem.GetService(job.Service.Type)).OnStartJob(new JobParameters(job.Id));
            if (job.IntervalMillis > 0)
                AndroidSystem.PostDelayed(TimeSpan.FromMilliseconds(job.IntervalMillis), () => Run(job));
        }
    }
}
