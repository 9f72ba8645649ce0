/*
 * Thins a point sequence by dropping points that sit close to the straight line between their kept
 * neighbours. lastA is the last kept point and lastB a pending candidate. If lastB lies within
 * tolerance of the line from lastA to the next point, it is replaced; otherwise it is kept and
 * becomes the new anchor. The first and last points are always kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Soltazo.Kn.Trace.Server.Trace.Interfaces;
using System.Globalization;

namespace Soltazo.Kn.Trace.Server.Trace.Plugins
{
    [PointSetFilter("FilterPointGroups")]
    class FilterPointGroups : IPointSetFilter, IConfigurable
    {
        private double tolerance = 2;
        public FilterPointGroups() { }

        public TracePoint[] Filter(TracePoint[] points, IPointSetFilterContext context)
        {
            if (points.Length < 4)
                return points;

            List<TracePoint> result = new List<TracePoint>();
            TracePoint lastA = points[0];
            result.Add(lastA);
            TracePoint lastB = points[1];
            TracePoint? new1 = null;

            for (int i = 2; i < points.Length; i++)
            {
                new1 = points[i];
                // Example with tolerance 2: lastA (0,0), lastB (5,1) and next (10,0) give a
                // distance of 1, so (5,1) is dropped.
                if (Geometry.LineFromPointDistance(lastA.Point, new1.Value.Point, lastB.Point) < tolerance)
                {
                    lastB = new1.Value;
                }
                else
                {
                    result.Add(lastB);
                    lastA = lastB;
                    lastB = new1.Value;
                }
            }
            if (new1 != null) result.Add(new1.Value);

            return result.ToArray();
        }

        public void Init(IDictionary<string, string> confValues)
        {
            if (confValues.ContainsKey("tolerance"))
            {
                tolerance = double.Parse(confValues["tolerance"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: FilterPointGroups.tolerance missing.");
        }
    }
}
