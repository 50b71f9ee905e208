namespace MusicCastScheduler.Models
{
	/// <summary>
	/// Reply of main/getStatus, fields named as the JSON members. power is "on" or "standby".
	/// </summary>
	public class MCStatusInfo
	{
		public string power;
		public string input;
		public int volume;
		public int max_volume;
	}
}
