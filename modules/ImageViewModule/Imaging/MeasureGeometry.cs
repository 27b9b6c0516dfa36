using System;
using System.Globalization;
using Ray.Aproject.ConfigModule;

namespace Ray.Aproject.ImageViewModule.Imaging
{
    /// <summary>
    /// Geometry of the measure tools in image pixels (no WPF). A pixel spacing above 0 (mm per
    /// pixel, from the file or from a calibration) turns lengths into the configured unit.
    /// </summary>
    public static class MeasureGeometry
    {
        public static double Distance(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Length of the path through the points given as x0, y0, x1, y1, ...
        /// </summary>
        public static double PathLength(double[] coordinates)
        {
            double length = 0;
            for (int i = 2; i + 1 < coordinates.Length; i += 2)
            {
                length += Distance(coordinates[i - 2], coordinates[i - 1], coordinates[i], coordinates[i + 1]);
            }
            return length;
        }

        /// <summary>
        /// The angle at the vertex (bx, by) between the rays to a and c, in degrees (0..180).
        /// </summary>
        public static double Angle(double ax, double ay, double bx, double by, double cx, double cy)
        {
            double a1 = Math.Atan2(ay - by, ax - bx);
            double a2 = Math.Atan2(cy - by, cx - bx);
            double degrees = Math.Abs(a1 - a2) * 180.0 / Math.PI;
            return degrees > 180 ? 360 - degrees : degrees;
        }

        /// <summary>
        /// The angle between the line 1-2 and the line 3-4 (Cobb angle), in degrees (0..90).
        /// </summary>
        public static double LineAngle(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            double a1 = Math.Atan2(y2 - y1, x2 - x1);
            double a2 = Math.Atan2(y4 - y3, x4 - x3);
            double degrees = Math.Abs(a1 - a2) * 180.0 / Math.PI % 180.0;
            return degrees > 90 ? 180 - degrees : degrees;
        }

        /// <summary>
        /// The pixel spacing (mm per pixel) that makes a line of pixelLength pixels measure
        /// knownMillimeters; 0 when either is not above 0.
        /// </summary>
        public static double CalibrationSpacing(double pixelLength, double knownMillimeters)
        {
            if (pixelLength <= 0 || knownMillimeters <= 0)
            {
                return 0;
            }
            return knownMillimeters / pixelLength;
        }

        /// <summary>
        /// A length for display in the configured unit (mm, or inch = mm / 25.4) with the configured
        /// decimals; in px when the unit is pixels or there is no pixel spacing.
        /// </summary>
        public static string FormatLength(double pixels, double pixelSpacing)
        {
            string format = "{0:" + CommonConfig.Handle.CiphersString + "} ";
            if (pixelSpacing > 0 && CommonConfig.Handle.UnitOfLength == UnitOfLengthType.MM)
            {
                return string.Format(CultureInfo.InvariantCulture, format + "mm", pixels * pixelSpacing);
            }
            if (pixelSpacing > 0 && CommonConfig.Handle.UnitOfLength == UnitOfLengthType.INCH)
            {
                return string.Format(CultureInfo.InvariantCulture, format + "in", pixels * pixelSpacing / 25.4);
            }
            return string.Format(CultureInfo.InvariantCulture, format + "px", pixels);
        }

        public static string FormatAngle(double degrees)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0}°", degrees);
        }

        /// <summary>
        /// Distance from (px, py) to the segment a-b, for picking an overlay with the mouse.
        /// </summary>
        public static double DistanceToSegment(double px, double py, double ax, double ay, double bx, double by)
        {
            double dx = bx - ax;
            double dy = by - ay;
            double lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared == 0 ? 0 : ((px - ax) * dx + (py - ay) * dy) / lengthSquared;
            t = Math.Max(0, Math.Min(1, t));
            return Distance(px, py, ax + t * dx, ay + t * dy);
        }
    }
}
