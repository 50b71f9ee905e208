namespace MusicCastScheduler.Models
{
	/// <summary>
	/// Reply of system/getDeviceInfo, fields named as the JSON members.
	/// </summary>
	public class MCDeviceInfo
	{
		public string model_name;
		public string device_id;
		public string system_id;
	}
}
