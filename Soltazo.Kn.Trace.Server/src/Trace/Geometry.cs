/*
 * Pure 2D helpers for the tracing filters: distance from a point to an infinite line and to a
 * segment, the crossing of two lines, the angle between two directions, and a vector combination
 * used for corner offsets. They share no state; the Point overloads widen to double or float, and
 * the intersection rounds back to integers.
 */
using System;
using System.Drawing;

namespace Soltazo.Kn.Trace.Server.Trace
{
    static class Geometry
    {
        /// <summary>
        /// Writes the line through p1 and p2 as a·x + b1·y + c = 0 and divides the residual at b by
        /// the normal length. Example: p1=(0,0), p2=(4,0), b=(1,3) gives |12|/4 = 3. If p1 equals
        /// p2, the result is 0/0, which is NaN.
        /// </summary>
        public static double LineFromPointDistance(Point p1, Point p2, Point b)
        {
            double a = p1.Y - p2.Y;
            double b1 = p2.X - p1.X;
            double c = -a * p1.X - b1 * p1.Y;
            return Math.Abs(a * b.X + b1 * b.Y + c) / Math.Sqrt(a * a + b1 * b1);
        }

        /// <summary>
        /// Determinant formula for the crossing of the infinite lines ab and cd, evaluated in
        /// float. For parallel lines the shared denominator is 0, and the coordinates become
        /// infinite or NaN.
        /// </summary>
        public static PointF LineIntersectionF(PointF a, PointF b, PointF c, PointF d)
        {
            return new PointF((float)(((a.X * b.Y - a.Y * b.X) * (c.X - d.X) - (a.X - b.X) * (c.X * d.Y - c.Y * d.X)) / ((a.X - b.X) * (c.Y - d.Y) - (a.Y - b.Y) * (c.X - d.X))),
                                (float)(((a.X * b.Y - a.Y * b.X) * (c.Y - d.Y) - (a.Y - b.Y) * (c.X * d.Y - c.Y * d.X)) / ((a.X - b.X) * (c.Y - d.Y) - (a.Y - b.Y) * (c.X - d.X))));
        }
        public static Point LineIntersection(Point a, Point b, Point c, Point d)
        {
            PointF p = LineIntersectionF(new PointF(a.X, a.Y), new PointF(b.X, b.Y), new PointF(c.X, c.Y), new PointF(d.X, d.Y));
            // Math.Round rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
            return new Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        }

        public static double PointDistance(Point x, Point y)
        {
            return Math.Sqrt((x.X - y.X) * (x.X - y.X) + (x.Y - y.Y) * (x.Y - y.Y));
        }

        public static double AngleOfLines(Point a, Point b, Point c, Point d)
        {
            // Atan2 gets (dx, dy), so each angle is measured from the Y axis. The absolute
            // difference in degrees is folded into 0..360, and a difference of exactly 360 folds
            // to 0. Example: a−b=(1,0) gives 90° and c−d=(0,1) gives 0°, so the result is 90.
            return (Math.Abs(Math.Atan2(a.X - b.X, a.Y - b.Y) - Math.Atan2(c.X - d.X, c.Y - d.Y)) / Math.PI * 180 + 720) % 360;
        }
        public static double OrientedAngleOfLines(Point a, Point b, Point c, Point d)
        {
            // The same difference without the absolute value or folding, so the sign keeps the
            // turn direction and the range is (−360, 360).
            return (Math.Atan2(a.X - b.X, a.Y - b.Y) - Math.Atan2(c.X - d.X, c.Y - d.Y)) / Math.PI * 180;
        }

        public static double DistanceFromSegment(Point p1, Point p2, Point b)
        {
            return DistanceFromSegment(b.X, b.Y, p1.X, p1.Y, p2.X, p2.Y);
        }
        public static double DistanceFromSegment(double cx, double cy, double ax, double ay, double bx, double by)
        {
            double r_numerator = (cx - ax) * (bx - ax) + (cy - ay) * (by - ay);
            double r_denomenator = (bx - ax) * (bx - ax) + (by - ay) * (by - ay);
            // r is where c projects onto ab, as a fraction of the segment: 0 at a, 1 at b.
            double r = r_numerator / r_denomenator;
            double retX = ax + r * (bx - ax);
            double retY = ay + r * (by - ay);

            double s = ((ay - cy) * (bx - ax) - (ax - cx) * (by - ay)) / r_denomenator;

            double px = retX, py = retY;
            double distanceLine = Math.Abs(s) * Math.Sqrt(r_denomenator);
            // Inside the segment the perpendicular distance is returned; otherwise the distance to
            // the nearer endpoint. Example: a=(0,0), b=(10,0), c=(15,3) gives r=1.5, so the result
            // is √34 ≈ 5.83. A zero-length segment makes r NaN, which fails this test and falls
            // through to the endpoint distance.
            if (r >= 0 && r <= 1)
                return distanceLine;
            else
            {
                double dist1 = (cx - ax) * (cx - ax) + (cy - ay) * (cy - ay);
                double dist2 = (cx - bx) * (cx - bx) + (cy - by) * (cy - by);

                if (dist1 < dist2)
                {
                    px = ax;
                    py = ay;
                    return Math.Sqrt(dist1);
                }
                else
                {
                    px = bx;
                    py = by;
                    return Math.Sqrt(dist2);
                }
            }
        }

        /// <summary>
        /// For non-parallel a and b, this solves x·a = |a|² and x·b = |b|² by Cramer's rule. The
        /// result is the corner where the two lines offset by a and by b meet. Example: a=(2,0),
        /// b=(0,3) returns (2,3). Parallel or zero vectors fall back to the average.
        /// </summary>
        public static SizeF CombineVectors(SizeF a, SizeF b)
        {
            if (a.Width * b.Height != b.Width * a.Height)
            {
                float a1 = a.Width;
                float b1 = a.Height;
                float a2 = b.Width;
                float b2 = b.Height;

                float x1 = a2 * a2;
                float x2 = b2 * b2;
                float y1 = a1 * a1;
                float y2 = b1 * b1;

                float q = 1.0f / (a1 * b2 - a2 * b1);
                float dxda = (-b1 * x1 - b1 * x2 + y1 * b2 + y2 * b2) * q;
                float dxdb = -(a2 * y1 - a1 * x1 - a1 * x2 + a2 * y2) * q;

                return new SizeF(dxda, dxdb);
            }
            else
                return new SizeF((a.Width + b.Width) / 2, (a.Height + b.Height) / 2);
        }

    }
}
