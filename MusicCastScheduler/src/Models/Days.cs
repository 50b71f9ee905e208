/*
 * Stores a weekly set of days as seven '0'/'1' characters indexed by DayOfWeek, with Sunday at 0.
 * Serialize and the string constructor round-trip that text for XML storage. The static helpers
 * build common sets, and Except returns a modified copy.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MusicCastScheduler.Models
{
	public class Days
	{
		public bool this[DayOfWeek dow]
		{
			get
			{
				return _days[(int)dow] == '1';
			}
			set
			{
				_days[(int)dow] = value ? '1' : '0';
			}
		}

		char[] _days = "0000000".ToCharArray();

		public Days()
		{
		}

		public Days(params DayOfWeek[] days)
		{
			foreach (var day in days)
			{
				this[day] = true;
			}
		}

		/// <summary>
		/// The string is taken as is; the indexer needs at least seven characters to cover every
		/// DayOfWeek.
		/// </summary>
		public Days(string days)
		{
			_days = days.ToCharArray();
		}

		public IEnumerable<DayOfWeek> ToDaysOfWeek()
		{
			int ix = 0;
			while (ix < 7)
			{
				// Example: "0111110" yields Monday through Friday.
				if (this[(DayOfWeek)ix])
				{
					yield return (DayOfWeek)ix;
				}
				ix++;
			}
		}

		public string Serialize()
		{
			return new string(_days);
		}

		public static Days WeekDays()
		{
			return new Days(DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday);
		}

		public static Days Week()
		{
			return new Days("1111111");
		}

		public static Days WeekEnd()
		{
			return new Days(DayOfWeek.Saturday, DayOfWeek.Sunday);
		}

		public Days Except(params DayOfWeek[] days)
		{
			var result = new Days();
			// Clones the array so clearing days leaves the source unchanged.
			result._days = (char[])this._days.Clone();
			foreach (var day in days)
			{
				result[day] = false;
			}
			return result;
		}
	}
}
