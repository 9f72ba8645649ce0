/*
 * Bundles what each point-set filter may read besides its input: the unfiltered contour points and
 * the classified bitmap as rows of bytes. The arrays are held by reference, not copied.
 */
using Soltazo.Kn.Trace.Server.Trace.Interfaces;

using System.Drawing.Imaging;

namespace Soltazo.Kn.Trace.Server.Trace
{
    class PointSetFilterContext : IPointSetFilterContext
    {
        private TracePoint[] originalPoints;
        private byte[][] bitData;

        public PointSetFilterContext(TracePoint[] originalPoints, byte[][] bitData)
        {
            this.originalPoints = originalPoints;
            this.bitData = bitData;
        }

        public TracePoint[] OriginalPoints { get { return originalPoints; } }
        public byte[][] BitData { get { return bitData; } }
    }
}
