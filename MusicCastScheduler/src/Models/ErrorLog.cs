using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MusicCastScheduler.Models
{
	/// <summary>
	/// One logged error; Count tells how often the same error was seen.
	/// </summary>
	public class ErrorLog
	{
		public DateTime DateTime { get; set; } = DateTime.Now;

		public int Count { get; set; } = 1;

		public string Version { get; set; } = App.Version;

		public string Type { get; set; }

		public string Message { get; set; }

		public string StackTrace { get; set; }

		/// <summary>
		/// The stack trace with each source path shortened to its file name.
		/// </summary>
		public string StackTraceTrimmed => StackTrace == null ? null : Regex.Replace(StackTrace, @" in \S*[/\\]([^/\\]+:line \d+)", " in $1");
	}

	public class ErrorLogHolder
	{
		public List<ErrorLog> Errors { get; set; } = new List<ErrorLog>();
	}
}
