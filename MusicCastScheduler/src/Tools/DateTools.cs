/*
 * Shared date and time format strings; all but TimeFormatFull separate hours and minutes with a
 * hyphen rather than a colon.
 */
namespace MusicCastScheduler.Tools
{
    public class DateTools
    {
        public const string FullFormat = "yyyy-MM-dd HH-mm-ss";
        public const string FullFormatNoSec = "yyyy-MM-dd HH-mm";
        /// <summary>
        /// Used with TimeSpan values, so a time of day of 7 hours 5 minutes renders as "0705".
        /// </summary>
        public const string TimeSpanFormatCompact = "hhmm";
        public const string TimeFormatNoSec = "HH-mm";
        public const string TimeFormatFull = "HH:mm:ss";
    }
}
