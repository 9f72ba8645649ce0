/*
 * Tests each built-in point-set filter on a small pixel outline through Run. Run configures the
 * filter with Init from "key=value" text, then calls Filter with a PointSetFilterContext that
 * holds the original points and the bit data. Results are compared by their Point only. The last
 * test checks that the shared PointSetFilterManager skips a filter name it cannot find and still
 * filters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Soltazo.Kn.Trace.Server.Trace;
using Soltazo.Kn.Trace.Server.Trace.Interfaces;
using Soltazo.Kn.Trace.Server.Trace.Plugins;
using Xunit;

namespace Soltazo.Kn.Trace.Server.Tests
{
    /// <summary>
    /// The built-in filters with config.xml's settings, each on a small outline in pixels.
    /// </summary>
    public class PointSetFilterTests
    {
        /// <summary>
        /// Reads flat x, y pairs and gives each point its pair index. Because of the integer
        /// division, an odd last value is ignored.
        /// </summary>
        private static TracePoint[] Points(params int[] xy)
        {
            return Enumerable.Range(0, xy.Length / 2).Select(i => new TracePoint(new Point(xy[2 * i], xy[2 * i + 1]), i)).ToArray();
        }

        /// <summary>
        /// Settings are split on spaces and then at '='. An empty string gives an empty dictionary,
        /// and a repeated key makes ToDictionary throw. When no original points are given, the
        /// input points stand in as the original.
        /// </summary>
        private static Point[] Run(IPointSetFilter filter, string settings, TracePoint[] points, TracePoint[] original = null, byte[][] bitData = null)
        {
            filter.Init(settings.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToDictionary(s => s.Split('=')[0], s => s.Split('=')[1]));
            return filter.Filter(points, new PointSetFilterContext(original ?? points, bitData)).Select(p => p.Point).ToArray();
        }

        [Fact]
        public void SimplifyPolylineDropsPointsNearTheChord()
        {
            // The point (10, 1) is 1 px from the chord between (0, 0) and (20, 0), which is within
            // maxDistance 1.5, so it is dropped. The four corners stay.
            Assert.Equal(
                Points(0, 0, 20, 0, 20, 20, 0, 20).Select(p => p.Point),
                Run(new SimplifyPolyline(), "minDistance=3 maxDistance=1.5", Points(0, 0, 10, 1, 20, 0, 20, 20, 0, 20)));
        }

        [Fact]
        public void FilterPointGroupsDropsPointsNearTheLineOfTheirRun()
        {
            // The point (5, 1) is 1 px from the line between (0, 0) and (10, 0), which is within
            // tolerance 2.
            Assert.Equal(
                Points(0, 0, 10, 0, 10, 10, 0, 10).Select(p => p.Point),
                Run(new FilterPointGroups(), "tolerance=2", Points(0, 0, 5, 1, 10, 0, 10, 10, 0, 10)));
        }

        [Fact]
        public void AddMissingPointsPutsBackTheFarthestOriginalPoint()
        {
            // The edge from (10, 0) to (0, 10) lies on x + y = 10. Of the original points between
            // these two ends, (10, 5) and (5, 10) are 3.54 px from it, and (10, 10) is 7.07 px
            // from it. Only (10, 10) is beyond maxDistance 4, so it is inserted. The other
            // original points then lie on the new edges.
            Assert.Equal(
                Points(0, 0, 10, 0, 10, 10, 0, 10).Select(p => p.Point),
                Run(new AddMissingPoints(), "maxDistance=4", Points(0, 0, 10, 0, 0, 10), Points(0, 0, 5, 0, 10, 0, 10, 5, 10, 10, 5, 10, 0, 10, 0, 5)));
        }

        [Fact]
        public void FindExtremsKeepsTheCornersOfASquare()
        {
            // A 40 px square is traced pixel by pixel, clockwise, giving 160 points. Each side
            // stops one step before the next side's first point, so no point appears twice.
            List<int> xy = new List<int>();
            for (int i = 0; i < 40; i++)
            {
                xy.AddRange(new[] { i, 0 });
            }
            for (int i = 0; i < 40; i++)
            {
                xy.AddRange(new[] { 40, i });
            }
            for (int i = 40; i > 0; i--)
            {
                xy.AddRange(new[] { i, 40 });
            }
            for (int i = 40; i > 0; i--)
            {
                xy.AddRange(new[] { 0, i });
            }

            Point[] corners = { new Point(0, 0), new Point(40, 0), new Point(40, 40), new Point(0, 40) };
            Point[] result = Run(new FindExtrems(), "dist=10000 stepCount=27", Points(xy.ToArray()));

            // The check runs both ways. Every corner has a result within 2 px, and every result is
            // within 2 px of a corner, so no extra points are allowed.
            Assert.All(corners, c => Assert.Contains(result, p => Geometry.PointDistance(p, c) <= 2));
            Assert.All(result, p => Assert.Contains(corners, c => Geometry.PointDistance(p, c) <= 2));
        }

        [Fact]
        public void FindVertexisSnapsACutCornerToTheEdgesIntersection()
        {
            // The corner at (40, 40) is cut by the points (40, 38) and (38, 40), with (39, 39) in
            // the original between them. The expected result replaces the cut with (40, 40), where
            // the edges x = 40 and y = 40 meet.
            Assert.Equal(
                Points(0, 0, 40, 0, 40, 40, 0, 40).Select(p => p.Point),
                Run(new FindVertexis(), "maxInnerDist=15 minOuterDist=5 tolerance=3 tolerance2=20 minAngle=30",
                    Points(0, 0, 40, 0, 40, 38, 38, 40, 0, 40), Points(0, 0, 40, 0, 40, 38, 39, 39, 38, 40, 0, 40)));
        }

        [Fact]
        public void LineWidthCorrectionMovesTheOutlineToThePenStrokesMiddle()
        {
            // pen 3 px wide from 10 to 49, traced on its inner side (12 and 47), object inside
            byte[][] bitData = Enumerable.Range(0, 60).Select(y => Enumerable.Range(0, 60).Select(x =>
            {
                // d is how far a pixel lies inside the square 10..49, measured to its nearest
                // side. It is negative outside the square.
                int d = Math.Min(Math.Min(x - 10, 49 - x), Math.Min(y - 10, 49 - y));
                // Outside the square the value is 0. At d = 0 or 1 it is 1, at d = 2 it is 4, and
                // further in it is 2. The three rings d = 0 to 2 (for example rows 10, 11 and 12)
                // form the pen band.
                return (byte)(d < 0 ? 0 : d < 2 ? 1 : d == 2 ? 4 : 2);
            }).ToArray()).ToArray();

            // The band 10–12 has its middle at 11, and the band 47–49 has its middle at 48. So
            // each traced side moves one pixel outward.
            Assert.Equal(
                Points(11, 11, 48, 11, 48, 48, 11, 48).Select(p => p.Point),
                Run(new LineWidthCorrection(), "", Points(12, 12, 47, 12, 47, 47, 12, 47), null, bitData));
        }

        [Fact]
        public void LineWidthCorrectionShiftsNothingWhereItMeasuresNothing()
        {
            // all pen: neither track nor background within 10 px of any edge
            byte[][] bitData = Enumerable.Range(0, 60).Select(y => Enumerable.Repeat((byte)1, 60).ToArray()).ToArray();

            // With every pixel pen, the outline comes back unchanged. The second check shows that
            // a repeated corner, which makes a zero-length edge, is kept as it is and does not
            // make Filter throw.
            Assert.Equal(
                Points(12, 12, 47, 12, 47, 47, 12, 47).Select(p => p.Point),
                Run(new LineWidthCorrection(), "", Points(12, 12, 47, 12, 47, 47, 12, 47), null, bitData));
            // a corner given twice makes an edge of length zero
            Assert.Equal(
                Points(12, 12, 47, 12, 47, 12, 47, 47, 12, 47).Select(p => p.Point),
                Run(new LineWidthCorrection(), "", Points(12, 12, 47, 12, 47, 12, 47, 47, 12, 47), null, bitData));
        }

        [Fact]
        public void UnavailableFilterNameIsSkippedWithItsMessage()
        {
            // Console output is redirected so the manager's message can be read. The finally block
            // puts the real console back even if AddFilter throws.
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Instance is one shared object, so whatever this call adds stays for later users
                // of the manager.
                PointSetFilterManager.Instance.AddFilter("NoSuchFilter", new Dictionary<string, string>());
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("PointSet filter NoSuchFilter not available.", output.ToString());
            TracePoint[] points = Points(0, 0, 10, 0, 10, 10);
            // After the unknown name, filtering still returns points equal to the input.
            Assert.Equal(points, PointSetFilterManager.Instance.Filter(points, new PointSetFilterContext(points, null)));
        }
    }
}
