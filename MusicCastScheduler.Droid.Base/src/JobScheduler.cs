/*
 * Starts MCJobService with an intent that carries a Messenger, whose handler passes each reply
 * back into this object. When the service answers with message 1, carrying itself, this object
 * registers as the service's callback and has it schedule one periodic job. Message 2 is only
 * logged. InitJobService must be called before anything is scheduled, because scheduling waits for
 * that reply.
 */
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Util;
using MusicCastScheduler.Droid.Base.Services;

namespace MusicCastScheduler.Droid.Base
{
    /// <summary>
    /// Starts MCJobService and, when the service hands itself back through the messenger, schedules
    /// its periodic job.
    /// </summary>
    public class JobScheduler
    {
        private const string Tag = "MusicCastSchedulerJobs";
        private const int JobId = 1;
        /// <summary>
        /// Android's minimum period for a periodic job, 15 minutes.
        /// </summary>
        private const long PeriodMillis = 15 * 60 * 1000;

        private readonly Context _context;
        private readonly Messenger _messenger;

        public JobScheduler(Context context)
        {
            _context = context;
            // The messenger is made once in the constructor, so every start of the service carries
            // the same one, and each reply reaches OnMessage through ServiceHandler.
            _messenger = new Messenger(new ServiceHandler(this));
        }

        public void InitJobService()
        {
            var intent = new Intent(_context, typeof(MCJobService));
            // The extra key "messenger" must be the one the service reads.
            intent.PutExtra("messenger", _messenger);
            _context.StartService(intent);
        }

        public void OnReceivedStartJob(JobParameters p)
        {
            Log.Info(Tag, "Job started: " + p.JobId);
        }

        public void OnReceivedStopJob()
        {
            Log.Info(Tag, "Job stopped");
        }

        private void OnMessage(Message msg)
        {
            // Values of What other than 1 and 2 fall through and are ignored.
            switch (msg.What)
            {
                case 1:
                    // The service object itself, sent from OnStartCommand.
                    var service = (MCJobService)msg.Obj;
                    service.setUiCallback(this);
                    // The callback is set before the job is scheduled.
                    service.ScheduleJob(CreateJobInfo());
                    break;
                case 2:
                    Log.Info(Tag, "Actions sent");
                    break;
            }
        }

        private JobInfo CreateJobInfo()
        {
            var component = new ComponentName(_context, Java.Lang.Class.FromType(typeof(MCJobService)));
            // Each built job uses the fixed ID 1 and a period of 15 × 60 × 1000 = 900000 ms.
            return new JobInfo.Builder(JobId, component)
                .SetPeriodic(PeriodMillis)
                .Build();
        }

        /// <summary>
        /// Exists only to forward each message to the owner's private OnMessage.
        /// </summary>
        private class ServiceHandler : Handler
        {
            private readonly JobScheduler _owner;

            public ServiceHandler(JobScheduler owner)
            {
                _owner = owner;
            }

            public override void HandleMessage(Message msg)
            {
                _owner.OnMessage(msg);
            }
        }
    }
}
