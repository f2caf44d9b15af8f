/*
 * Builds the geometry of a curved grid: slanted straight longitude lines and sine-shaped latitude
 * lines, each taken from offset tables. Intersection finds where one line of each kind crosses by
 * bisection. CellPath traces the outline of the cell between adjacent lines, subdividing the
 * curved latitude edges with LatitudeCurve.
 */
using Avalonia;
using System;
using System.Collections.Generic;
using System.Reactive;
using static MultiSensorSetupWizard.Controls.GridGenerator;

namespace MultiSensorSetupWizard.Controls
{
    static class GridGenerator
    {
        public static readonly int Width = 480;
        public static readonly int Height = 360;
        private const double IntersectionDelta = 0.1;
        private const double CurveDelta = -0.99939082702;

        public static readonly int LongitudeLines = 10;

        public static int YGridOffset
        {
            get { return 0; }
        }

        private static readonly int[] s_longitudeLineAngles = new int[] { 155, 150, 130, 115, 100, 80, 65, 50, 30, 25 };
        private static readonly int[] s_longitudeLineOffsets = new int[] { 260, 270, 265, 260, 245, 235, 220, 210, 200, 215 };

        public static readonly int LatitudeLines = 6;

        private static readonly int[] s_latitudeLineArcs = new int[] { 1, 1, 30, 60, 110, 110 };

        private static readonly int[] s_latitudeLineOffsets = new int[] { 145, 170, 180, 190, 200, 245 };

        public static readonly int Columns = LongitudeLines - 1;
        public static readonly int Rows = LatitudeLines - 1;

        public static Func<double, Point> LongitudeLine(int line)
        {
            return (double y) =>
            {
                double radians = s_longitudeLineAngles[line] * Math.PI / 180.0;
                return new Point(y * Math.Cos(radians) + s_longitudeLineOffsets[line], y);
            };
        }

        public static Func<double, Point> LatitudeLine(int line)
        {
            return (double x) =>
            {
                double radians = x / 2.66 * Math.PI / 180.0;
                return new Point(x, s_latitudeLineArcs[line] * Math.Sin(radians) + s_latitudeLineOffsets[line] + YGridOffset);
            };
        }

        public static Point Intersection(int longitudeLine, int latitudeLine)
        {
            return Intersection(LongitudeLine(longitudeLine), LatitudeLine(latitudeLine));
        }

        private static Point Intersection(Func<double, Point> longitudeFunc, Func<double, Point> latitudeFunc)
        {
            // Bisects along the longitude line between y = 0 and Height. It stops once the two
            // bracketing points are under IntersectionDelta apart, so it finds at most one
            // crossing.
            double start = 0;
            double end = Height;
            Point A = longitudeFunc(start);
            Point B = longitudeFunc(end);
            for(;;)
            {
                Point C = longitudeFunc((A.Y + B.Y) / 2.0);
                if (Point.Distance(A, B) < IntersectionDelta)
                {
                    return C;
                }

                // When the latitude curve lies above C (smaller y), the crossing lies between A
                // and C.
                if(latitudeFunc(C.X).Y < C.Y)
                {
                    B = C;
                }
                else
                {
                    A = C;
                }
            }
        }

        /// <summary>
        /// Column must stay below Columns and row below Rows, because column + 1 and row + 1 index
        /// the line tables. Longitude edges are straight, so only their end corners are yielded.
        /// </summary>
        public static IEnumerable<Point> CellPath(int column, int row)
        {
            var columnA = LongitudeLine(column);
            var columnB = LongitudeLine(column + 1);
            var rowA = LatitudeLine(row);
            var rowB = LatitudeLine(row + 1);

            var cornerAA = Intersection(columnA, rowA);
            var cornerAB = Intersection(columnA, rowB);
            var cornerBB = Intersection(columnB, rowB);
            var cornerBA = Intersection(columnB, rowA);

            yield return cornerAB;

            foreach (var p in LatitudeCurve(cornerAB, cornerBB, rowB))
            {
                yield return p;
            }

            yield return cornerBB;
            yield return cornerBA;

            foreach (var p in LatitudeCurve(cornerBA, cornerAA, rowA))
            {
                yield return p;
            }

            yield return cornerAA;
        }

        /// <summary>
        /// Yields only the points strictly between start and end, in order. The caller supplies the
        /// endpoints.
        /// </summary>
        private static IEnumerable<Point> LatitudeCurve(Point start, Point end, Func<double, Point> latitudeFunc)
        {
            Point mid = latitudeFunc((start.X + end.X) / 2.0);
            double a = Point.Distance(start, mid);
            double b = Point.Distance(mid, end);
            double c = Point.Distance(start, end);

            if(c < 1.0)
            {
                yield break;
            }

            // The law of cosines gives the cosine of the angle at mid. When that cosine falls
            // below CurveDelta, which is close to -1, the three points are nearly in line and the
            // segment is not split further.
            if ((a * a + b * b - c * c) / (2.0 * a * b) < CurveDelta)
            {
                yield break;
            }
            foreach (var p in LatitudeCurve(start, mid, latitudeFunc))
            {
                yield return p;
            }
            yield return mid;
            foreach (var p in LatitudeCurve(mid, end, latitudeFunc))
            {
                yield return p;
            }
        }
    }
}
