/*
 * Text helpers that check numbers, parse Point3D text, and join or filter lines with the platform
 * newline.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Realtime.Common.Toolkit
{
    public static class StringTools
    {
        public static bool IsNumeric(string pstrValue, NumberStyles pNumberStyles)
        {
            double ldblResult;
            // Uses the current culture, unlike StringToPoint3D, and discards the parsed value.
            return double.TryParse(pstrValue, pNumberStyles, NumberFormatInfo.CurrentInfo, out ldblResult);
        }

        /// <summary>
        /// Reads back the text of <see cref="Point3D.ToString"/>, "(x,y,z)".
        /// </summary>
        public static Point3D StringToPoint3D(string pstrPoint)
        {
            // Trims the whitespace, then the parentheses, then splits; e.g. " (1.5,-2,0) " gives
            // 1.5, -2 and 0. A part that does not parse throws FormatException.
            double[] coordinates = pstrPoint.Trim().Trim('(', ')').Split(',')
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture))
                .ToArray();
            // Fewer than three parts throws IndexOutOfRangeException, and any extra parts are
            // ignored.
            return new Point3D(coordinates[0], coordinates[1], coordinates[2]);
        }

        public static string ConvertStringArrayToString(string[] parrLines)
        {
            return string.Join(Environment.NewLine, parrLines);
        }

        public static string StripEmptyLines(string pstrText)
        {
            // Splits on CRLF or LF and drops lines that are only whitespace; e.g. "a\r\n \nb"
            // becomes "a" and "b".
            return string.Join(Environment.NewLine, pstrText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(s => s.Trim() != string.Empty));
        }
    }
}
