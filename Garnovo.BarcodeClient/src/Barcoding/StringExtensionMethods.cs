/*
 * Formats display text in the current culture and turns numbers into culture-independent text: 1.5
 * gives "1.5" even where the user's locale writes "1,5".
 */
using System.Globalization;

namespace Garnovo.Barcoding
{
    public static class StringExtensionMethods
    {
        public static string Format(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        public static string ToStringInvariant(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToStringInvariant(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
