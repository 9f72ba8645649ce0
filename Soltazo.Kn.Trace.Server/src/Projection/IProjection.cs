/*
 * Converts geographic points to plane XY coordinates and back.
 */
namespace Soltazo.Kn.Trace.Server.Projection
{
    public interface IProjection
    {
        PointD LatLon2XY(PointGeo pt);

        PointGeo XY2LatLon(PointD pt);
    }
}
