/*
 * Describes actions that fire at one time of day on selected weekdays. TimeOfDay and Days are
 * excluded from XML and are stored through the string proxies TimeOfDaySerialized and
 * DaysSerialized. Clone copies through those proxies. The list extension builds and appends a
 * pattern from days, a time and action kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MusicCastScheduler.Models
{
	public class WeeklyActionPattern
	{
		public WeeklyActionPattern()
		{
			this.Days = new Days();
			Actions = new List<MCActionKind>();
		}

		/// <summary>
		/// Keeps the given Days and action list by reference.
		/// </summary>
		public WeeklyActionPattern(Days days, TimeSpan timeOfDay, List<MCActionKind> actions)
		{
			Days = days;
			TimeOfDay = timeOfDay;
			Actions = actions;
		}

		[XmlIgnore]
		public TimeSpan TimeOfDay;

		/// <summary>
		/// TimeSpan.ToString gives text such as "07:00:00", which TimeSpan.Parse reads back.
		/// </summary>
		public string TimeOfDaySerialized {
			get
			{
				return TimeOfDay.ToString();
			}
			set
			{
				TimeOfDay = TimeSpan.Parse(value);
			}
		}

		public string DaysSerialized
		{
			get
			{
				return this.Days.Serialize();
			}
			set
			{
				this.Days = new Days(value);
			}
		}

		[XmlIgnore]
		public Days Days = new Days();

		public List<MCActionKind> Actions = new List<MCActionKind>();

		public string PresetSelected { get; set; }

		public bool InInterval(DateTime from, DateTime to)
		{
			// Intervals longer than a week are cut to the last week, since every weekday occurs in
			// it.
			TimeSpan oneWeek = new TimeSpan(7 * 24 * 60 * 60 * TimeSpan.TicksPerSecond);
			if (to.Subtract(from) > oneWeek)
				from = to.Subtract(oneWeek);

			// The end of the interval is exclusive. Example: from Monday 06:50 to 07:10, a Monday
			// pattern at 07:00 matches.
			for (DateTime date = from.Date; date < to; date = date.AddDays(1))
			{
				var time = date.Add(TimeOfDay);
				if (Days[date.DayOfWeek] && time >= from && time < to) return true;
			}
			return false;
		}

		internal WeeklyActionPattern Clone()
		{
			return
				new WeeklyActionPattern()
				{
					TimeOfDaySerialized = this.TimeOfDaySerialized,
					DaysSerialized = this.DaysSerialized,
					Actions = new List<MCActionKind>(this.Actions),
					PresetSelected = this.PresetSelected
				};
		}
	}

	public static class WeeklyActionPatternListExt
	{
		public static void Add(
			 this List<WeeklyActionPattern> patterns
			 , Days days
			 , TimeSpan timeOfDay
			 , params MCActionKind[] actionKind)
		{
			// The action kinds are copied into a new list; the Days object is stored as given.
			var wap = new WeeklyActionPattern()
			{
				Days = days,
				TimeOfDay = timeOfDay,
				Actions = actionKind.ToList()
			};

			patterns.Add(wap);
		}
	}
}
