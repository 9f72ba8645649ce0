/*
 * Flags contour points that are local extremes of distance to far-off targets in many directions.
 * For each of stepCount directions spread evenly over 360°, a target is placed dist units from the
 * origin. Each point's distance to that target is smoothed with its circular neighbours. An index
 * is flagged when it beats both neighbours, and the values ten positions away by more than 2.
 * Flags accumulate across directions, and flagged points come back in input order; stepCount 0 or
 * an empty input yields none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Soltazo.Kn.Trace.Server.Trace.Interfaces;
using System.Globalization;

namespace Soltazo.Kn.Trace.Server.Trace.Plugins
{
    [PointSetFilter("FindExtrems")]
    class FindExtrems : IPointSetFilter, IConfigurable
    {
        private int dist = 10000;
        private int stepCount = 27;

        public FindExtrems() { }

        public TracePoint[] Filter(TracePoint[] points, IPointSetFilterContext context)
        {
            int n = points.Length;

            bool[] isExtrem = new bool[n];

            for (int step = 0; step < stepCount; step++)
            {
                // get target point
                double angle = (360.0 / stepCount * step) / 180.0 * Math.PI;
                // With the defaults the step is 360/27 ≈ 13.33°, so step 1 lands at (9730, 2306)
                // after truncation.
                Point targetp = new Point((int)(Math.Cos(angle) * dist), (int)(Math.Sin(angle) * dist));

                // calculate distances from target
                double[] dists = new double[n];
                for (int i = 0; i < n; i++)
                {
                    Point p = points[i].Point;
                    dists[i] = Math.Sqrt((targetp.X - p.X) * (targetp.X - p.X) + (targetp.Y - p.Y) * (targetp.Y - p.Y));
                }

                // local averaging
                for (int blurpasses = 0; blurpasses < 1; blurpasses++)
                {
                    double[] newdists = new double[n];
                    for (int i = 0; i < n; i++)
                    {
                        // This is a sum of three, not a mean, so the ±2 margins below apply to
                        // summed distances.
                        newdists[i] = dists[i % n] + dists[(i + 1) % n] + dists[(i + n - 1) % n];
                    }
                    dists = newdists;
                }

                // find maximum
                for (int i = 0; i < n; i++)
                {
                    // Wraps i − 10 into range: with n = 30 and i = 3, −7 % 30 is −7, giving 23.
                    int back = ((i - 10) % n + n) % n;
                    // Using >= on one side and > on the other flags only the first index of a flat
                    // run, for maxima and minima alike.
                    if (dists[i] >= dists[(i + 1) % n] && dists[i] > dists[(i + n - 1) % n] &&
                        dists[i] > dists[(i + 10) % n] + 2 && dists[i] > dists[back] + 2)
                    {
                        isExtrem[i] = true;
                    }
                    else if (dists[i] <= dists[(i + 1) % n] && dists[i] < dists[(i + n - 1) % n] &&
                        dists[i] < dists[(i + 10) % n] - 2 && dists[i] < dists[back] - 2)
                    {
                        isExtrem[i] = true;
                    }
                }
            }

            // find extrem points
            List<TracePoint> result = new List<TracePoint>();
            for (int i = 0; i < points.Length; i++)
            {
                if (isExtrem[i])
                    result.Add(points[i]);
            }

            return result.ToArray();
        }

        public void Init(IDictionary<string, string> confValues)
        {
            if (confValues.ContainsKey("dist"))
            {
                dist = int.Parse(confValues["dist"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: FindExtrems.dist missing.");

            if (confValues.ContainsKey("stepCount"))
            {
                stepCount = int.Parse(confValues["stepCount"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: FindExtrems.stepCount missing.");
        }
    }
}
