using System.Collections.Generic;

namespace MusicCastScheduler.Models
{
	public static class MCSendCommandFactory
	{
		public static List<MCSendCommand> CommandList { get; } = new List<MCSendCommand>();
	}
}
