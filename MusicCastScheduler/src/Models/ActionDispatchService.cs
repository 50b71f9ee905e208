/*
 * Sends the scheduled actions that are now due to the MusicCast devices on the current Wi-Fi
 * network. SendActionsToDevices collects the enabled schedules whose network ID matches the
 * store's. For each distinct device it picks, through GetOrderedDuePatterns and OnTime, the
 * patterns that fall due after that device's last communication, oldest first.
 * SendPatternsToDevice then opens a RobustDeviceCommunicationService and builds a mask that
 * suppresses the power action overridden by a later one. It sends each pattern's commands in order
 * and stops at the first failure. Sent commands are logged, and the latest send time becomes the
 * device's last-communication date in App.CommunicationStatus, which is persisted after every
 * device.
 */
using MusicCastScheduler.Models;
using MusicCastScheduler.Services;
using Loft.Tools.General;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MusicCastScheduler.Models
{
	public class ActionDispatchService
	{
		public ActionDispatchService(IUserNotifications userNotifications)
		{
			_userNotifications = userNotifications.ThrowIfNull(nameof(userNotifications));
		}

		public async Task SendActionsToDevices()
		{
			_userNotifications.ThrowIfNull(nameof(_userNotifications));

			ServiceFactory.Current.ThrowIfNull(nameof(ServiceFactory.Current));

			var settings = App.Settings;
			if (settings != null)
			{
				settings.Schedules.ThrowIfNull(nameof(settings.Schedules));
			}

			App.CommunicationStatus.ThrowIfNull(nameof(App.CommunicationStatus));
			App.VersionFunctions.ThrowIfNull(nameof(App.VersionFunctions));

			var deviceStore = ServiceFactory.Current.GetMusicCastDeviceStore();

			// Only schedules recorded for this network ID take part, so schedules made on another
			// LAN are ignored.
			var wifiID = deviceStore.GetWifiID();

			var lanSchedules =
				App.Settings.Schedules
					.Where(s => s.WifiNetworkID == wifiID && s.Enabled)
					.ToList();
			// Distinct makes a device that appears in several schedules get one pass, with the
			// patterns of all its schedules merged below.
			var knownDevices = lanSchedules
				.SelectMany(s => s.DeviceIDs)
				.Distinct();

			foreach (var deviceID in knownDevices)
			{
				try
				{
					// DateTime.MinValue is the "never contacted" default.
					var lastCommunication = App.CommunicationStatus.GetLastDate(deviceID, DateTime.MinValue);
					if (lastCommunication == DateTime.MinValue)
					{
						// A first contact is seeded one minute in the past, so OnTime only accepts
						// patterns scheduled from that minute on. This keeps up to a week of older
						// occurrences from being replayed at once.
						lastCommunication = DateTime.Now.AddMinutes(-1);
						App.CommunicationStatus.SetLastDate(deviceID, lastCommunication);
						App.CommunicationStatus.PersistChanges();
					}
					// Gathers the action-bearing patterns of every enabled LAN schedule that lists
					// this device; patterns with no actions are dropped.
					var devicePatterns = lanSchedules
						.Where(s => s.DeviceIDs.Contains(deviceID))
						.SelectMany(s => s.WeeklyPatterns
							.Where(p => p.Actions.Count() > 0)
					);



					// Returns (pattern, day) pairs ordered oldest first; only the patterns are
					// sent.
					var orderedPatterns = GetOrderedDuePatterns(devicePatterns, lastCommunication);
					if (orderedPatterns.Count() > 0)
					{
						var selectedPatterns = orderedPatterns.Select(t => t.p).ToList();
						await SendPatternsToDevice(deviceID, deviceStore, selectedPatterns);
					}
				}
				catch (Exception x)
				{
					// Unreachable devices and cancellations are silently skipped; any other
					// exception is logged, and the loop continues with the next device.
					bool offLine = x is WebException && x.Message.Contains("Failed to connect");
					bool cancelled = x is OperationCanceledException;
					if (!offLine && !cancelled)
						App.VersionFunctions.PremiumLogException(App.CommunicationStatus, x, null);
				}
				// Persists after each device, whether or not it failed, so last-communication
				// dates set during sending are stored.
				App.CommunicationStatus.PersistChanges();
			}
		}

		/// <summary>
		/// Returns null when the device cannot be reached; otherwise it returns every command
		/// attempted, successful or not. With updateCommunicationStatus false, the device's last
		/// date is left unchanged.
		/// </summary>
		public async Task<List<MCSendCommand>>
			 SendPatternsToDevice(string deviceID, MusicCastDeviceStore store, List<WeeklyActionPattern> selectedPatterns, bool updateCommunicationStatus = true)
		{
			var service = new RobustDeviceCommunicationService();

			store.ThrowIfNull(nameof(store));
			selectedPatterns.ThrowIfNull(nameof(selectedPatterns));

			try
			{
				var device = await service.Init(deviceID, store);
				if (device == null || !device.AddressAvailable)
				{
					// log failed action
					LogUnavailableDevice(deviceID);
					return null;
				}
			}
			catch (Exception x)
			{
				throw x;
			}
			// The mask is computed once over all selected patterns, so it applies to every pattern
			// sent in this call.
			var mask = BuildMask(selectedPatterns);
			var sent = new List<MCSendCommand>();


			foreach (var pending in selectedPatterns)
			{
				var success = await SendActionsToDevice(service, pending, mask, sent, _userNotifications);
				// A failed pattern ends the run, so later patterns are never sent ahead of an
				// earlier one that failed.
				if (!success) break;
			}

			LogChanges(deviceID, sent);

			if (updateCommunicationStatus && sent.Count > 0)
			{
				// The newest send time becomes the last communication, so on the next run OnTime
				// rejects every pattern scheduled before it.
				var maxsent = sent.Max(s => s.DateTime);
				App.CommunicationStatus.SetLastDate(deviceID, maxsent);
			}
			return sent;
		}

		/// <summary>
		/// Response text stored in the log entry recorded when a device cannot be reached.
		/// </summary>
		public const string DeviceUnavailable = "Device was unavailable.";

		private static void LogUnavailableDevice(string deviceID)
		{
			// Builds a log-only entry with kind None; its response carries DeviceUnavailable.
			var failedLog = new MCSendCommand(-1, MCActionKind.None, string.Empty, false, null);
			failedLog.DateTime = DateTime.Now;
			failedLog.Response = DeviceUnavailable;
			LogChanges(deviceID, new List<MCSendCommand> { failedLog });
		}

		private static void LogChanges(string deviceID, List<MCSendCommand> sent)
		{
			// Empty lists produce no log call.
			if (sent.Count > 0)
			{
				App.VersionFunctions.PremiumLogSentAction(App.CommunicationStatus, deviceID, sent);
			}
		}

		/// <summary>
		/// The mask holds at most one kind, and only when both power-on and standby patterns are
		/// selected. Example: [PowerOn 07:00, Standby 23:00] gives last standby index 1 &gt; last
		/// power-on index 0, so PowerOn is masked and only Standby is sent. With only one kind
		/// present, the mask is empty.
		/// </summary>
		private static List<MCActionKind> BuildMask(List<WeeklyActionPattern> selectedPatterns)
		{
			List<MCActionKind> mask = new List<MCActionKind>();
			var lastPowerOnAction = selectedPatterns.LastOrDefault(p => p.Actions.Contains(MCActionKind.PowerOn));
			var lastPowerOffAction = selectedPatterns.LastOrDefault(p => p.Actions.Contains(MCActionKind.Standby));
			if (lastPowerOffAction != null
				&& lastPowerOnAction != null
				 && !lastPowerOffAction.Equals(default(WeeklyActionPattern))
				 && !lastPowerOnAction.Equals(default(WeeklyActionPattern))
			)
			{
				var pwOffIx = selectedPatterns.IndexOf(lastPowerOffAction);
				var pwOnIx = selectedPatterns.IndexOf(lastPowerOnAction);
				if (pwOffIx > pwOnIx)
					mask.Add(MCActionKind.PowerOn);
				else
					mask.Add(MCActionKind.Standby);
			}

			return mask;
		}

		/// <summary>
		/// Constrains:
		///    -	pattern must be due on one of the last seven days
		///    -	pattern must not be later than the maximum retry minutes
		///    -	pattern must have a time after the last communication of the device
		/// </summary>
		private List<(WeeklyActionPattern p, DateTime d)>
			GetOrderedDuePatterns(
				 IEnumerable<WeeklyActionPattern> devicePatterns,
				 DateTime lastCommunication)
		{
			var now = DateTime.Now;
			var selectedPatterns = new List<(WeeklyActionPattern, DateTime)>();
			var leftPatterns = devicePatterns.ToList();
			// Walks back from today over at most seven days. Each matching pattern is removed once
			// it is picked, so only its most recent occurrence counts.
			for (int dayBefore = 0; leftPatterns.Count > 0 && dayBefore < 7; dayBefore++)
			{
				var day = DateTime.Now.Date.AddDays(-dayBefore);
				var selection =
					leftPatterns
						.Where
						(p =>
							 p.Days[day.DayOfWeek]
							 && OnTime(now, p, day, lastCommunication)
						)
						.OrderByDescending
						(p =>
							 p.TimeOfDay
						)
						.Select
						(p =>
						 (wap: p, d: day)
						)
						.ToList();
				selectedPatterns.AddRange(selection);
				foreach (var pair in selection)
				{
					leftPatterns.Remove(pair.wap);
				}
			}
			selectedPatterns.Reverse();
			return selectedPatterns;
		}

		/// <summary>
		/// A pattern is on time when its moment on the given day is not in the future, is not
		/// before the last communication, and is less than MaxRetryMinutes old. Example: with the
		/// moment at 07:00 and a limit of 30, it is due at 07:29 but not at 07:30.
		/// </summary>
		private bool OnTime(DateTime now, WeeklyActionPattern p, DateTime day, DateTime lastCommunication)
		{
			// Only the hours, minutes and seconds of TimeOfDay are used; any day component is
			// dropped.
			var theDay = new DateTime
			(day.Year,
			 day.Month,
			 day.Day,
			 p.TimeOfDay.Hours,
			 p.TimeOfDay.Minutes,
			 p.TimeOfDay.Seconds);
			if (now < theDay)
				return false;
			if (lastCommunication > theDay)
				return false;

			var maxRetryMinutes = new TimeSpan(0, App.Settings.MaxRetryMinutes, 0);
			if (now.Subtract(theDay) >= maxRetryMinutes) return false;

			return true;
		}

		private IUserNotifications _userNotifications;

		private static async Task<bool>
			OptSend(
				RobustDeviceCommunicationService service,
				List<MCActionKind> mask,
				List<MCSendCommand> sent,
				MCSendCommand command,
				IUserNotifications userNotifications

				)
		{

			// A masked kind counts as success without being sent or added to sent.
			if (mask.Contains(command.Kind)) return true;

			bool result = false;

			try
			{
				await service.Send(command);
				command.DateTime = DateTime.Now;
				// Only a response code of 0 counts as success.
				result = command.ResponseCode == 0;

				if (result && command.NotifyUserUponSuccess && App.Settings.NofityUserUponActions)
				{
					userNotifications.ShowNotification(
						service.Device.Text + " " + DateTime.Now.ToString(),
						command.Kind.ToString());
				}

			}
			catch (Exception x)
			{
				// A failed send keeps the exception message as the response and returns false; the
				// command is still recorded in sent for the log.
				command.Response = x.Message;

			}
			sent.Add(command);

			return result;
		}

		private static async Task<bool> SendActionsToDevice(
			RobustDeviceCommunicationService service,
			WeeklyActionPattern pending,
			List<MCActionKind> mask,
			List<MCSendCommand> sent,
			IUserNotifications userNotifications)
		{
			var actions = pending.Actions;

			// With IfNotAlreadyPoweredOn, a device that is already on skips the whole pattern,
			// which counts as success.
			if (actions.Contains(MCActionKind.IfNotAlreadyPoweredOn))
			{
				if (await service.IsDeviceTurnedOn())
					return true;
			}

			// Kinds for which GetCommand returns null are dropped, and the rest are sent in
			// SendOrder, not in the order they appear in the pattern.
			var commands = actions
				.Select(a => MCSendCommand.GetCommand(a))
				.Where(c => c != null)
				.ToList()
				.OrderBy(c => c.SendOrder)
				.ToList();

			foreach (var command in commands)
			{
				command.Pattern = pending;

				bool ok = await OptSend(service, mask, sent, command, userNotifications);
				// The first failed command aborts the rest of this pattern and signals the caller
				// to stop.
				if (!ok) return false;
			}
			return true;
		}
	}
}
