/*
 * Holds user-facing tip texts as a string array, here a single tip with an embedded line break.
 */
namespace MusicCastScheduler.Models
{
	internal class Tips
	{
		public string[] Texts = new[] {"Once you have detected a device and used it in a schedule, you can alter the schedule \r\nor other schedules without the device having to be online."

		};
	}
}
