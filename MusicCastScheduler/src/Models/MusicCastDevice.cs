using System;
using System.Collections.Generic;
using System.Linq;

namespace MusicCastScheduler.Models
{
	/// <summary>
	/// One speaker as last read from it: each reply is null until its query has answered. The
	/// network name is the ID, so an entry made from a name alone stands for an offline speaker; one
	/// made before its network status is read keeps the ID it was given.
	/// </summary>
	public class MusicCastDevice
	{
		public MCNetworkStatus NetworkStatus { get; set; }
		public MCDeviceInfo DeviceInfo { get; set; }
		public MCStatusInfo StatusInfo { get; set; }
		public MCFeatures Features { get; set; }
		public MCNetUsbPresetInfo NetUsbPresetInfo { get; set; }
		public MCNetUsbPlayInfo NetUsbPlayInfo { get; set; }

		public List<Exception> Exceptions { get; set; } = new List<Exception>();

		public bool Online { get; set; }

		private string id;

		public string ID { get => NetworkStatus?.network_name ?? id; set => id = value; }

		public string Text => ID;

		public string SimpleDescription => $"{ID} ({DeviceInfo?.model_name})";

		public string Description => $"{DeviceInfo?.model_name} - " + (!Online ? "Offline" : PowerOn ? "On" : "Standby");

		public bool PowerOn => StatusInfo?.power == "on";

		public bool AddressAvailable => !string.IsNullOrEmpty(NetworkStatus?.ip_address);

		/// <summary>
		/// Share of the six queries that answered, in percent.
		/// </summary>
		public int CommunicationCompletenessPct
		{
			get
			{
				var replies = new object[] { NetworkStatus, DeviceInfo, StatusInfo, Features, NetUsbPresetInfo, NetUsbPlayInfo };
				return replies.Count(r => r != null) * 100 / replies.Length;
			}
		}

		public bool HasPreset(string name)
		{
			return NetUsbPresetInfo?.preset_info?.Any(p => p.text == name) == true;
		}
	}
}
