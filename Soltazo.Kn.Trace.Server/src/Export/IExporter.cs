/*
 * Turns an array of geographic points into one text result.
 */
using Soltazo.Kn.Trace.Server.Projection;

namespace Soltazo.Kn.Trace.Server.Export
{
    interface IExporter
    {
        string Transform(PointGeo[] points);
    }
}
