using System;

namespace MusicCastScheduler.Models
{
	/// <summary>
	/// One row of the action log. The columns show DateTime, Device, Kind and ResponseText; the
	/// selected row shows ResponseText and DetailText, which is the entry's Text.
	/// </summary>
	public class MCSendLog
	{
		public DateTime DateTime { get; set; }

		public string Device { get; set; }

		public MCActionKind Kind { get; set; }

		public string ResponseText { get; set; }

		public string Text { get; set; }

		public string DetailText => Text;
	}
}
