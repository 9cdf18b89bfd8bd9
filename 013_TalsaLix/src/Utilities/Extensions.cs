using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace TalsaLix.Utilities
{
    internal static class Extensions
    {
        /// <summary>
        /// The value stored in a tag for an enum member: its number, which Enum.TryParse reads back.
        /// </summary>
        public static string SaveValue(this Enum value)
        {
            return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Colours as comma-separated ARGB numbers.
        /// </summary>
        public static string SaveValue(this List<Color> colors)
        {
            return string.Join(",", colors.ConvertAll(c => c.ToArgb().ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Adds the colours stored by SaveValue; entries that are not numbers are skipped.
        /// </summary>
        public static void LoadValue(this List<Color> colors, string value)
        {
            foreach (string entry in (value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(entry, NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb))
                {
                    colors.Add(Color.FromArgb(argb));
                }
            }
        }

        public static bool ToBoolean(this string value)
        {
            return ValvoTia.Utilities.Extensions.ToBoolean(value);
        }

        public static string ToLorvoniaBoolean(this bool value)
        {
            return ValvoTia.Utilities.Extensions.ToLorvoniaBoolean(value);
        }
    }
}
