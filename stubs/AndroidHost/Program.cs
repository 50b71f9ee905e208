// Stands in for what an Android phone does for the Lite app, and no more. With no argument the user
// taps the app's icon: its MainLauncher activity starts. With "boot" the phone has just started:
// BOOT_COMPLETED goes to the app's receivers. Runs until Ctrl+C or SIGTERM,
// when the user leaves the activity (OnPause, OnStop) before the process ends.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Android;
using Android.App;
using Android.Content;

if (args.Length > 1 || (args.Length == 1 && args[0] != "boot"))
{
    Console.Error.WriteLine("usage: AndroidHost [boot]");
    return 2;
}
var app = typeof(MusicCastScheduler.Droid.Base.MainActivity_Lite).Assembly;
using var stop = new CancellationTokenSource();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Cancel(); });
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Cancel(); });

Activity activity = null;
if (args.Length == 1)
{
    Console.WriteLine("Host: the phone has booted; delivering BOOT_COMPLETED");
    await AndroidSystem.SendBroadcast(app, Intent.ActionBootCompleted);
}
else
{
    Console.WriteLine("Host: the user taps the app's icon; launching its activity");
    activity = await AndroidSystem.LaunchMainActivity(app);
}
Console.WriteLine($"Host: {AndroidSystem.PackageName} is running; Ctrl+C to stop");
stop.Token.WaitHandle.WaitOne();
if (activity != null)
{
    Console.WriteLine("Host: the user leaves the activity");
    await AndroidSystem.StopActivity(activity);
}
Console.WriteLine("Host: stopped");
return 0;
