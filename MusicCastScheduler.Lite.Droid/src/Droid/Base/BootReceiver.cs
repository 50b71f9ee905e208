using Android.App;
using Android.Content;
using Android.Util;

namespace MusicCastScheduler.Droid.Base
{
    /// <summary>
    /// Runs after normal boot, after a locked (direct boot) boot, and on the vendor quick-boot
    /// action.
    /// </summary>
    [BroadcastReceiver(Enabled = true, DirectBootAware = true,
    Permission = "RECEIVE_BOOT_COMPLETED", Exported = true)]
    [IntentFilter(new string[] { Intent.ActionBootCompleted, Intent.ActionLockedBootCompleted, "android.intent.action.QUICKBOOT_POWERON" }, Priority = 1000)]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Log.Info("MusicCastScheduler", "BroadcastReceiver.OnReceive");

            // Exceptions are logged and not rethrown, so a failure here never crashes the
            // receiver.
            try
            {
                // Settings must be loaded first because the job check below reads them.
                MusicCastScheduler.App.LoadAllSettings();

                var mainActivity = new Intent(context, typeof(MainActivity_Lite));
                mainActivity.AddCategory(Intent.CategoryHome);
                mainActivity.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(mainActivity);

                // The receiver can run without the activity being created, so the shared hooks are
                // set here too.
                MainActivity_Lite.EnsureInit(context);

                if (MusicCastScheduler.App.JobServiceEnabled && !MusicCastScheduler.App.JobServiceEverStarted)
                {
                    // The flag is set before starting, so the job is initialized at most once.
                    MusicCastScheduler.App.JobServiceEverStarted = true;
                    MainActivity.GetJobScheduler(context).InitJobService();
                }

                Log.Info("MusicCastScheduler", "BroadcastReceiver.OnReceive JobServiceCreated");
                Log.Info("MusicCastScheduler", "BroadcastReceiver.OnReceive Completed");
            }
            catch (System.Exception ex)
            {
                App.LogException(ex);
            }
        }
    }
}
