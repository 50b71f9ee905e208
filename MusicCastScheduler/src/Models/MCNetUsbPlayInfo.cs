namespace MusicCastScheduler.Models
{
	/// <summary>
	/// Reply of netusb/getPlayInfo, fields named as the JSON members. A recalled preset plays with
	/// its name as artist.
	/// </summary>
	public class MCNetUsbPlayInfo
	{
		public string input;
		public string playback;
		public string artist;
	}
}
