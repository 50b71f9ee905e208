using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android;
using Xamarin.Forms.Internals;
using MusicCastScheduler;
using MusicCastScheduler.Droid.Base;
using MusicCastScheduler.Droid.Base.Services;
using MusicCastScheduler.Models;
using MusicCastScheduler.Views;
using Xamarin.Forms;
using Xunit;

// The app keeps its state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Joins the app as the program does (the platform and the Lite hooks as MainActivity sets them,
/// the services as MCJobService does), on the Android stand-in, with fresh saved preferences and
/// settings for each test.
/// </summary>
public abstract class AppTest
{
    protected static readonly Assembly LiteApp = typeof(MainActivity_Lite).Assembly;

    /// <summary>
    /// Title and message of every alert the app shows, oldest first.
    /// </summary>
    protected static readonly List<string> Alerts = new List<string>();

    static AppTest()
    {
        MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) =>
        {
            lock (Alerts)
                Alerts.Add(alert.Title + ": " + alert.Message);
        });
    }

    protected AppTest()
    {
        Environment.SetEnvironmentVariable("PREFERENCES_DIR", NewFolder());
        Environment.SetEnvironmentVariable("WIFI_SSID", "TestNet");
        AndroidSystem.Start(LiteApp);
        Xamarin.Forms.Forms.Init(Android.App.Application.Context, null);
        MainActivity_Lite.EnsureInit(Android.App.Application.Context);
        ServiceFactory.Current.EnsureInit(new WifiService(), new BatteryMgrService());
        App.Settings = new Settings();
        App.CommunicationStatus = new CommunicationStatus();
        App.KnownDevices = new KnownDevices();
    }

    static Task<MainPage> launched;

    /// <summary>
    /// The app launched once per test run, as when the user taps its icon, after its start has
    /// settled: the first-find introduction has led through Settings to the default schedule.
    /// </summary>
    protected static Task<MainPage> LaunchApp()
    {
        return launched ??= Launch();
    }

    static async Task<MainPage> Launch()
    {
        TestSpeakers.Reset();
        await AndroidSystem.LaunchMainActivity(LiteApp);
        var main = (MainPage)Xamarin.Forms.Application.Current.MainPage;
        await WaitFor(() => main.Detail.Navigation.NavigationStack.Last() is SchedulePage && AlertShown("This is the Schedule page"));
        return main;
    }

    protected static string NewFolder()
    {
        return Path.Combine(Path.GetTempPath(), "mcs-tests", Guid.NewGuid().ToString("N"));
    }

    /// <summary>
    /// Whether an alert holding the text was shown, counting from alert number since.
    /// </summary>
    protected static bool AlertShown(string text, int since = 0)
    {
        lock (Alerts)
            return Alerts.Skip(since).Any(a => a.Contains(text));
    }

    /// <summary>
    /// Waits until the condition, read on the main thread, holds.
    /// </summary>
    public static async Task WaitFor(Func<bool> condition, int seconds = 60)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); !await AndroidSystem.RunOnMainThread(condition); await Task.Delay(100))
        {
            if (DateTime.Now > end)
                throw new TimeoutException("condition not met in " + seconds + " s");
        }
    }

    /// <summary>
    /// A schedule on the test's Wi-Fi network for the devices, with one pattern.
    /// </summary>
    protected static Schedule ScheduleFor(string name, TimeSpan time, Days days, string[] devices, params MCActionKind[] actions)
    {
        var schedule = new Schedule { Name = name, WifiNetworkID = "TestNet" };
        schedule.DeviceIDs.AddRange(devices);
        schedule.WeeklyPatterns.Add(new WeeklyActionPattern(days, time, actions.ToList()));
        return schedule;
    }
}
