using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Soltazo.Kn.Trace.Server.Trace.Interfaces;
using System.Globalization;

namespace Soltazo.Kn.Trace.Server.Trace.Plugins
{
    /// <summary>
    /// Snaps corners: where two longer edges are joined by a cluster of short segments, the cluster
    /// is replaced by the edges' intersection point. Repeats until nothing changes.
    /// </summary>
    [PointSetFilter("FindVertexis")]
    class FindVertexis : IPointSetFilter, IConfigurable
    {
        // lehetseges belso pont tavolsag maximuma
        private double maxInnerDist = 15;
        // lehetseges ket kulso pont tavolsaganak minimuma
        private double minOuterDist = 5;
        // a pontoknak nem mehetnek: az egyenestol kijjebb, az eredeti vonal ala, a talalt pont alala, maximum ennyivel
        private double tolerance = 3;
        // a talalt pontnak ennyivel kell kozelebb lennie a belso 2 ponthoz, mint a kozote levo tavolsag
        private double tolerance2 = 20;
        // a 2 egyenes amit keresunk ilyen szognel dolhet metsze egymast (nem lehet azonos)
        private double minAngle = 30;

        public FindVertexis() { }

        public TracePoint[] Filter(TracePoint[] sourcePoints, IPointSetFilterContext context)
        {
            List<TracePoint> points = new List<TracePoint>(sourcePoints);

            bool stable = false;

            // After each replacement indices shift, so the scan restarts from o = 0.
            while (!stable)
            {
                stable = true;
                for (int o = 0; o < points.Count; o++)
                { // o - belso pont az eltolodasehoz

                    if (points.Count < 4)
                    { // split ends, do not work with short cicrles
                        break;
                    }

                    List<TracePoint> inner = new List<TracePoint>(); // belso pontok

                    TracePoint p = points[o % points.Count];
                    TracePoint p2 = points[(o + 1) % points.Count];
                    if (Geometry.PointDistance(p.Point, p2.Point) < minOuterDist)
                    { // ha a belso pont nem elegge tavol
                        continue;
                    }


                    // keresunk egy, a belso ponttol nem elegge tavoli kulso pontot, ami nem valamelyik belso pont
                    TracePoint p3 = new TracePoint();
                    TracePoint p4 = new TracePoint();
                    // termS..termO is the circular index range to delete after p2 is replaced by
                    // p5.
                    int termS = (o + 2) % points.Count;
                    int termO = -1;

                    inner.Add(p2);
                    // Looks up to 23 points ahead for the next edge longer than minOuterDist; p3
                    // and p4 are its endpoints.
                    for (int i = 2; i < 25; i++)
                    {
                        p3 = points[(o + i) % points.Count];
                        inner.Add(p3);
                        p4 = points[(o + i + 1) % points.Count];

                        if (Geometry.PointDistance(p3.Point, p4.Point) > minOuterDist)
                        { // ha a kulso pont meg elegge tavol
                            termO = (o + i) % points.Count;
                            break;
                        }
                    }

                    if (termO < 0)
                    { // nem talalt kulso pontot
                        continue;
                    }
                    if (Geometry.PointDistance(p2.Point, p3.Point) > maxInnerDist)
                    { // ha a ket belso pont tul tavol van
                        continue;
                    }
                    // AngleOfLines can return up to 360, so nearly antiparallel edges also pass
                    // this test.
                    if (Geometry.AngleOfLines(p.Point, p2.Point, p3.Point, p4.Point) < minAngle)
                    { // a ket egyenes szoge tul kicsi
                        continue;
                    }
                    // ket egyenes metszespontja
                    TracePoint p5 = new TracePoint(Geometry.LineIntersection(p.Point, p2.Point, p3.Point, p4.Point), -1);

                    // a tavolsag a legkozelebbi pont az eredetibol (legkozelebbi elveszik)
                    double min = double.MaxValue;

                    int origterm1 = points[(termS - 1 + points.Count) % points.Count].Index;
                    int origterm2 = points[termO].Index;
                    // A point created by this filter has Index -1, so the range falls back to the
                    // whole original set. The range is computed but the search below always scans
                    // all original points.
                    if (origterm1 == -1 || origterm2 == -1)
                    {
                        origterm1 = 0;
                        origterm2 = context.OriginalPoints.Length - 1;
                    }
                    for (int i = 0; i < context.OriginalPoints.Length; i++)
                    { // lemaradt pontoknt kezeli, belsokon nem is fut at
                        min = Math.Min(min, Geometry.PointDistance(context.OriginalPoints[i % context.OriginalPoints.Length].Point, p5.Point));
                    }

                    // The corner must lie within 4 of some original traced point, otherwise the
                    // intersection is rejected. This is a hard-coded constant, not a setting.
                    if (min >= 4)
                    { // nem talalt minden 4 tavolsaghoz illo pontot
                        continue;
                    }


                    double maxerr = 0;
                    foreach (TracePoint x in inner)
                    {
                        // Every skipped point, including p3, must lie within tolerance of one of
                        // the two edge lines.
                        double cerr = Math.Min(
                            Geometry.LineFromPointDistance(p.Point, p2.Point, x.Point),
                            Geometry.LineFromPointDistance(p3.Point, p4.Point, x.Point));
                        maxerr = Math.Max(maxerr, cerr);
                    }
                    if (maxerr > tolerance)
                    {
                        continue;
                    }

                    if (Geometry.PointDistance(p5.Point, p2.Point) > tolerance2 ||
                        Geometry.PointDistance(p5.Point, p3.Point) > tolerance2)
                    {
                        continue;
                    }


                    // p2 becomes the corner and p3 onward through termO is removed. The else
                    // branch handles a range that wraps past the end of the list.
                    points[(o + 1) % points.Count] = p5;
                    if (termS <= termO) points.RemoveRange(termS, termO - termS + 1);
                    else
                    {
                        points.RemoveRange(termS, points.Count - termS);
                        points.RemoveRange(0, termO + 1);
                    }
                    stable = false;
                    break;
                }
            }
            
            return points.ToArray();
        }

        public void Init(IDictionary<string, string> confValues)
        {
            if (confValues.ContainsKey("maxInnerDist"))
            {
                maxInnerDist = double.Parse(confValues["maxInnerDist"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: FindVertexis.maxInnerDist missing.");
            if (confValues.ContainsKey("minOuterDist"))
            {
                minOuterDist = double.Parse(confValues["minOuterDist"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: FindVertexis.minOuterDist missing.");
            if (confValues.ContainsKey("tolerance"))
            {
                tolerance = double.Parse(confValues["tolerance"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: FindVertexis.tolerance missing.");
            if (confValues.ContainsKey("tolerance2"))
            {
                tolerance2 = double.Parse(confValues["tolerance2"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: FindVertexis.tolerance2 missing.");
            if (confValues.ContainsKey("minAngle"))
            {
                minAngle = double.Parse(confValues["minAngle"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: FindVertexis.minAngle missing.");
        }
    }
}
