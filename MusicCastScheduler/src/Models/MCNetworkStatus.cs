namespace MusicCastScheduler.Models
{
	/// <summary>
	/// Reply of system/getNetworkStatus. Fields are named as the JSON members, since
	/// DiagnosticsService finds them by name with GetField.
	/// </summary>
	public class MCNetworkStatus
	{
		public string network_name;
		public string ip_address;
		/// <summary>
		/// An object of addresses per connection type, kept as read.
		/// </summary>
		public object mac_address;
		public string dns_server_1;
		public string default_gateway;
	}
}
