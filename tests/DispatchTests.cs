using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MusicCastScheduler;
using MusicCastScheduler.Models;
using MusicCastScheduler.Services;
using MusicCastScheduler.ViewModels;
using Android;
using Xunit;

public class DispatchTests : AppTest
{
    /// <summary>
    /// The store's device list is a static field, as the search test's reflection shows, so every
    /// test here works on the same list.
    /// </summary>
    readonly MusicCastDeviceStore store = ServiceFactory.Current.GetMusicCastDeviceStore();

    /// <summary>
    /// xUnit builds a new instance for each test, so the speakers are reset before every test in
    /// this class.
    /// </summary>
    public DispatchTests()
    {
        TestSpeakers.Reset();
    }

    /// <summary>
    /// Sends a single pattern to one device and returns the commands tried, or null when the device
    /// does not answer, as the Bathroom test shows.
    /// </summary>
    Task<List<MCSendCommand>> Send(string deviceID, WeeklyActionPattern pattern)
    {
        return new ActionDispatchService(App.VersionFunctions.UserNotifications).SendPatternsToDevice(deviceID, store, new List<WeeklyActionPattern> { pattern });
    }

    /// <summary>
    /// A pattern for every day at 00:00, with the actions in the order given.
    /// </summary>
    static WeeklyActionPattern Pattern(params MCActionKind[] actions)
    {
        return new WeeklyActionPattern(Days.Week(), TimeSpan.Zero, actions.ToList());
    }

    [Fact]
    public async Task APatternSetsPowerInputVolumeAndPresetByNameInOrder()
    {
        var kitchen = TestSpeakers.Kitchen;
        var pattern = Pattern(MCActionKind.NetworkUsbSetPresetByName, MCActionKind.SetVolume_05, MCActionKind.Input_Spotify, MCActionKind.PowerOn);
        pattern.PresetSelected = "Jazz FM";
        var before = kitchen.Requests.Count;

        var sent = await Send("Kitchen", pattern);

        // The actions were listed in reverse, so the send puts them in this order: power, input,
        // volume, then preset.
        Assert.Equal(new[] { MCActionKind.PowerOn, MCActionKind.Input_Spotify, MCActionKind.SetVolume_05, MCActionKind.NetworkUsbSetPresetByName }, sent.Select(c => c.Kind));
        Assert.All(sent, c => Assert.Equal(0, c.ResponseCode));
        // SetVolume_05 becomes volume=5, and the name Jazz FM becomes Kitchen's preset number 3.
        Assert.Equal(new[] { "main/setPower?power=on", "main/setInput?input=spotify", "main/setVolume?volume=5", "netusb/recallPreset?zone=main&num=3" }, kitchen.Commands(before));
        Assert.Equal(("on", 5, "Jazz FM", "play"), (kitchen.Power, kitchen.Volume, kitchen.Artist, kitchen.Playback));
        // An answered send updates the device's last contact, which otherwise stays at
        // DateTime.MinValue, as the Bathroom test shows.
        Assert.NotEqual(DateTime.MinValue, App.CommunicationStatus.GetLastDate("Kitchen"));
    }

    [Fact]
    public async Task APresetNameTheSpeakerLacksStopsTheSend()
    {
        var pattern = Pattern(MCActionKind.PowerOn, MCActionKind.NetworkUsbSetPresetByName, MCActionKind.Standby);
        pattern.PresetSelected = "Morning Mix";
        var before = TestSpeakers.LivingRoom.Requests.Count;

        var sent = await Send("Living Room", pattern);

        // The preset step is kept with response code -1 and the send stops there: Standby is never
        // tried and the speaker gets only the power command.
        Assert.Equal(new[] { MCActionKind.PowerOn, MCActionKind.NetworkUsbSetPresetByName }, sent.Select(c => c.Kind));
        Assert.Equal(-1, sent[1].ResponseCode);
        Assert.Equal(new[] { "main/setPower?power=on" }, TestSpeakers.LivingRoom.Commands(before));
    }

    [Fact]
    public async Task NothingIsSentToASpeakerAlreadyOnWhenThePatternAsksSo()
    {
        TestSpeakers.LivingRoom.Power = "on";
        var before = TestSpeakers.LivingRoom.Requests.Count;

        // IfNotAlreadyPoweredOn drops the whole pattern for a speaker that is already on. No
        // command is tried, and its input stays net_radio rather than becoming spotify.
        var sent = await Send("Living Room", Pattern(MCActionKind.IfNotAlreadyPoweredOn, MCActionKind.PowerOn, MCActionKind.Input_Spotify));

        Assert.Empty(sent);
        Assert.Empty(TestSpeakers.LivingRoom.Commands(before));
        Assert.Equal("net_radio", TestSpeakers.LivingRoom.Input);
    }

    [Fact]
    public async Task ASpeakerThatDoesNotAnswerIsUnavailable()
    {
        var sent = await Send("Bathroom", Pattern(MCActionKind.PowerOn));

        Assert.Null(sent);
        // A device that never answered keeps DateTime.MinValue as its last contact.
        Assert.Equal(DateTime.MinValue, App.CommunicationStatus.GetLastDate("Bathroom"));
    }

    [Fact]
    public async Task ASearchFindsBothSpeakersAndKeepsARememberedOneOffline()
    {
        // A store that holds no device, as at app start. The list is emptied rather than dropped, so
        // a search still running from an earlier test keeps a list to count.
        ((ThreadSafeListWithLock<MusicCastDevice>)typeof(MusicCastDeviceStore).GetField("_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))?.Clear();
        // Bedroom was remembered two days ago, but nothing answers at 127.0.0.4.
        App.KnownDevices.Items.Add(new KnownDevice { Name = "Bedroom", IP = "127.0.0.4", ModelName = "WX-021", Seen = DateTime.Now.AddDays(-2) });

        var devices = (await store.GetItemsAsync(true, true)).ToList();

        // The answering speakers are online and the remembered one is listed offline, with its
        // model taken from what was remembered.
        Assert.Equal(new[] { "Bedroom:False", "Kitchen:True", "Living Room:True" }, devices.Select(d => d.ID + ":" + d.Online).OrderBy(t => t));
        Assert.Equal("WX-021", devices.Single(d => d.ID == "Bedroom").DeviceInfo.model_name);
        // The search adds the answering speakers to the known devices with their addresses.
        Assert.Equal(new[] { "Bedroom@127.0.0.4", "Kitchen@127.0.0.3", "Living Room@127.0.0.2" }, App.KnownDevices.Items.Select(d => d.Name + "@" + d.IP).OrderBy(t => t));
        // With both arguments false, the offline Bedroom is left out.
        Assert.DoesNotContain(await store.GetItemsAsync(false, false), d => d.ID == "Bedroom");
    }

    [Fact]
    public async Task PlaySameAsGivesTheSecondSpeakerTheFirstOnesInputPresetAndVolume()
    {
        var livingRoom = TestSpeakers.LivingRoom;
        livingRoom.Volume = 7;
        // Recalls Living Room's preset 2 straight through its device service, so it plays what the
        // copy should reproduce.
        await new MusicCastDeviceService(livingRoom.Address).SendAsync(string.Format(MusicCastDeviceService.RecallPreset_ZoneNum, "main", 2));
        // The source is in standby: it is powered on, then read.
        livingRoom.Power = "standby";
        await store.GetItemsAsync(false, true);
        await store.RefreshItems(true);
        var devices = (await store.GetItemsAsync(false, true)).ToList();
        var status = new List<string>();
        var before = TestSpeakers.Kitchen.Requests.Count;

        // Copies from Living Room to Kitchen; the last argument collects the status lines.
        await new ImmitationService().PlaySameAs(DeviceViewModel.From(devices.Single(d => d.ID == "Living Room")), DeviceViewModel.From(devices.Single(d => d.ID == "Kitchen")), true, status.Add);

        Assert.Contains(status, s => s.StartsWith("Send to Kitchen"));
        var kitchen = TestSpeakers.Kitchen;
        // The source, which was in standby, ends powered on. Kitchen plays Jazz FM as its own
        // preset 3, not Living Room's number 2, so the preset goes across by name.
        Assert.Equal(("on", "on", "net_radio", "Jazz FM", 5), (livingRoom.Power, kitchen.Power, kitchen.Input, kitchen.Artist, kitchen.Volume));
        Assert.Equal(new[] { "main/setPower?power=on", "main/setInput?input=net_radio", "main/setVolume?volume=5", "netusb/recallPreset?zone=main&num=3" }, kitchen.Commands(before));
    }

    [Fact]
    public async Task TheJobSendsTheDuePatternsOfEnabledSchedulesOnThisWifiOnce()
    {
        var now = DateTime.Now;
        var due = now.AddMinutes(-2).TimeOfDay;
        var devices = new[] { "Kitchen", "Living Room" };
        // Both speakers were last reached an hour ago.
        App.CommunicationStatus.SetLastDate("Kitchen", now.AddMinutes(-60));
        App.CommunicationStatus.SetLastDate("Living Room", now.AddMinutes(-60));
        var sent = ScheduleFor("Sent", due, Days.Week(), new[] { "Kitchen" }, MCActionKind.PowerOn, MCActionKind.Input_Spotify);
        sent.WeeklyPatterns.Add(new WeeklyActionPattern(Days.Week(), now.AddMinutes(-40).TimeOfDay, new List<MCActionKind> { MCActionKind.SetMuteOn }));
        sent.WeeklyPatterns.Add(new WeeklyActionPattern(Days.Week(), now.AddMinutes(3).TimeOfDay, new List<MCActionKind> { MCActionKind.SetVolume_35 }));
        // Leaves out the weekday of the due time, not of now: at 00:01, due is 23:59 of the day
        // before, and that day is the one removed.
        sent.WeeklyPatterns.Add(new WeeklyActionPattern(Days.Week().Except(now.AddMinutes(-2).DayOfWeek), due, new List<MCActionKind> { MCActionKind.SetVolume_40 }));
        // Other Wi-Fi and Disabled both name both speakers, so an empty command list for Living
        // Room shows that neither schedule was sent.
        var otherWifi = ScheduleFor("Other Wi-Fi", due, Days.Week(), devices, MCActionKind.SetMuteOn);
        otherWifi.WifiNetworkID = "Neighbour";
        var disabled = ScheduleFor("Disabled", due, Days.Week(), devices, MCActionKind.Standby);
        disabled.Enabled = false;
        App.Settings.Schedules.AddRange(new[] { sent, otherWifi, disabled });
        var before = (TestSpeakers.Kitchen.Requests.Count, TestSpeakers.LivingRoom.Requests.Count);

        // Runs twice: since each command reaches Kitchen once, a pattern already sent is not sent
        // again.
        await new ActionDispatchService(App.VersionFunctions.UserNotifications).SendActionsToDevices();
        await new ActionDispatchService(App.VersionFunctions.UserNotifications).SendActionsToDevices();

        // Only the pattern due two minutes ago reaches Kitchen. The patterns due in three minutes,
        // for other days and forty minutes back are not sent, and neither are the mute and standby
        // of the other two schedules.
        Assert.Equal(new[] { "main/setPower?power=on", "main/setInput?input=spotify" }, TestSpeakers.Kitchen.Commands(before.Item1));
        Assert.Empty(TestSpeakers.LivingRoom.Commands(before.Item2));
        Assert.True(App.CommunicationStatus.GetLastDate("Kitchen") > now);
        // The new last contact is also saved, as a fresh PersistenceService reads it back.
        Assert.True(new PersistenceService().LoadCommunicationStatus().GetLastDate("Kitchen") > now);
    }

    [Fact]
    public async Task DiagnosisFindsNoProblemsAndLeavesTheSpeakerAsItWas()
    {
        // In standby: whether a speaker was on is read from a status query that runs on its own
        // timer, so only a speaker in standby gives the same commands however late that reply is.
        await store.GetItemsAsync(false, true);
        var before = TestSpeakers.LivingRoom.Requests.Count;
        var result = new DiagnosticsViewModel();
        var ended = new TaskCompletionSource<bool>();

        // Diagnose is started on the main thread and reports its end only through the callback,
        // which completes ended.
        await AndroidSystem.RunOnMainThread(() => new DiagnosticsService().Diagnose("Living Room", "127.0.0.2", result, () => ended.SetResult(true)));
        // WaitAsync throws TimeoutException after 60 seconds if the callback never runs.
        await ended.Task.WaitAsync(TimeSpan.FromSeconds(60));

        Assert.Equal(0, result.ProblemCount);
        Assert.Contains(result.Diagnosis, l => l.Text == "Detected Problems: None");
        Assert.Contains(result.Progress, l => l.Text == "Communication Completion: 100%");
        // These are the values after each '=' in turn: power on, mute on, mute off, standby, so
        // the speaker is put back in standby and unmuted.
        Assert.Equal(new[] { "on", "true", "false", "standby" }, TestSpeakers.LivingRoom.Commands(before).Select(c => c.Substring(c.IndexOf('=') + 1)));
        Assert.Equal(("standby", false), (TestSpeakers.LivingRoom.Power, TestSpeakers.LivingRoom.Mute));
    }

    [Fact]
    public async Task DiagnosingASpeakerThatDoesNotAnswerEndsWithItsProblemsCounted()
    {
        var result = new DiagnosticsViewModel();
        var ended = new TaskCompletionSource<bool>();

        await AndroidSystem.RunOnMainThread(() => new DiagnosticsService().Diagnose("Bedroom", "127.0.0.4", result, () => ended.SetResult(true)));
        await ended.Task.WaitAsync(TimeSpan.FromSeconds(60));

        Assert.Equal(5, result.ProblemCount);
        Assert.Contains(result.Diagnosis, l => l.Text == "Could Not Power On");
        Assert.Contains(result.Progress, l => l.Text == "Communication Completion: 0%");
    }
}
