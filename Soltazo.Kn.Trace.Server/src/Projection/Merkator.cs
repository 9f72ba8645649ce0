/*
 * Provides a spherical Mercator projection in radians. Longitude maps to x = lon·π/180 and
 * latitude to y = ln(tan(π/4 + lat·π/360)); XY2LatLon inverts these with lat = atan(sinh y). For
 * example, (0, 0) maps to (0, 0) both ways.
 */
using System;

namespace Soltazo.Kn.Trace.Server.Projection
{
	public struct PointD
	{
		public double X;
		public double Y;

		public PointD(double x, double y)
		{
			this.X = x;
			this.Y = y;
		}
	}

	public struct PointGeo
	{
		public double Lat;
		public double Lon;

		public PointGeo(double lat, double lon)
		{
			this.Lat = lat;
			this.Lon = lon;
		}
	}

	public class Merkator : IProjection
	{
		public Merkator()
		{
		}

		public PointD LatLon2XY(PointGeo pt)
		{
			return new PointD((pt.Lon * Math.PI) / 180, Math.Log(Math.Tan(Math.PI / 4 + (pt.Lat * Math.PI) / 360)));
		}

		public PointGeo XY2LatLon(PointD pt)
		{
			return new PointGeo((Math.Atan(Math.Sinh(pt.Y)) * 180) / Math.PI, (pt.X * 180) / Math.PI);
		}
	}
}
