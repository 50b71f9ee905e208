/*
 * Describes a discovered device by name, IP address, model name and when it was seen, defaulting
 * to creation time.
 */
using System;

namespace MusicCastScheduler.Models
{
	public class KnownDevice
	{
		public string Name { get; set; }

		public string IP { get; set; }

		public DateTime Seen { get; set; } = DateTime.Now;

		public string ModelName { get; set; }
	}
}
