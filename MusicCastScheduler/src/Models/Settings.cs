/*
 * Holds the application settings serialized as XML, including all schedules.
 */
using MusicCastScheduler.Services;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MusicCastScheduler.Models
{
	[XmlRoot
		(Namespace = "www.vendor.example"
		, ElementName = "Settings"
		, DataType = "string"
		, IsNullable = true
		)]
	public class Settings
	{
		public bool IntroShown01 { get; set; }

		public bool IntroShown02 { get; set; }

		public bool IntroShown03 { get; set; }


		/// <summary>
		/// Minutes after a pattern's time during which it may still be sent; OnTime rejects
		/// anything older.
		/// </summary>
		public int MaxRetryMinutes { get; set; } = 30;

		public bool Enabled { get; set; } = true;

		public bool KeepRunningAcrossRestarts { get; set; } = true;

		public bool AskToEmailErrorToAppAuthor { get; set; }

		public bool NofityUserUponActions { get; set; }

		/// <summary>
		/// A public field so the XML serializer includes the schedule list.
		/// </summary>
		public List<Schedule> Schedules = new List<Schedule>();
	}
}
