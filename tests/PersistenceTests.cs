/*
 * Checks what PersistenceService writes to and reads from Preferences: settings with their
 * schedules and patterns, the defaults given when nothing readable is stored, and the known-device
 * list, which KnownDevices saves itself as it changes. Each check loads through a new
 * PersistenceService, so values must come back from storage rather than from an object in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicCastScheduler;
using MusicCastScheduler.Models;
using Xamarin.Essentials;
using Xunit;

public class PersistenceTests : AppTest
{
    [Fact]
    public void SavedSettingsLoadWithSchedulesPatternsAndDevices()
    {
        var settings = new Settings { MaxRetryMinutes = 12, NofityUserUponActions = true };
        var schedule = new Schedule { Name = "Mornings", Enabled = false, WifiNetworkID = "Home" };
        schedule.DeviceIDs.AddRange(new[] { "Living Room", "Kitchen" });
        // Days holds Monday and Friday only, and the preset name is saved with the pattern.
        schedule.WeeklyPatterns.Add(new WeeklyActionPattern(new Days(DayOfWeek.Monday, DayOfWeek.Friday), new TimeSpan(7, 30, 0),
            new List<MCActionKind> { MCActionKind.PowerOn, MCActionKind.NetworkUsbSetPresetByName }) { PresetSelected = "Jazz FM" });
        settings.Schedules.Add(schedule);

        new PersistenceService().SaveSettings(settings);
        var loaded = new PersistenceService().LoadSettings();

        Assert.Equal(12, loaded.MaxRetryMinutes);
        Assert.True(loaded.NofityUserUponActions);
        var s = Assert.Single(loaded.Schedules);
        Assert.Equal(("Mornings", false, "Home"), (s.Name, s.Enabled, s.WifiNetworkID));
        // Device IDs come back in the order they were saved.
        Assert.Equal(new[] { "Living Room", "Kitchen" }, s.DeviceIDs);
        var p = Assert.Single(s.WeeklyPatterns);
        Assert.Equal(new TimeSpan(7, 30, 0), p.TimeOfDay);
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, p.Days.ToDaysOfWeek());
        Assert.Equal(new[] { MCActionKind.PowerOn, MCActionKind.NetworkUsbSetPresetByName }, p.Actions);
        Assert.Equal("Jazz FM", p.PresetSelected);
    }

    [Fact]
    public void MissingOrUnreadableSettingsGiveTheDefaultSchedules()
    {
        // The first pass stores nothing and the second stores XML cut off mid-element; both must
        // give the same defaults.
        foreach (var stored in new[] { null, "<Settings>not closed" })
        {
            if (stored != null)
                Preferences.Set("PreferenceKeySettings", stored);
            var settings = new PersistenceService().LoadSettings();

            Assert.Equal(new[] { "Default Schedule", "Ensure On Schedule" }, settings.Schedules.Select(s => s.Name));
            var onOff = settings.Schedules[0];
            Assert.True(onOff.Enabled);
            Assert.Empty(onOff.DeviceIDs);
            // Each pattern as hhmm and its day flags, Sunday first: 07:00 on weekdays, 10:00 on
            // the weekend, 23:00 Sunday to Thursday and 01:00 on Saturday and Sunday.
            Assert.Equal(new[] { "0700 0111110", "1000 1000001", "2300 1111100", "0100 1000001" },
                onOff.WeeklyPatterns.Select(p => p.TimeOfDay.ToString("hhmm") + " " + p.DaysSerialized));
            Assert.Equal(new[] { MCActionKind.PowerOn, MCActionKind.Input_NetRadio, MCActionKind.SetVolume_10, MCActionKind.IfNotAlreadyPoweredOn },
                onOff.WeeklyPatterns[0].Actions);
            // The third pattern, at 23:00, only puts the speaker in standby.
            Assert.Equal(new[] { MCActionKind.Standby }, onOff.WeeklyPatterns[2].Actions);
            var ensureOn = settings.Schedules[1];
            // The second default schedule starts disabled, and its 13 patterns end with one at
            // 20:00.
            Assert.False(ensureOn.Enabled);
            Assert.Equal(13, ensureOn.WeeklyPatterns.Count);
            Assert.Equal(new TimeSpan(20, 0, 0), ensureOn.WeeklyPatterns.Last().TimeOfDay);
        }
    }

    [Fact]
    public void KnownDevicesAddMoveRenameAndAreSaved()
    {
        var known = App.KnownDevices;
        known.EnsureAddOnce("Living Room", "10.0.0.2", "WX-030");
        known.EnsureAddOnce("Kitchen", "10.0.0.3", "WX-010");
        known.EnsureAddOnce("Kitchen", "10.0.0.4", "WX-010");       // moved to another address
        known.EnsureAddOnce("Lounge", "10.0.0.2", "WX-030");        // renamed on the same address
        known.EnsureAddOnce("Kitchen", "10.0.0.2", "WX-010");       // its name taken by the device on 10.0.0.2

        // Traced: Living Room at .2 and Kitchen at .3; Kitchen moves to .4; the .2 device becomes
        // Lounge; it then takes the name Kitchen, and the Kitchen entry on .4 is dropped, leaving
        // one entry. A fresh load shows that each change was saved without any save call here.
        var loaded = new PersistenceService().LoadKnownDevices();
        Assert.Equal(new[] { "Kitchen@10.0.0.2" }, loaded.Items.Select(d => d.Name + "@" + d.IP));
    }

    [Fact]
    public void OfflineDevicesAreDroppedAfter31DaysUnlessScheduled()
    {
        var known = App.KnownDevices;
        known.Items.Add(new KnownDevice { Name = "Old", IP = "10.0.0.2", Seen = DateTime.Now.AddDays(-32) });
        known.Items.Add(new KnownDevice { Name = "Recent", IP = "10.0.0.3", Seen = DateTime.Now.AddDays(-30) });
        known.Items.Add(new KnownDevice { Name = "Scheduled", IP = "10.0.0.4", Seen = DateTime.Now.AddDays(-90) });
        var schedule = new Schedule { Name = "S" };
        schedule.DeviceIDs.Add("Scheduled");
        App.Settings.Schedules.Add(schedule);

        // OptRemove gives false when it drops the device on that address or finds none there, and
        // true when it keeps it: Old, unseen for 32 days, is dropped, while Recent, at 30 days,
        // stays.
        Assert.False(known.OptRemove("10.0.0.2"));
        Assert.True(known.OptRemove("10.0.0.3"));
        // Scheduled, unseen for 90 days, stays because a schedule lists it in its DeviceIDs.
        Assert.True(known.OptRemove("10.0.0.4"));
        Assert.False(known.OptRemove("10.0.0.9"));
        Assert.Equal(new[] { "Recent", "Scheduled" }, new PersistenceService().LoadKnownDevices().Items.Select(d => d.Name));
    }
}
