using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Loft.Tools.General
{
    public static class TextTools
    {
        /// <summary>
        /// Capitalises each word: "net radio" gives "Net Radio".
        /// </summary>
        public static string MakeCasingFromSpaces(string text)
        {
            return string.Join(" ", text.Split(' ').Select(w => w.Length == 0 ? w : char.ToUpper(w[0], CultureInfo.InvariantCulture) + w.Substring(1)));
        }

        public static string With(string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Identifier to words: underscores become spaces and a capital after a small letter or a
        /// digit starts a new word, so "Input_NetRadio" gives "Input Net Radio".
        /// </summary>
        public static string ToPretty(this string text)
        {
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '_')
                    c = ' ';
                else if (char.IsUpper(c) && i > 0 && char.IsLetterOrDigit(text[i - 1]) && !char.IsUpper(text[i - 1]))
                    result.Append(' ');
                if (c != ' ' || (result.Length > 0 && result[result.Length - 1] != ' '))
                    result.Append(c);
            }
            return result.ToString().Trim();
        }

        /// <summary>
        /// Appends only to a text that already holds something, so separators never lead.
        /// </summary>
        public static string AppendIfNotEmpty(this string text, string append)
        {
            return string.IsNullOrEmpty(text) ? text : text + append;
        }

        /// <summary>
        /// The count followed by the singular or plural words: 1 gives "1 device has", 2 gives
        /// "2 devices have".
        /// </summary>
        public static string Inflect(this int count, string singular, string plural)
        {
            return count + " " + (count == 1 ? singular : plural);
        }

        /// <summary>
        /// Type and message of the exception and of each inner exception, without stack traces.
        /// </summary>
        public static string ToStringWithoutStackTrace(this Exception exception)
        {
            var text = exception.GetType() + ": " + exception.Message;
            return exception.InnerException == null ? text : text + " ---> " + exception.InnerException.ToStringWithoutStackTrace();
        }
    }
}
