/*
 * Builds the initial settings with two schedules for the current network. The enabled default
 * schedule powers devices on in the morning and off at night. The disabled "Ensure On" schedule
 * powers on once an hour through the day. A test schedule toggles power every few minutes. Every
 * power-on pattern includes IfNotAlreadyPoweredOn, so a device that is already on is left alone.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using MusicCastScheduler.Models;
namespace MusicCastScheduler.Models
{
	public class SettingsFactory
	{
		static Schedule GetDefaultSchedule()
		{
			MCActionKind[] powerOnActionKinds = new MCActionKind[]
			{
				MCActionKind.PowerOn
				, MCActionKind.Input_NetRadio
				, MCActionKind.SetVolume_10
				, MCActionKind.IfNotAlreadyPoweredOn
			};
			MCActionKind powerOffActionKind = MCActionKind.Standby;

			Schedule defaultSchedule = new Schedule() { Name = "Default Schedule" };

			var patterns = defaultSchedule.WeeklyPatterns;

			// Week minus Friday and Saturday leaves Sunday through Thursday, the nights before a
			// weekday morning.
			var weekDaysNoFriday = Days.Week().Except(DayOfWeek.Friday, DayOfWeek.Saturday);
			patterns.Add(Days.WeekDays(), new TimeSpan(7, 0, 0), powerOnActionKinds);
			patterns.Add(Days.WeekEnd(), new TimeSpan(10, 0, 0), powerOnActionKinds);
			patterns.Add(weekDaysNoFriday, new TimeSpan(23, 0, 0), powerOffActionKind);
			// Standby at 01:00 on Saturday and Sunday covers Friday and Saturday nights.
			patterns.Add(new Days(DayOfWeek.Saturday, DayOfWeek.Sunday), new TimeSpan(1, 0, 0), powerOffActionKind);
			defaultSchedule.WifiNetworkID = ServiceFactory.Current.GetMusicCastDeviceStore().GetWifiID();
			return defaultSchedule;
		}

		internal static Settings GetDefault()
		{
			Settings settings = new Settings();
			Schedule defaultSchedule = GetDefaultSchedule();
			settings.Schedules.Add(defaultSchedule);
			var ensureOnSchedule = GetEnsureOnSchedule();
			settings.Schedules.Add(ensureOnSchedule);
			return settings;
		}

		internal static Schedule GetTestSchedule()
		{
			Schedule defaultSchedule = new Schedule("Test Schedule");

			var patterns = defaultSchedule.WeeklyPatterns;

			MCActionKind[] powerOnActionKinds = new MCActionKind[]
			{
				MCActionKind.PowerOn
				, MCActionKind.Input_NetRadio
				, MCActionKind.SetVolume_10
				, MCActionKind.IfNotAlreadyPoweredOn
				, MCActionKind.NetworkUsbSetRandomPreset
			};
			MCActionKind powerOffActionKind = MCActionKind.Standby;

			// Each hour from 09:00 to 23:00 gets on-patterns at minutes 0, 10, ..., 50 and
			// off-patterns five minutes later: 15 × 6 × 2 = 180 patterns.
			for (int hour = 9; hour < 24; hour++)
			{
				for (int minute = 0; minute < 60; minute += 10)
				{
					patterns.Add(Days.Week(), new TimeSpan(hour, minute + 0, 0), powerOnActionKinds);
					patterns.Add(Days.Week(), new TimeSpan(hour, minute + 5, 0), powerOffActionKind);
				}
			}
			return defaultSchedule;
		}

		static Schedule GetEnsureOnSchedule()
		{
			MCActionKind[] powerOnActionKinds = new MCActionKind[]
			{
				MCActionKind.PowerOn
				, MCActionKind.Input_NetRadio
				, MCActionKind.SetVolume_10
				, MCActionKind.IfNotAlreadyPoweredOn
			};

			Schedule onSchedule =
				new Schedule() { Name = "Ensure On Schedule", Enabled = false };
			onSchedule.WifiNetworkID = ServiceFactory.Current.GetMusicCastDeviceStore().GetWifiID();

			var patterns = onSchedule.WeeklyPatterns;
			patterns.Add(Days.WeekDays(), new TimeSpan(8, 0, 0), powerOnActionKinds);
			patterns.Add(Days.WeekDays(), new TimeSpan(9, 0, 0), powerOnActionKinds);
			// Hours 10 through 20 add 11 daily power-on patterns after the weekday ones at 08:00
			// and 09:00.
			for (int hour = 10; hour < 21; hour++)
			{
				patterns.Add(Days.Week(), new TimeSpan(hour, 0, 0), powerOnActionKinds);
			}
			return onSchedule;
		}
	}

}
