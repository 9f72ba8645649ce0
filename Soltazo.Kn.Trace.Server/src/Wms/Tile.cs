/*
 * A square pixel grid of Resolution by Resolution laid over a geographic rectangle, with
 * conversions between the two.
 */
using System;
using System.Linq;
using System.Drawing;
using Soltazo.Kn.Trace.Server.Projection;

namespace Soltazo.Kn.Trace.Server.Wms
{
    public class Tile
    {
        private RectangleGeo rectangle;
        private int resolution;

        public Tile(RectangleGeo rectangle, int resolution)
        {
            this.rectangle = rectangle;
            this.resolution = resolution;
        }

        public RectangleGeo Rectangle
        {
            get { return this.rectangle; }
        }

        public int Resolution
        {
            get { return this.resolution; }
        }

        public override string ToString()
        {
            return this.rectangle.ToString();
        }

        /// <summary>
        /// Longitude maps left to right, and latitude is flipped so that Top is row 0. With Left
        /// 14.000, Right 14.002 and resolution 1600, longitude 14.001 gives x 800.
        /// </summary>
        public Point ToXY(PointGeo point)
        {
            return new Point(
                (int)Math.Round((point.Lon - this.rectangle.Left) / (this.rectangle.Right - this.rectangle.Left) * this.resolution),
                this.resolution - (int)Math.Round((point.Lat - this.rectangle.Bottom) / (this.rectangle.Top - this.rectangle.Bottom) * this.resolution));
        }

        /// <summary>
        /// Adds two rows before converting, so this is not the exact inverse of ToXY. Point is a
        /// struct, so p is a copy and the caller's point is unchanged.
        /// </summary>
        public PointGeo ToGeo(Point p)
        {
            p.Y += 2;
            return new PointGeo(
                this.rectangle.Top + (this.rectangle.Bottom - this.rectangle.Top) * p.Y / this.resolution,
                this.rectangle.Left + (this.rectangle.Right - this.rectangle.Left) * p.X / this.resolution);
        }

        public bool Contains(PointGeo point)
        {
            return this.rectangle.Contains(point);
        }
    }
}
