/*
 * Extracts the outline around a point in a grid of pixel states as an ordered, clockwise list of
 * points. Trace runs the steps in order: a flood fill from the inner point marks the enclosed
 * background and collects the pen pixels it touches, and a walk orders those pixels into a chain.
 * The chain's orientation is then fixed, and the point-set filter thins it. Every step rewrites
 * the grid given to SetBitmap, so a second trace over the same grid sees the states left by the
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Soltazo.Kn.Trace.Server.Trace.Interfaces;
using Soltazo.Kn.Trace.Server.Trace;

namespace Soltazo.Kn.Trace.Server.Tracer
{
    public class Tracer
    {
        /// <summary>
        /// Input grids use BACKGROUND and PEN. Tracing adds OBJECT for filled area, BORDER for
        /// collected outline and TRACK for outline already ordered.
        /// </summary>
        private const byte PEN = 1;
        private const byte BACKGROUND = 0;
        private const byte OBJECT = 2;
        private const byte BORDER = 3;
        private const byte TRACK = 4;

        private byte[][] bitData;
        
        public Tracer()
        {
        }

        /// <summary>
        /// Nastaví zdrojový bitmap jako pole v poli.
        /// </summary>
        /// <param name="bitData">Data obrazu.</param>
        public void SetBitmap(byte[][] bitData)
        {
            // The grid is kept by reference and Trace changes it in place.
            this.bitData = bitData;
        }

        /// <summary>
        /// Vrátí pole souřadnic bodů reprezentujících hranici na zadaném místě v obrazu.
        /// </summary>
        /// <param name="innerPoint">Vnitřní bod hranice.</param>
        /// <returns>Pole bodů.</returns>
        public Point[] Trace(Point innerPoint)
        {
            Point[] allBorder = FillFloodAndGetBorderPoints(innerPoint);

            // Fewer than three outline pixels cannot enclose an area, so an empty result is
            // returned.
            if (allBorder.Length < 3)
            {
                return new Point[0];
            }

            TracePoint[] sortedBorderPoints = SortBorderPoints(allBorder);

            sortedBorderPoints = MakeClockwise(sortedBorderPoints);

            // ToArray gives the filter its own array, while the context keeps the ordered chain.
            TracePoint[] filtered = sortedBorderPoints.ToArray();

            filtered = PointSetFilterManager.Instance.Filter(filtered, new PointSetFilterContext(sortedBorderPoints, bitData));

            var returnedPoints = new Point[filtered.Length];

            for (int i = 0; i < filtered.Length; i++)
            {
                // Each point is moved one pixel left and up, so (11, 6) is returned as (10, 5).
                returnedPoints[i] = new Point(filtered[i].Point.X - 1, filtered[i].Point.Y - 1);
            }

            return returnedPoints;
        }


        /// <summary>
        /// Breadth-first fill over 4-neighbours. Background turns into OBJECT and spreads, a pen
        /// pixel turns into BORDER and is collected once, and any other state stops the fill.
        /// Neighbours are indexed without a range test, so the start must lie in a region walled in
        /// by non-background pixels.
        /// </summary>
        private Point[] FillFloodAndGetBorderPoints(Point innerPoint)
        {
            List<Point> borderPoints = new List<Point>();

            Queue<Point> open = new Queue<Point>();

            open.Enqueue(innerPoint);

            while (open.Count > 0)
            {
                Point top = open.Dequeue();

                if (bitData[top.Y][top.X] == PEN)
                {
                    bitData[top.Y][top.X] = BORDER;
                    borderPoints.Add(new Point(top.X, top.Y));
                }

                if (bitData[top.Y][top.X] != BACKGROUND)
                {
                    continue;
                }

                bitData[top.Y][top.X] = OBJECT;
                open.Enqueue(new Point(top.X + 1, top.Y));
                open.Enqueue(new Point(top.X - 1, top.Y));
                open.Enqueue(new Point(top.X, top.Y + 1));
                open.Enqueue(new Point(top.X, top.Y - 1));
            }

            return borderPoints.ToArray();
        }

        /// <summary>
        /// Walks the outline from its topmost pixel. Each step marks the current pixel TRACK and
        /// moves to the first BORDER pixel on the smallest square ring around it, from radius 1 to
        /// 5, scanning rows top to bottom and each row left to right. The walk ends when no BORDER
        /// pixel lies within radius 5, so outline pixels it never reaches are left out.
        /// </summary>
        private TracePoint[] SortBorderPoints(Point[] points)
        {
            List<TracePoint> sortedPoints = new List<TracePoint>();
            
            Point current = GetStartPointForSorting(points);
            while (true)
            {
                bitData[current.Y][current.X] = TRACK;

                bool anyFound = false;

                for (int row = 1; row < 6; ++row)
                {
                    if (anyFound)
                        break;

                    for (int dy = -row; dy <= row; ++dy)
                    {
                        if (anyFound)
                            break;

                        for (int dx = -row; dx <= row; ++dx)
                        {
                            // Keeps only cells on the ring's edge: at radius 1 these are the 8
                            // neighbours, and at radius 2 the 16 cells around them.
                            if (Math.Abs(dy) < row && Math.Abs(dx) < row)
                            {
                                continue;
                            }

                            var t = new Point(current.X + dx, current.Y + dy);

                            if (t.X < 0 || t.Y < 0 || t.Y >= bitData.Length || t.X >= bitData[t.Y].Length)
                            {
                                continue;
                            }

                            if (bitData[t.Y][t.X] == BORDER)
                            {
                                // Each point is stored with the count of points before it, which
                                // is its place in walk order.
                                sortedPoints.Add(new TracePoint(current, sortedPoints.Count));
                                current = t;
                                anyFound = true;
                                break;
                            }
                        }
                    }
                }

                if (anyFound) 
                    continue;

                sortedPoints.Add(new TracePoint(current, sortedPoints.Count));
                break;
            }

            return sortedPoints.ToArray();
        }

        /// <summary>
        /// Smallest Y wins; on a tie, the earliest point in the array is kept.
        /// </summary>
        Point GetStartPointForSorting(Point[] points)
        {
            Point start = points[0];
            
            foreach (Point point in points)
            {
                if (point.Y < start.Y)
                {
                    start = point;
                }
            }

            return start;
        }

        /// <summary>
        /// Shoelace sum over the closed chain. With Y pointing down, a positive sum is clockwise on
        /// screen: (0,0),(1,0),(1,1) gives 0 + 1 + 0 = 1. A zero sum counts as not clockwise.
        /// </summary>
        bool IsClockwise(TracePoint[] points)
        {
            double sum = 0;
            
            for (int i = 0; i < points.Length; ++i)
            {
                Point start = points[i % points.Length].Point;
                Point end = points[(i + 1) % points.Length].Point;

                sum += start.X * end.Y - end.X * start.Y;
            }

            return sum > 0;
        }

        /// <summary>
        /// Reverses the order only; each TracePoint keeps the number it was given during the walk.
        /// </summary>
        TracePoint[] Inverse(TracePoint[] points)
        {
            return points.Reverse().ToArray();
        }

        TracePoint[] MakeClockwise(TracePoint[] points)
        {
            if (IsClockwise(points))
                return points;

            return Inverse(points);
        }
    }
}
