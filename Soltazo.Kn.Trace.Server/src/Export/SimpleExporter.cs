/*
 * Turns a traced polygon into plain text: each point becomes "lat;lon" with six invariant decimals
 * and the points are joined by "|", e.g. (50.1, 14.5), (50.2, 14.6) gives
 * "50.100000;14.500000|50.200000;14.600000"; an empty array yields "".
 */
using Soltazo.Kn.Trace.Server.Projection;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Soltazo.Kn.Trace.Server.Export
{
    class SimpleExporter : IExporter
    {
        private static NumberFormatInfo fi = NumberFormatInfo.InvariantInfo;

        public SimpleExporter()
        {
        }

        public string Transform(PointGeo[] points)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PointGeo pt in points)
            {
                sb.Append(pt.Lat.ToString("F6", fi) + ";" + pt.Lon.ToString("F6", fi) + "|");
            }

            return sb.ToString().TrimEnd('|');
        }
    }
}
