namespace MusicCastScheduler.Models
{
	/// <summary>
	/// Reply of system/getFeatures, fields named as the JSON members; the entries are kept as read.
	/// </summary>
	public class MCFeatures
	{
		public object[] zone;
		public MCSystemFeatures system;
	}

	public class MCSystemFeatures
	{
		public object[] input_list;
	}
}
