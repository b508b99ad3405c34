/*
 * Turns text into the first type that parses, tried in the order int, long, double, float, bool,
 * DateTime, and returns the text itself when none fits.
 */
using System;
using System.Linq;
using System.Globalization;

namespace Realtime.OpenXML.Toolkit
{
    public static class TypeConverter
    {
        public static object TryConvert(string value)
        {
            // Null or empty input becomes an empty string, not null.
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            int intResult;
            // NumberStyles.Any with invariant formatting accepts signs, thousands separators and
            // currency symbols. So "1,000" gives int 1000, "3000000000" overflows int and falls to
            // long, and "1.5" falls to double.
            if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out intResult))
                return intResult;

            long longResult;
            if (long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out longResult))
                return longResult;

            double doubleResult;
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out doubleResult))
                return doubleResult;

            float floatResult;
            if (float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out floatResult))
                return floatResult;

            bool boolResult;
            if (bool.TryParse(value, out boolResult))
                return boolResult;

            DateTime dateTimeResult = DateTime.MinValue;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTimeResult))
                return dateTimeResult;
            return value;
        }
    }

}
