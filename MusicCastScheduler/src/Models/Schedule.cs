/*
 * Groups device IDs and weekly patterns under a name and the Wi-Fi network ID they belong to.
 * Dispatch uses only enabled schedules whose network matches the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MusicCastScheduler.Models
{
	public class Schedule
	{
		public Schedule()
		{
		}

		public Schedule(string name)
		{
			Name = name;
			// Surrounding quotes are stripped from the SSID before it is stored.
			WifiNetworkID = ServiceFactory.Current.GetWifiService().GetCurrentSSID().Trim(new char[] { '"' });
		}

		public string Name { get; set; }

		public bool Enabled { get; set; } = true;

		public List<string> DeviceIDs = new List<string>();

		public List<WeeklyActionPattern> WeeklyPatterns = new List<WeeklyActionPattern>();

		public string WifiNetworkID;
		public Schedule Clone()
		{
			// A clone starts disabled, shares no lists with the source, and deep-copies its
			// patterns.
			Schedule schedule = new Schedule()
			{
				Name = this.Name + " Clone",
				Enabled = false,
				WifiNetworkID = WifiNetworkID
			};

			schedule.DeviceIDs.AddRange(this.DeviceIDs);
			schedule.WeeklyPatterns.AddRange(this.WeeklyPatterns.Select(p => p.Clone()));

			return schedule;
		}
	}

}
