/*
 * Drives the app end to end. One test launches the Lite app in this process and checks the pages
 * and speakers it shows, and two tests boot a separate host process and read what it prints.
 * BootPhone saves the settings and communication status before starting the host, because that
 * process can only see what is in storage. It then collects the host's output until the expected
 * line appears. The boot tests reset TestSpeakers first and compare only the commands sent after
 * the request count they read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MusicCastScheduler;
using MusicCastScheduler.Lite;
using MusicCastScheduler.Models;
using MusicCastScheduler.Views;
using Xunit;

public class AndroidAppTests : AppTest
{
    [Fact]
    public async Task LaunchingTheLiteAppListsTheSpeakersAndOffersSettings()
    {
        var main = await LaunchApp();

        Assert.IsType<LiteFunctions>(App.VersionFunctions);
        var stack = main.Detail.Navigation.NavigationStack;
        // The three pages are stacked in this order, with the device list at index 0, which the
        // next line reads.
        Assert.Equal(new[] { typeof(DeviceListPage), typeof(SettingsPage), typeof(SchedulePage) }, stack.Select(p => p.GetType()));
        var items = ((DeviceListPage)stack[0]).viewModel.Items.ToList();
        Assert.Contains(items, i => i.ID == "Living Room" && i.Online);
        Assert.Contains(items, i => i.ID == "Kitchen" && i.Online);
        Assert.True(AlertShown("Welcome to MusicCast Scheduler Lite"));
        Assert.True(AlertShown("been found and a Default Schedule has been set up"));
    }

    /// <summary>
    /// Boots the phone with the settings saved, in a process of its own as the host starts it, and
    /// returns what it printed once it printed doneWhen, and waited a while longer.
    /// </summary>
    static async Task<string> BootPhone(Settings settings, string doneWhen, int secondsMore = 0)
    {
        // Kitchen's last contact is set ten minutes back and saved along with the settings, since
        // the host is another process and reads both from storage; it inherits this process's
        // environment, so it reads the same preference folder.
        App.CommunicationStatus.SetLastDate("Kitchen", DateTime.Now.AddMinutes(-10));
        new PersistenceService().SaveCommunicationStatus(App.CommunicationStatus);
        new PersistenceService().SaveSettings(settings);
        var output = new StringBuilder();
        // Reads under the same lock the handler writes under, because OutputDataReceived runs on
        // another thread while this method polls.
        string Output()
        {
            lock (output)
                return output.ToString();
        }
        using var host = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll")}\" boot") { RedirectStandardOutput = true });
        host.OutputDataReceived += (sender, e) =>
        {
            lock (output)
                output.AppendLine(e.Data);
        };
        host.BeginOutputReadLine();
        try
        {
            // Polls every 200 ms; after 90 seconds without doneWhen it throws with all output so
            // far as the message, and the finally block still stops the host.
            for (var end = DateTime.Now.AddSeconds(90); !Output().Contains(doneWhen); await Task.Delay(200))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException(Output());
            }
            await Task.Delay(secondsMore * 1000);
        }
        finally
        {
            // Kill(true) ends the host's whole process tree, so nothing it started keeps running
            // after the test.
            host.Kill(true);
        }
        return Output();
    }

    [Fact]
    public async Task AfterBootTheJobSendsTheDuePatternAndNotifies()
    {
        TestSpeakers.Reset();
        var settings = new Settings { NofityUserUponActions = true };
        settings.Schedules.Add(ScheduleFor("Wake", DateTime.Now.AddMinutes(-2).TimeOfDay, Days.Week(), new[] { "Kitchen" }, MCActionKind.PowerOn, MCActionKind.SetVolume_25));
        var before = TestSpeakers.Kitchen.Requests.Count;

        // Returns once the host prints that its first job has finished, so the speaker commands
        // checked next have already been sent.
        var output = await BootPhone(settings, "job 1 finished");

        Assert.Equal(new[] { "main/setPower?power=on", "main/setVolume?volume=25" }, TestSpeakers.Kitchen.Commands(before));
        Assert.Matches(@"Notification \d+: Kitchen .* \| PowerOn", output);
        Assert.Contains("Forms: MainPage appears", output);
    }

    [Fact]
    public async Task AfterBootWithSchedulingDisabledTheJobSendsNothing()
    {
        TestSpeakers.Reset();
        var settings = new Settings { Enabled = false };
        settings.Schedules.Add(ScheduleFor("Wake", DateTime.Now.AddMinutes(-2).TimeOfDay, Days.Week(), new[] { "Kitchen" }, MCActionKind.PowerOn));
        var before = TestSpeakers.Kitchen.Requests.Count;

        // The host has no finish line to wait for here, so after the job starts, 15 more seconds
        // give a job that would send time to reach the speaker before the host is killed.
        var output = await BootPhone(settings, "on start job", 15);

        Assert.Empty(TestSpeakers.Kitchen.Commands(before));
        Assert.DoesNotContain("job 1 finished", output);
    }
}
