using Android.Content;
using Android.OS;
using MusicCastScheduler.Models;

namespace MusicCastScheduler.Droid.Base.Services
{
    public class BatteryMgrService : IBatteryMgrService
    {
        public bool CheckIsIgnoringBatteryOptimizations()
        {
            var context = Android.App.Application.Context;
            var power = (PowerManager)context.GetSystemService(Context.PowerService);
            return power.IsIgnoringBatteryOptimizations(context.PackageName);
        }

        /// <summary>
        /// Opens the system's request to exempt this app; it starts from the application context,
        /// so it needs a new task.
        /// </summary>
        public void StartSetting()
        {
            var context = Android.App.Application.Context;
            var intent = new Intent(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations,
                Android.Net.Uri.Parse("package:" + context.PackageName));
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}
