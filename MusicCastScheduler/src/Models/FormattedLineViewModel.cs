/*
 * Holds one line of text with font styling, plus an Add helper that builds a line and appends it.
 */
using Xamarin.Forms;
using System.Collections.Generic;

namespace MusicCastScheduler.Models
{
    public class FormattedLineViewModel
    {
        public string Text { get; set; }
        public FontAttributes FontAttributes { get; set; }
    }

    public static class FormattedLineListExt
    {
        /// <summary>
        /// Lets callers add a plain string to a line collection; the line is returned so its
        /// attributes can be changed after adding.
        /// </summary>
        public static FormattedLineViewModel Add(
            this ICollection<FormattedLineViewModel> lines,
            string text, FontAttributes fontAttributes = FontAttributes.None)
        {
            var x = new FormattedLineViewModel{ Text = text, FontAttributes = fontAttributes };
            lines.Add(x);
            return x;
        }
    }

}
