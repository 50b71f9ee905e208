/*
 * Runs scheduled work as an Android job service. OnStartJob records the job's parameters and tells
 * an optional owner. When scheduling is enabled, it dispatches actions to devices on a background
 * task and then calls JobFinished. A client that starts the service with an intent carrying a
 * Messenger gets message 1 with the service object, and message 2 after each dispatch if a
 * messenger is set by then. The pending job list is shared by OnStartJob, OnStopJob, the
 * background task and CallJobFinished.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Loft.Tools.General;
using MusicCastScheduler.Models;
using MusicCastScheduler.Services;

namespace MusicCastScheduler.Droid.Base.Services
{
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class MCJobService : JobService
    {
        private const string Tag = "MusicCastSchedulerService";
        /// <summary>
        /// Parameters of jobs that have started but are not yet finished, in start order. An entry
        /// is removed when its job finishes, is stopped, or ends early because scheduling is
        /// disabled.
        /// </summary>
        private readonly List<JobParameters> pendingJobParams = new List<JobParameters>();
        private JobScheduler _owner;

        /// <summary>
        /// Set from the latest start intent. It stays null until OnStartCommand runs, so jobs run
        /// before that send no completion message.
        /// </summary>
        Messenger callback;
        private UserNotifications _userNotifications;

        private UserNotifications UserNotifications
        {
            get
            {
                _userNotifications = _userNotifications ?? new UserNotifications(this);
                return _userNotifications;
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // From API 26, a service started through StartForegroundService must call
            // StartForeground promptly, so a placeholder notification without an icon is posted
            // under id 1.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                StartForegroundWithNotification();
            }

            Log.Info(Tag, "Service created");
        }

        private void StartForegroundWithNotification()
        {
            var notification = UserNotifications.GetNotification("Title", "text", false);
            StartForeground(1, notification);
        }

        public override void OnDestroy()
        {
            Log.Info(Tag, "Service destroyed");
            base.OnDestroy();
        }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags,
            int startId)
        {
            ThrowHelper.ThrowIfNull(intent, nameof(intent));
            // The intent must carry a Messenger under the "messenger" extra. A missing extra gives
            // a null callback, which SendMessage passes to ThrowHelper.ThrowIfNull.
            callback = (Messenger)intent.GetParcelableExtra("messenger");
            SendMessage(1, callback);
            // RedeliverIntent makes the system restart the service with the same intent if its
            // process is killed, which brings the messenger back.
            return StartCommandResult.RedeliverIntent;
        }

        private void SendMessage(int msgCode, Messenger callback)
        {
            ThrowHelper.ThrowIfNull(callback, nameof(callback));
            var m = Message.Obtain();
            m.What = msgCode;
            // The receiver gets the service instance itself in Obj, which a Messenger can only
            // carry within the same process.
            m.Obj = this;

            try
            {
                callback.Send(m);
            }
            catch (RemoteException e)
            {
                Log.Error(Tag, e, "Error passing service object back to activity.");
            }
        }


        public override bool OnStartJob(JobParameters args)
        {
            
            pendingJobParams.Add(args);
            if (_owner != null)
            {
                _owner.OnReceivedStartJob(args);
            }

            Log.Info(Tag, "on start job: " + args.JobId);
            // When scheduling is disabled there is nothing to run, so the job ends here.
            if (!App.Settings.Enabled)
            {
                pendingJobParams.Remove(args);
                return false;
            }

            // Returning true below tells the system the job keeps running on this task.
            // JobFinished with false then marks it done without rescheduling.
            System.Threading.Tasks.Task.Run(async () =>
            {
                ServiceFactory.Current.EnsureInit(new WifiService(), new BatteryMgrService());
                var dispatcher = new ActionDispatchService(UserNotifications);
                await dispatcher.SendActionsToDevices();
                if (callback != null)
                    SendMessage(2, callback);
                pendingJobParams.Remove(args);
                JobFinished(args, false);
            });

            return true;
        }

        public override bool OnStopJob(JobParameters args)
        {
            pendingJobParams.Remove(args);
            if (_owner != null)
            {
                _owner.OnReceivedStopJob();
            }

            Log.Info(Tag, "on stop job: " + args.JobId);
            // Returning true asks the system to reschedule the stopped job.
            return true;
        }

        public void setUiCallback(JobScheduler owner)
        {
            _owner = owner;
        }

        public void ScheduleJob(JobInfo jobInfo)
        {
            ThrowHelper.ThrowIfNull(jobInfo, nameof(jobInfo));
            var jobscheduler = (Android.App.Job.JobScheduler)GetSystemService(JobSchedulerService);
            var result = jobscheduler.Schedule(jobInfo);
            Log.Info(Tag, "Scheduling job: " + ((result == Android.App.Job.JobScheduler.ResultSuccess) ? "Success" : "Failure"));
        }

        /// <summary>
        /// Finishes the oldest pending job and returns false when none is pending. For example,
        /// with jobs 5 then 7 pending, the first call finishes 5 and the second finishes 7.
        /// </summary>
        public bool CallJobFinished()
        {
            if (pendingJobParams.Count == 0)
            {
                return false;
            }

            var j = pendingJobParams[0];
            pendingJobParams.Remove(j);
            JobFinished(j, false);
            return true;
        }
    }
}
