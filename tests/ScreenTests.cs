using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using MusicCastScheduler;
using MusicCastScheduler.Models;
using MusicCastScheduler.ViewModels;
using MusicCastScheduler.Views;
using Xamarin.Forms;
using Xunit;

/// <summary>
/// The screens of the launched app, driven as a user's taps would drive them.
/// </summary>
public class ScreenTests : AppTest
{
    /// <summary>
    /// Alerts is static and never cleared, so this count taken at construction lets AlertShown skip
    /// every alert raised by earlier tests.
    /// </summary>
    readonly int firstAlert = Alerts.Count;
    /// <summary>
    /// Set only by OpenDevices; OpenSettings, OpenSchedule and the Shown waits all read it, so it
    /// is null until a device list has been opened.
    /// </summary>
    NavigationPage devices;

    public ScreenTests()
    {
        // The first touch of TestSpeakers runs its static constructor, which starts both speakers
        // and the SSDP responder; Reset then returns them to standby, net radio, volume 20.
        TestSpeakers.Reset();
    }

    /// <summary>
    /// The launched app with the settings of a user who has seen the introductions.
    /// </summary>
    static async Task<Settings> Returning(params Schedule[] schedules)
    {
        // The launch must come first: the first launch runs the introduction, and only then are
        // its settings replaced.
        await LaunchApp();
        // A new Settings object replaces whatever the launch or an earlier test left behind, with
        // all three introduction flags already set.
        App.Settings = new Settings { IntroShown01 = true, IntroShown02 = true, IntroShown03 = true };
        App.Settings.Schedules.AddRange(schedules);
        // Returns the very instance now in App.Settings, so a test can later check with
        // Assert.Same that it was not swapped.
        return App.Settings;
    }

    /// <summary>
    /// Setting properties of views has to happen on the main thread, so every such assignment in
    /// these tests goes through this helper.
    /// </summary>
    static Task OnMain(Action action)
    {
        return AndroidSystem.RunOnMainThread(action);
    }

    async Task<T> OpenFromMenu<T>(MenuItemType item) where T : Page
    {
        var main = await LaunchApp();
        // The menu entry is passed as its integer value, which is the form NavigateFromMenu takes
        // here.
        await AndroidSystem.RunOnMainThread(() => main.NavigateFromMenu((int)item));
        // Returns the detail's root page rather than its top page, so any pages pushed over it
        // stay where they are; a wrong T fails with a cast exception.
        return (T)((NavigationPage)main.Detail).RootPage;
    }

    /// <summary>
    /// The device list with nothing over it.
    /// </summary>
    async Task<DeviceListPage> OpenDevices()
    {
        var list = await OpenFromMenu<DeviceListPage>(MenuItemType.Devices);
        // The list's parent is the detail NavigationPage, which the later Shown waits watch.
        devices = (NavigationPage)list.Parent;
        // The shared app may still have Settings or Schedule pages pushed from the launch or a
        // previous test, so the stack is emptied down to the list.
        await AndroidSystem.RunOnMainThread(() => devices.PopToRootAsync());
        return list;
    }

    async Task<SettingsPage> OpenSettings()
    {
        await Ui.Tap(await OpenDevices(), "Settings");
        return await Ui.Shown<SettingsPage>(devices);
    }

    async Task<SchedulePage> OpenSchedule(SettingsPage settings, int index)
    {
        var viewModel = (SettingsViewModel)settings.BindingContext;
        // Taps the item view that the list's template builds for this schedule entry, then waits
        // for the schedule page to be on top with its view model bound.
        await Ui.TapItem(settings.FindByName<CollectionView>("ItemsCollectionView"), viewModel.Schedules[index]);
        return await Ui.Shown<SchedulePage>(devices);
    }

    [Fact]
    public async Task EachMenuEntryOpensItsPage()
    {
        await Returning();
        var main = await LaunchApp();
        var menu = ((MenuPage)main.Master).FindByName<ListView>("ListViewMenu");
        var entries = ((IEnumerable<string>)menu.ItemsSource).ToList();
        Assert.Equal(new[] { "Devices", "Settings", "Action Log", "Tests", "About", "Tools", "Error Log" }, entries);

        var pages = new[] { typeof(DeviceListPage), typeof(SettingsPage), typeof(ActionLogPage), typeof(TestPage), typeof(AboutPage), typeof(ToolsPage), typeof(ErrorLogPage) };
        // Zip pairs each entry with the page at the same position. Reversing the pairs makes the
        // last selection Devices, so the app ends on its usual page.
        foreach (var (entry, page) in entries.Zip(pages).Reverse())
        {
            await OnMain(() => menu.SelectedItem = entry);
            // Each wait also requires the detail to be platform-enabled, so the next selection is
            // not made while the previous page is still being set up.
            await WaitFor(() => ((NavigationPage)main.Detail).RootPage.GetType() == page && main.Detail.IsPlatformEnabled);
        }
        var about = await OpenFromMenu<AboutPage>(MenuItemType.About);
        Assert.Equal("Version 1.58", Ui.Find<Label>(about).Text);
    }

    [Fact]
    public async Task AScheduleAddedWithAPatternIsKeptOnSave()
    {
        // The existing schedule has no devices; the added one becomes the second entry, whose
        // default name is asserted below as "Schedule 02".
        await Returning(ScheduleFor("Evenings", new TimeSpan(21, 0, 0), Days.WeekDays(), new string[0], MCActionKind.Standby));
        var settings = await OpenSettings();

        await Ui.Tap(settings, "Add Schedule");
        var schedule = await Ui.Shown<SchedulePage>(devices);
        var scheduleViewModel = (ScheduleViewModel)schedule.BindingContext;
        await Ui.CheckItem(schedule.FindByName<CollectionView>("DevicesCollectionView"), scheduleViewModel.Devices.Single(d => d.ID == "Kitchen"));
        await Ui.Tap(schedule, "Add Pattern");
        var pattern = await Ui.Shown<WeeklyPatternPage>(devices);
        var patternViewModel = (WeeklyPatternViewModel)pattern.BindingContext;
        await OnMain(() => Ui.Find<TimePicker>(pattern).Time = new TimeSpan(7, 15, 0));
        await Ui.CheckItem(pattern.FindByName<CollectionView>("DaysCollectionView"), patternViewModel.Days.Single(d => d.DayOfWeek == DayOfWeek.Monday));
        await Ui.CheckItem(pattern.FindByName<CollectionView>("ActionsCollectionView"), patternViewModel.Actions.Single(a => a.Kind == MCActionKind.PowerOn));
        await Ui.Tap(pattern, "OK");
        // Shown only waits here; the taps that follow reuse the earlier schedule and settings
        // references, which relies on the same page instances coming back into view.
        await Ui.Shown<SchedulePage>(devices);
        await Ui.Tap(schedule, "OK");
        await Ui.Shown<SettingsPage>(devices);
        await Ui.Tap(settings, "Save");
        // Saving leaves Settings and returns to the device list, which marks the save as finished.
        await WaitFor(() => devices.CurrentPage is DeviceListPage);

        // Checks the in-memory settings and a fresh load from the per-test preferences folder, so
        // the save must have reached storage.
        foreach (var saved in new[] { App.Settings, new PersistenceService().LoadSettings() })
        {
            Assert.Equal(new[] { "Evenings", "Schedule 02" }, saved.Schedules.Select(s => s.Name));
            Assert.Equal(new[] { "Kitchen" }, saved.Schedules[1].DeviceIDs);
            var p = Assert.Single(saved.Schedules[1].WeeklyPatterns);
            // Days are seven flags starting at Sunday: ticking only Monday sets index 1, giving
            // "0100000"; the time is held as "07:15:00".
            Assert.Equal(("07:15:00", "0100000"), (p.TimeOfDaySerialized, p.DaysSerialized));
            Assert.Equal(new[] { MCActionKind.PowerOn }, p.Actions);
        }
    }

    [Fact]
    public async Task LeavingSettingsWithoutSaveKeepsTheOldSettings()
    {
        var old = await Returning(ScheduleFor("Evenings", new TimeSpan(21, 0, 0), Days.WeekDays(), new string[0], MCActionKind.Standby));
        var schedule = await OpenSchedule(await OpenSettings(), 0);

        await OnMain(() => Ui.Find<Entry>(schedule).Text = "Late");
        await Ui.Tap(schedule, "OK");
        await Ui.Shown<SettingsPage>(devices);
        // Leaves Settings by popping it, not by Save, after the schedule edit was accepted with
        // OK.
        await OnMain(() => devices.PopAsync());

        // The same Settings object is still in place with the old name, so the rename lived only
        // in the settings screen's working data.
        Assert.Same(old, App.Settings);
        Assert.Equal("Evenings", App.Settings.Schedules.Single().Name);
    }

    [Fact]
    public async Task TheLiteEditionKeepsOneScheduledSpeaker()
    {
        // Two schedules target different speakers, more than the Lite edition allows.
        await Returning(
            ScheduleFor("Kitchen", new TimeSpan(7, 0, 0), Days.WeekDays(), new[] { "Kitchen" }, MCActionKind.PowerOn),
            ScheduleFor("Lounge", new TimeSpan(8, 0, 0), Days.WeekDays(), new[] { "Living Room" }, MCActionKind.PowerOn));
        var settings = await OpenSettings();
        var viewModel = (SettingsViewModel)settings.BindingContext;

        // Confirming the second schedule triggers the limit check.
        await Ui.Tap(await OpenSchedule(settings, 1), "OK");

        // Counting from firstAlert keeps a limit alert from an earlier test from satisfying this
        // wait.
        await WaitFor(() => AlertShown("can only schedule 1 device", firstAlert));
        foreach (var schedule in viewModel.Schedules)
            Assert.Equal(new[] { "Kitchen" }, schedule.Devices.Where(d => d.Checked).Select(d => d.ID));
    }

    [Fact]
    public async Task CloneAndDeleteChangeTheScheduleList()
    {
        var saved = await Returning(ScheduleFor("Evenings", new TimeSpan(21, 0, 0), Days.WeekDays(), new string[0], MCActionKind.NetworkUsbSetPresetByName));
        // The pattern's preset name is set directly on the model so the test can check that Clone
        // copies it.
        saved.Schedules[0].WeeklyPatterns[0].PresetSelected = "Jazz FM";
        var settings = await OpenSettings();
        var viewModel = (SettingsViewModel)settings.BindingContext;

        await Ui.Tap(await OpenSchedule(settings, 0), "Clone");
        // Clone returns to the settings page and adds a second entry named with " Clone".
        await WaitFor(() => devices.CurrentPage == settings && viewModel.Schedules.Count == 2);
        Assert.Equal(new[] { "Evenings", "Evenings Clone" }, viewModel.Schedules.Select(s => s.Text));
        // The copy starts disabled, while the original stays as it was.
        Assert.False(viewModel.Schedules[1].Enabled);
        Assert.Equal("Jazz FM", viewModel.Schedules[1].Item.WeeklyPatterns.Single().PresetSelected);

        // Index 0 is still the original, so this removes "Evenings" and keeps the copy.
        await Ui.Tap(await OpenSchedule(settings, 0), "Delete");
        await WaitFor(() => devices.CurrentPage == settings && viewModel.Schedules.Count == 1);
        // Checks the underlying settings model, not only the displayed list.
        Assert.Equal(new[] { "Evenings Clone" }, viewModel.Item.Schedules.Select(s => s.Name));
    }

    [Fact]
    public async Task APatternIsEditedWithAPresetByNameAndDeleted()
    {
        await Returning(ScheduleFor("Evenings", new TimeSpan(21, 0, 0), Days.WeekDays(), new[] { "Kitchen" }, MCActionKind.PowerOn));
        var settings = await OpenSettings();
        var schedule = await OpenSchedule(settings, 0);
        var scheduleViewModel = (ScheduleViewModel)schedule.BindingContext;
        var patterns = schedule.FindByName<CollectionView>("WeeklyActionPatternCollectionView");

        await Ui.TapItem(patterns, scheduleViewModel.WeeklyPatterns[0]);
        var pattern = await Ui.Shown<WeeklyPatternPage>(devices);
        var patternViewModel = (WeeklyPatternViewModel)pattern.BindingContext;
        await OnMain(() => Ui.Find<TimePicker>(pattern).Time = new TimeSpan(22, 45, 0));
        // Passing false unticks Friday from the weekday pattern, leaving Monday to Thursday.
        await Ui.CheckItem(pattern.FindByName<CollectionView>("DaysCollectionView"), patternViewModel.Days.Single(d => d.DayOfWeek == DayOfWeek.Friday), false);
        await Ui.CheckItem(pattern.FindByName<CollectionView>("ActionsCollectionView"), patternViewModel.Actions.Single(a => a.Kind == MCActionKind.NetworkUsbSetPresetByName));
        var presets = pattern.FindByName<Picker>("presetPicker");
        // The preset picker's container becomes visible once a preset-by-name action is ticked.
        Assert.True(((StackLayout)presets.Parent).IsVisible);
        // The choices are both speakers' preset names without duplicates; sorting makes the check
        // independent of discovery order.
        Assert.Equal(new[] { "Jazz FM", "Morning Mix", "Radio One" }, presets.ItemsSource.Cast<string>().OrderBy(n => n));
        await OnMain(() => presets.SelectedItem = "Jazz FM");
        await Ui.Tap(pattern, "OK");
        await WaitFor(() => devices.CurrentPage == schedule);

        // The pattern text is the time as four digits, 22:45 giving "2245", followed by the ticked
        // day names.
        Assert.Equal("2245 Monday, Tuesday, Wednesday, Thursday", scheduleViewModel.WeeklyPatterns[0].Text);
        Assert.Equal("Power On, Set Preset By Name", scheduleViewModel.WeeklyPatterns[0].Description);
        Assert.Equal("Jazz FM", scheduleViewModel.Item.WeeklyPatterns[0].PresetSelected);

        await Ui.TapItem(patterns, scheduleViewModel.WeeklyPatterns[0]);
        await Ui.Tap(await Ui.Shown<WeeklyPatternPage>(devices), "Delete");
        await WaitFor(() => devices.CurrentPage == schedule && scheduleViewModel.WeeklyPatterns.Count == 0);
        // Deleting from the pattern page empties both the view model list and the schedule model.
        Assert.Empty(scheduleViewModel.Item.WeeklyPatterns);

        // Back, then the same schedule again: a pattern added there is added once.
        await OnMain(() => devices.PopAsync());
        var again = await OpenSchedule(await Ui.Shown<SettingsPage>(devices), 0);
        // Reopening the same schedule gives the same view model, so a newly added pattern must not
        // be added twice to its model or its list.
        Assert.Same(scheduleViewModel, again.BindingContext);
        await Ui.Tap(again, "Add Pattern");
        await Ui.Tap(await Ui.Shown<WeeklyPatternPage>(devices), "OK");
        await WaitFor(() => devices.CurrentPage == again);
        Assert.Single(scheduleViewModel.Item.WeeklyPatterns);
        Assert.Single(scheduleViewModel.WeeklyPatterns);
    }

    [Fact]
    public async Task TheBatteryCheckAsksToExemptTheAppThenSaysItIsSet()
    {
        AndroidSystem.OptimizeBattery();
        await Returning();
        var battery = ServiceFactory.Current.GetBatteryMgrService();

        var settings = await OpenSettings();
        // The wait ends once the exemption is granted; the request alert must already have
        // appeared by then.
        await WaitFor(() => battery.CheckIsIgnoringBatteryOptimizations());
        Assert.True(AlertShown("Disable Battery Optimization", firstAlert));

        await Ui.Click(settings, "Check Battery Optimization");
        // With the exemption in place, the manual check reports that the setting is correct.
        await WaitFor(() => AlertShown("set correctly to not optimize this app", firstAlert));
    }

    [Fact]
    public async Task TheDevicePageSummarisesTheSchedulesOfTheSpeaker()
    {
        // Only Weekend targets Kitchen; Lounge targets Living Room, so only Weekend may appear in
        // Kitchen's summary.
        await Returning(
            ScheduleFor("Weekend", new TimeSpan(9, 30, 0), Days.WeekEnd(), new[] { "Kitchen" }, MCActionKind.PowerOn, MCActionKind.SetVolume_20),
            ScheduleFor("Lounge", new TimeSpan(8, 0, 0), Days.WeekDays(), new[] { "Living Room" }, MCActionKind.PowerOn));
        var list = await OpenDevices();
        // The list's items are read on the main thread, like every other access to view state.
        var kitchen = await AndroidSystem.RunOnMainThread(() => list.viewModel.Items.Single(i => i.ID == "Kitchen"));

        await Ui.TapItem(list.FindByName<CollectionView>("ItemsCollectionView"), kitchen);
        var device = await Ui.Shown<DevicePage>(devices);
        // On the Lite device page, Schedule Summary is the only visible button.
        Assert.Equal(new[] { "Schedule Summary" }, Ui.FindAll<Button>(device).Where(b => b.IsVisible).Select(b => b.Text));
        await Ui.Click(device, "Schedule Summary");
        var summary = await Ui.Shown<DeviceScheduleSummaryPage>(devices);

        // The weekend pattern lists Sunday before Saturday, which follows the Sunday-first day
        // order.
        Assert.Equal(new[] { "Device ID:Kitchen", "Last controlled:(Never)", "Targeted by these setting schedules:", "Weekend",
            "Scheduled communication for this device:", "", "0930 Sunday, Saturday", "> Power On, Set Volume 20", "", "" },
            ((IEnumerable<FormattedLineViewModel>)summary.FindByName<CollectionView>("DeviceDetailListCollectionView").ItemsSource).Select(l => l.Text));
        Assert.Equal("(Premium Information Not Available in Lite version)", kitchen.DeviceInfoDetails.Single().Text);
    }

    [Fact]
    public async Task ToolsExportAndImportTheSchedules()
    {
        // A fresh empty folder ensures that exactly one file exists after the export; with no
        // picked file, the first Append adds nothing.
        var appData = NewFolder();
        Environment.SetEnvironmentVariable("APP_DATA_DIR", appData);
        Environment.SetEnvironmentVariable("PICKED_FILE", null);
        await Returning(
            ScheduleFor("Mornings", new TimeSpan(7, 0, 0), Days.WeekDays(), new[] { "Kitchen" }, MCActionKind.PowerOn),
            ScheduleFor("Evenings", new TimeSpan(23, 0, 0), Days.Week(), new[] { "Kitchen" }, MCActionKind.Standby));
        var tools = await OpenFromMenu<ToolsPage>(MenuItemType.Tools);

        await Ui.Click(tools, "Import Schedules - Append");
        Assert.Equal(2, App.Settings.Schedules.Count);

        await Ui.Click(tools, "Export Schedules");
        var exported = Directory.GetFiles(appData).Single();
        Environment.SetEnvironmentVariable("PICKED_FILE", exported);
        await Ui.Click(tools, "Import Schedules - Append");
        // Appending the exported file adds copies whose names get " 1", since the original names
        // are already taken.
        Assert.Equal(new[] { "Mornings", "Evenings", "Mornings 1", "Evenings 1" }, App.Settings.Schedules.Select(s => s.Name));
        var imported = App.Settings.Schedules[2];
        // The copy keeps its time, the weekday flags "0111110" (Monday to Friday), its device and
        // its action.
        Assert.Equal(("07:00:00", "0111110", "Kitchen", MCActionKind.PowerOn),
            (imported.WeeklyPatterns[0].TimeOfDaySerialized, imported.WeeklyPatterns[0].DaysSerialized, imported.DeviceIDs.Single(), imported.WeeklyPatterns[0].Actions.Single()));

        await Ui.Click(tools, "Import Schedules - Replace");
        // Replace with the same file leaves only that file's two schedules.
        Assert.Equal(new[] { "Mornings", "Evenings" }, App.Settings.Schedules.Select(s => s.Name));
        Assert.EndsWith("Imported/Replaced " + Path.GetFileName(exported), Ui.Find<Label>(tools).Text);
        // Environment variables apply to the whole process, so the picked file is cleared to keep
        // it out of later tests.
        Environment.SetEnvironmentVariable("PICKED_FILE", null);
    }

    [Fact]
    public async Task TheLogsShowTheirLitePlaceholderEntry()
    {
        const string placeholder = "(Premium Information Not Available in Lite version)";
        foreach (var (item, page) in new[] { (MenuItemType.ActionLog, typeof(ActionLogPage)), (MenuItemType.ErrorLog, typeof(ErrorLogPage)) })
        {
            var log = await OpenFromMenu<ContentPage>(item);
            Assert.IsType(page, log);
            var list = Ui.Find<ListView>(log);
            // In Lite, each log holds exactly one entry, and selecting it shows the placeholder
            // text.
            var entry = list.ItemsSource.Cast<object>().Single();
            await OnMain(() => list.SelectedItem = entry);
            await WaitFor(() => Ui.FindAll<Label>(log).Any(l => l.Text?.Contains(placeholder) == true));
        }
    }

    [Fact]
    public async Task TheTestPageListsThePresetNamesAndThrowsOnPurpose()
    {
        var test = await OpenFromMenu<TestPage>(MenuItemType.Tests);
        var channels = test.FindByName<Picker>("channelPicker");

        await WaitFor(() => channels.ItemsSource == test.NetRadioChannels && new[] { "Radio One", "Jazz FM", "Morning Mix" }.All(test.NetRadioChannels.Contains));
        var added = 0;
        // Counts channels added after this point, to detect the reload caused by returning to the
        // page.
        test.NetRadioChannels.CollectionChanged += (s, e) => added += e.NewItems?.Count ?? 0;
        await OpenFromMenu<AboutPage>(MenuItemType.About);
        // Coming back through the menu gives the same TestPage instance, whose channels are loaded
        // again.
        Assert.Same(test, await OpenFromMenu<TestPage>(MenuItemType.Tests));
        await WaitFor(() => added > 0);
        // Even after the reload, the list holds each channel name only once.
        Assert.Equal(test.NetRadioChannels.Distinct(), test.NetRadioChannels);
        Assert.True(new[] { "Radio One", "Jazz FM", "Morning Mix" }.All(test.NetRadioChannels.Contains));
        // ThrowsAsync needs the exact type Exception, so the button's error must arrive wrapped,
        // with the ArgumentException as its inner exception.
        var thrown = await Assert.ThrowsAsync<Exception>(() => Ui.Click(test, "Create Exception"));
        Assert.IsType<ArgumentException>(thrown.InnerException);
    }
}
