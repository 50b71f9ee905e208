/*
 * Returns true, meaning notify on success, only for the Standby and PowerOn kinds.
 */
using Newtonsoft.Json;

namespace MusicCastScheduler.Models
{
	public static class MCActionKindExt
	{
		public static bool NotifyUserUponSuccess(this MCActionKind kind)
		{
			return kind == MCActionKind.Standby || kind == MCActionKind.PowerOn;
		}
	}
}
