/*
 * Pulls original contour points back into a simplified closed polygon until none lies farther than
 * maxDistance from it. Each pass finds the nearest polygon edge for every original point. It then
 * takes the original point farthest from its nearest edge and inserts it after that edge's start.
 * maxDistance defaults to 4, and Init can override it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Soltazo.Kn.Trace.Server.Trace.Interfaces;
using System.Globalization;

namespace Soltazo.Kn.Trace.Server.Trace.Plugins
{
    [PointSetFilter("AddMissingPoints")]
    class AddMissingPoints : IPointSetFilter, IConfigurable
    {
        private double maxDistance = 4;

        public AddMissingPoints() { }

        public TracePoint[] Filter(TracePoint[] points, IPointSetFilterContext context)
        {
            List<TracePoint> result = new List<TracePoint>(points);
            while (true)
            {
                double maxd = 0;
                int maxnewi = -1;
                int maxi = -1;

                for (int newi = 0; newi < context.OriginalPoints.Length; newi++)
                {
                    // find max distance
                    TracePoint pnewi = context.OriginalPoints[newi];



                    double mind = double.MaxValue;
                    int mini = -1;
                    for (int i = 0; i < result.Count; i++)
                    {
                        
                        // (i + 1) % Count closes the polygon with the last-to-first edge; with a
                        // single point, that edge is the point itself.
                        double d2 = Geometry.DistanceFromSegment(
                            result[i].Point, result[(i + 1) % result.Count].Point, 
                            pnewi.Point);

                        if (mind > d2)
                        {
                            mind = d2;
                            mini = i;
                        }
                    }

                    if (mind > maxd)
                    {
                        maxd = mind;
                        maxnewi = newi;
                        maxi = mini;
                    }

                }


                if (maxd <= maxDistance)
                    break;

                // Inserting at the edge's end splits that edge in two. For the closing edge, maxi
                // + 1 equals Count, so the point is appended.
                result.Insert(maxi + 1, context.OriginalPoints[maxnewi]);
            }
            return result.ToArray();
        }

        public void Init(IDictionary<string, string> confValues)
        {
            if (confValues.ContainsKey("maxDistance"))
            {
                // A missing key only logs and keeps the default; a malformed value makes
                // double.Parse throw.
                maxDistance = double.Parse(confValues["maxDistance"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: AddMissingPoints.maxDistance missing.");
        }
    }
}
