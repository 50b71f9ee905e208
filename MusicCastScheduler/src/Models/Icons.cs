/*
 * Holds icon strings as XML character references for use in markup. The second group gives role
 * names that share the first group's values, e.g. Device equals Cube.
 */
using System;

namespace MusicCastScheduler.Models
{
    public class Icons
    {
        public const string DoubleAngleRight = "&#xf101;";
        public const string AngleRight = "&#xf105;";
        public const string Cube = "&#xf6d1;";
        public const string Layers = "&#xf5fd;";
        public const string Clock = "&#xf017;";
        /// <summary>
        /// Each value is a hexadecimal character reference of the form "&amp;#x...;".
        /// </summary>
        public const string ABroadcastTower = "&#xf519;";


        public const string Device = "&#xf6d1;";
        public const string Schedule = "&#xf5fd;";
        public const string WeeklyPattern = "&#xf017;";
        public const string Action = "&#xf105;";


    }
}
