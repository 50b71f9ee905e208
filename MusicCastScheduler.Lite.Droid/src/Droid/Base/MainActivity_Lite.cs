using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using Xamarin.Forms;
using Android.Util;
using MusicCastScheduler.Lite;
using MusicCastScheduler;
using System.Net.NetworkInformation;
using Android.App.Job;
using MusicCastScheduler.Droid.Base;
using Android.Content;
using MusicCastScheduler.Droid.Base.Services;
using Android.Provider;

namespace MusicCastScheduler.Droid.Base
{
    [Activity(Label = "MusicCast Scheduler Lite", Icon = "@mipmap/icon", Theme = "@style/MainTheme2", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity_Lite : MainActivity
    {
        /// <summary>
        /// Hooks are set at construction, before the base activity runs any lifecycle code.
        /// </summary>
        public MainActivity_Lite()
            : base()
        {
            EnsureInit(this);
        }

        public static void EnsureInit(Context context)
        {
            App.LogException = LogException;
            // ??= keeps the first instance; its notification factory uses the application context,
            // which outlives the receiver or activity of the first call.
            App.VersionFunctions ??= new LiteFunctions(() => new UserNotifications(context.ApplicationContext));
        }

        /// <summary>
        /// Routes the base class's initialization through the same idempotent setup.
        /// </summary>
        protected override void Init(Context context)
        {
            EnsureInit(context);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // A new AdService is created on every OnCreate, built on the application context, and
            // assigned before base.OnCreate runs.
            LiteFunctions.AdService = new AdService(this.ApplicationContext);

            base.OnCreate(savedInstanceState);
        } // void OnCreate(Bundle savedInstanceState)
    }
}
