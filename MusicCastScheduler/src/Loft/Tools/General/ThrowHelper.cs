using System;

namespace Loft.Tools.General
{
    public static class ThrowHelper
    {
        /// <summary>
        /// Returns value so that a check can stand inside an assignment; throws
        /// ArgumentNullException naming name when value is null.
        /// </summary>
        public static T ThrowIfNull<T>(this T value, string name)
        {
            return ThrowIfNull(value, name, null);
        }

        /// <summary>
        /// The same check called by name (with "using static"), with an optional message.
        /// </summary>
        public static T ThrowIfNull<T>(T value, string name, string message)
        {
            if (value == null)
            {
                throw message == null ? new ArgumentNullException(name) : new ArgumentNullException(name, message);
            }
            return value;
        }
    }
}
