/*
 * Removes vertices of a closed polyline that barely change its shape, in one forward pass. For
 * each node it steps back to a predecessor ax and forward to a successor cx, each at least
 * minDistance away, wrapping around the list. It drops the node if every point in between, and the
 * node itself, lie within maxDistance of the line ax–cx. Removals take effect at once, so later
 * nodes are judged against the thinned list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Soltazo.Kn.Trace.Server.Trace.Interfaces;
using System.Globalization;

namespace Soltazo.Kn.Trace.Server.Trace.Plugins
{
    [PointSetFilter("SimplifyPolyline")]
    class SimplifyPolyline : IPointSetFilter, IConfigurable
    {
        /// <summary>
        /// Both thresholds stay 0 until Init sets them. With maxDistance 0, no node is removed,
        /// because no distance is below 0.
        /// </summary>
        private double minDistance;

        private double maxDistance;

        public SimplifyPolyline() { }

        public TracePoint[] Filter(TracePoint[] points, IPointSetFilterContext context)
        {
            LinkedList<TracePoint> ll = new LinkedList<TracePoint>(points);

            // Needs at least one point: for an empty array First is null, and the first access to
            // it throws.
            LinkedListNode<TracePoint> node = ll.First;
            while (true)
            {
                bool skip = false;
                LinkedListNode<TracePoint> ax = node.Previous;
                if (ax == null) ax = ll.Last;
                while (!skip && Geometry.PointDistance(ax.Value.Point, node.Value.Point) < minDistance)
                {
                    ax = ax.Previous;
                    if (ax == null) ax = ll.Last;
                    // Coming back to node means every other point is within minDistance, so the
                    // node is kept.
                    if (ax == node) skip = true;
                }
                LinkedListNode<TracePoint> cx = node.Next;
                if (cx == null) cx = ll.First;
                while (!skip && Geometry.PointDistance(node.Value.Point, cx.Value.Point) < minDistance)
                {
                    cx = cx.Next;
                    if (cx == null) cx = ll.First;
                    if (cx == ax) skip = true;
                }
                LinkedListNode<TracePoint> bx = ax.Next;
                if (bx == null) bx = ll.First;
                // Stops at the first node whose coordinates equal cx's, and skips nodes at node's
                // own position.
                while (!skip && bx.Value.Point != cx.Value.Point)
                {
                    if (bx.Value.Point != node.Value.Point)
                    {
                        double dist = Geometry.LineFromPointDistance(ax.Value.Point, cx.Value.Point, bx.Value.Point);
                        if (dist > maxDistance) skip = true;
                    }
                    bx = bx.Next;
                    if (bx == null) bx = ll.First;
                }

                if (!skip)
                {
                    double distl = Geometry.LineFromPointDistance(ax.Value.Point, cx.Value.Point, node.Value.Point);
                    if (distl < maxDistance)
                    {
                        // The next node is read before Remove, since a removed LinkedListNode no
                        // longer links to its neighbours.
                        LinkedListNode<TracePoint> someNode = node;
                        node = node.Next;
                        ll.Remove(someNode);
                        if (node == null) break;
                        continue;
                    }
                }
                node = node.Next;
                if (node == null) break;
            }

            return ll.ToArray();
        }

        public void Init(IDictionary<string, string> confValues)
        {
            if (confValues.ContainsKey("minDistance"))
            {
                minDistance = double.Parse(confValues["minDistance"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: SimplifyPolyline.minDistance missing.");

            if (confValues.ContainsKey("maxDistance"))
            {
                maxDistance = double.Parse(confValues["maxDistance"], CultureInfo.InvariantCulture);
            }
            else Console.WriteLine("Plugin init configuration error: SimplifyPolyline.maxDistance missing.");
        }
    }
}
