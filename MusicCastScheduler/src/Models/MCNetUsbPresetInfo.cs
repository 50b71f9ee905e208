namespace MusicCastScheduler.Models
{
	/// <summary>
	/// Reply of netusb/getPresetInfo. Preset number N is entry N - 1; unused presets have an empty
	/// text.
	/// </summary>
	public class MCNetUsbPresetInfo
	{
		public MCPresetInfo[] preset_info;
	}

	public class MCPresetInfo
	{
		public string text;
	}
}
