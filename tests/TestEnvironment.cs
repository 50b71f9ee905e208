using System;
using System.IO;
using MusicCastScheduler;
using MusicCastScheduler.Lite;
using MusicCastScheduler.Models;
using Xunit;

// The app keeps its state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test class fresh saved preferences and settings, and the Lite edition's functions.
/// </summary>
public abstract class AppTest
{
    protected AppTest()
    {
        Environment.SetEnvironmentVariable("PREFERENCES_DIR", Path.Combine(Path.GetTempPath(), "mcs-tests", Guid.NewGuid().ToString("N")));
        App.Settings = new Settings();
        App.CommunicationStatus = new CommunicationStatus();
        App.KnownDevices = new KnownDevices();
        App.LogException = e => Console.WriteLine(e);
        App.VersionFunctions ??= new LiteFunctions(() => new TempNotifications());
    }
}

class TempNotifications : IUserNotifications
{
    public void ShowNotification(string title, string message) { }
}
