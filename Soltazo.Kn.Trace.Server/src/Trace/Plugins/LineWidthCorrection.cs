/*
 * Moves each vertex of a closed polygon sideways so its edges follow the traced line in the
 * classified bitmap. For every edge, sample points near each end are probed along the edge normal
 * on both sides for the first TRACK pixel and the first BACKGROUND pixel. The two typical
 * distances give one correction per edge end. Unusable corrections are filled from usable ones,
 * clamped and turned into normal vectors. Each vertex then merges its outgoing edge's start vector
 * with its incoming edge's end vector through Geometry.CombineVectors, and the input array is
 * updated in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Soltazo.Kn.Trace.Server.Trace.Interfaces;

namespace Soltazo.Kn.Trace.Server.Trace.Plugins
{
    [PointSetFilter("LineWidthCorrection")]
    class LineWidthCorrection : IPointSetFilter, IConfigurable
    {

        /// <summary>
        /// Pixel classes stored in BitData. Only BACKGROUND and TRACK are looked for, and PEN
        /// stands for a pixel that could not be read.
        /// </summary>
        const byte BACKGROUND = 0;
        const byte PEN = 1;
        const byte OBJECT = 2;
        const byte BORDER = 3;
        const byte TRACK = 4;


        public LineWidthCorrection() { }

        public TracePoint[] Filter(TracePoint[] points, IPointSetFilterContext context)
        {
            // Fractions along the edge from 0 to 0.5. Phase 1 mirrors them to 1.0 down to 0.5, so
            // each phase probes the half of the edge nearer its own end.
            float[] param = new float[] { 0.0f, 0.05f, 0.1f, 0.15f, 0.2f, 0.25f, 0.3f, 0.4f, 0.5f };

            SizeF[] shifts = new SizeF[points.Length];
            // One correction per phase and edge; null marks an edge end without a usable
            // measurement.
            float?[,] correctionData = new float?[ 2, points.Length];
            SizeF[,] vectorData = new SizeF[ 2, points.Length];

            for (int i = 0; i < points.Length; i++)
            {

                Point a = points[i].Point;
                Point b = points[(i + 1) % points.Length].Point;
                float length = (float)Geometry.PointDistance(a, b);

                // phase: 0 - inner, 1 - outer
                for (int phase = 0; phase < 2; phase++)
                {

                    // dist1 holds signed TRACK distances and dist2 signed BACKGROUND distances,
                    // one per sample; positive means the plus-normal side.
                    int[] dist1 = new int[param.Length];
                    int[] dist2 = new int[param.Length];
                    for (int param_i = 0; param_i < param.Length; param_i++)
                    {
                        float p = param[param_i];
                        if (phase == 1)
                            p = 1.0f - p;
                        // Linear interpolation: with a=(0,0), b=(20,0) and p=0.25, the sample is
                        // (5,0).
                        PointF p2 = new PointF(a.X * (1.0f - p) + b.X * p, a.Y * (1.0f - p) + b.Y * p);

                        bool foundTrack = false;
                        bool foundBackground = false;
                        for (int v = 0; ; v++)
                        {
                            // Steps v = 0 through 10 are probed, eleven in all; the pixels at v =
                            // 10 are still read before the loop ends.
                            bool bad = v >= 10;
                            // (a.Y − b.Y, b.X − a.X)/length is the unit normal; for a=(0,0),
                            // b=(20,0) it is (0,1), so the plus side is +Y.
                            PointF px = p2 + new SizeF((a.Y - b.Y) / length * v, (-a.X + b.X) / length * v);
                            Point pxi = new Point((int)Math.Round(px.X), (int)Math.Round(px.Y));

                            PointF mx = p2 - new SizeF((a.Y - b.Y) / length * v, (-a.X + b.X) / length * v);
                            Point mxi = new Point((int)Math.Round(mx.X), (int)Math.Round(mx.Y));

                            // BitData is indexed [row][column]. An out-of-range pixel throws and
                            // is swallowed by its empty catch, so that side just finds nothing
                            // (PEN) while the other side is still looked at.
                            byte valP = PEN;
                            byte valM = PEN;
                            try
                            {
                                valP = context.BitData[pxi.Y][pxi.X];
                            }
                            catch { }
                            try
                            {
                                valM = context.BitData[mxi.Y][mxi.X];
                            }
                            catch { }
                            if (!foundTrack)
                            {
                                // A TRACK hit on the minus side records a negative distance, and
                                // the minus side wins if both sides hit at the same step.
                                if (valP == TRACK)
                                {
                                    foundTrack = true;
                                    dist1[param_i] = v;
                                }
                                if (valM == TRACK)
                                {
                                    foundTrack = true;
                                    dist1[param_i] = -v;
                                }
                            }
                            if (!foundBackground)
                            {
                                if (valP == BACKGROUND)
                                {
                                    foundBackground = true;
                                    dist2[param_i] = v;
                                }
                                if (valM == BACKGROUND)
                                {
                                    foundBackground = true;
                                    dist2[param_i] = -v;
                                }
                            }

                            // Unfound distances get sentinels that sort to opposite ends: a
                            // missing TRACK sorts last and a missing BACKGROUND sorts first. So
                            // the third-smallest BACKGROUND value is a sentinel once three samples
                            // miss it, but the TRACK value only once seven do.
                            if (bad)
                            {
                                if (!foundTrack)
                                    dist1[param_i] = int.MaxValue - 1;
                                if (!foundBackground)
                                    dist2[param_i] = int.MinValue + 1;
                                break;
                            }

                            if (foundTrack && foundBackground)
                                break;
                        }

                    }

                    // The midpoint between the typical TRACK and BACKGROUND distances. A sentinel
                    // makes it huge, so the check below nulls it; it is taken in float, as two
                    // sentinels subtracted as int overflow to a small value.
                    float? adjust = ((float)AbsMin(dist2, false) - AbsMin(dist1, true)) / 2.0f;
                    // something bad happened, ignore correction
                    if (Math.Abs(adjust.Value) > 20)
                        adjust = null;
                    // too short lines screw up things
                    if (length < 15)
                        adjust = null;

                    // Example: a third-smallest BACKGROUND distance of 3 and TRACK distance of −1
                    // give (3 − (−1)) / 2 = 2.
                    correctionData[phase, i] =  adjust;
                }

            }

            // postprocess correction data
            for (int i = 0; i < points.Length; i++)
            {
                Point a = points[i].Point;
                Point b = points[(i + 1) % points.Length].Point;
                float length = (float)Geometry.PointDistance(a, b);

                // An edge between two equal points has no normal, so it shifts nothing.
                if (length == 0)
                    continue;

                for (int phase = 0; phase < 2; phase++)
                {
                    float? c = correctionData[phase, i];
                    // search for neighbourhoods
                    if (c == null)
                    {
                        // A null is replaced by the mean of the nearest usable values of the same
                        // phase, searching forward and backward around the polygon. If only one
                        // exists, both searches find it; if none exist, the result is 0, so there
                        // is no shift. Example: 4 ahead and 2 behind give 3.
                        float r1 = 0;
                        for (int k = 1; k < points.Length; k++)
                        {
                            if (correctionData[phase, (i + k) % points.Length] != null)
                            {
                                r1 = correctionData[phase, (i + k) % points.Length].Value;
                                break;
                            }
                        }
                        float r2 = 0;
                        for (int k = 1; k < points.Length; k++)
                        {
                            if (correctionData[phase, (i + points.Length - k) % points.Length] != null)
                            {
                                r2 = correctionData[phase, (i + points.Length - k) % points.Length].Value;
                                break;
                            }
                        }
                        c = (r2 + r1) / 2;
                    }
                    // Clamps to ±10.1, so 12 becomes 10.1 and −15 becomes −10.1.
                    if (Math.Abs(c.Value) > 10.1f)
                        c = Math.Sign(c.Value) * 10.1f;
                    
                    SizeF v = new SizeF((a.Y - b.Y) / length * c.Value, (-a.X + b.X) / length * c.Value);
                    // Phase 0 belongs to the edge's start vertex i and phase 1 to its end vertex i
                    // + 1, so every vertex gets one vector from each adjoining edge.
                    if (phase == 0)
                        vectorData[phase, i] = v;
                    else
                        vectorData[phase, (i + 1) % points.Length] = v;
                }


            }

            for (int i = 0; i < points.Length; i++)
            {
                // shifts starts at zero, so this stores the combined shift: (2,0) and (0,3) give
                // (2,3), and parallel vectors give their average.
                shifts[i] += Geometry.CombineVectors(vectorData[0, i], vectorData[1, i]);
            }

            for (int i = 0; i < points.Length; i++)
            {
                // The int cast truncates toward zero, so 2.9 moves the point by 2 and −2.9 by −2;
                // Index is kept.
                points[i] = new TracePoint(points[i].Point + new Size((int)(shifts[i].Width), (int)(shifts[i].Height)), points[i].Index);
            }


            
            return points;
        }
        /// <summary>
        /// Sorts the array and returns its third smallest value.
        /// </summary>
        private int AbsMin(int[] array, bool inner)
        {
            Array.Sort(array);
            // Sorting is done in place on the passed array. Index 2 needs at least three entries,
            // which the nine samples provide.
            return array[2];
        }

        /// <summary>
        /// Takes no settings; the configuration is not read.
        /// </summary>
        public void Init(IDictionary<string, string> confValues)
        {
            
        }
    }
}
