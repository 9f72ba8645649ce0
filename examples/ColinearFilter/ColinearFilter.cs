using System.Collections.Generic;
using Soltazo.Kn.Trace.Server.Trace.Interfaces;

namespace Soltazo.Kn.Trace.Server.Examples
{
    /// <summary>
    /// Example plugin: drops every point that lies on the line through its neighbours. Built
    /// against the Interfaces part only; its DLL goes into plugins/ beside the server.
    /// </summary>
    [PointSetFilter("Colinear")]
    public class ColinearFilter : IPointSetFilter, IConfigurable
    {
        public ColinearFilter() { }

        public TracePoint[] Filter(TracePoint[] points, IPointSetFilterContext context)
        {
            if (points.Length < 3)
                return points;

            // filter out points that are colinear
            List<TracePoint> filtered = new List<TracePoint>();
            TracePoint point1 = points[0];
            filtered.Add(point1);
            TracePoint point2 = points[1];

            for (int i = 2; i < points.Length; i++)
            {
                TracePoint point3 = points[i];
                if (!Colinear(point1, point2, point3))
                {
                    filtered.Add(point2);
                }
                point1 = point2;
                point2 = point3;
            }
            filtered.Add(point2);

            return filtered.ToArray();
        }

        private static bool Colinear(TracePoint a, TracePoint b, TracePoint c)
        {
            return (b.Point.X - a.Point.X) * (c.Point.Y - a.Point.Y) == (b.Point.Y - a.Point.Y) * (c.Point.X - a.Point.X);
        }

        public void Init(IDictionary<string, string> confValues)
        {
        }
    }
}
