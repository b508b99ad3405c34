/*
 * An immutable 3D coordinate whose text form StringTools.StringToPoint3D reads back.
 */
using System.Globalization;

namespace Realtime.Common.Toolkit
{
    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>
        /// "(x,y,z)", invariant and round-trip, as <see cref="StringTools.StringToPoint3D"/> reads it.
        /// </summary>
        public override string ToString()
        {
            // The invariant culture gives a dot decimal, so commas only separate coordinates, and
            // R keeps full double precision; e.g. (1.5, -2, 0) gives "(1.5,-2,0)".
            return string.Format(CultureInfo.InvariantCulture, "({0:R},{1:R},{2:R})", X, Y, Z);
        }
    }
}
