/*
 * Geographic rectangle held as its north-west and south-east corners; the four edge properties
 * read and write the latitude or longitude of those corners.
 */
namespace Soltazo.Kn.Trace.Server.Projection
{
    public struct RectangleGeo
    {
        private PointGeo topLeft;

        private PointGeo bottomRight;

        public RectangleGeo(PointGeo topLeft, PointGeo bottomRight)
        {
            this.topLeft = topLeft;
            this.bottomRight = bottomRight;
        }

        /// <summary>
        /// Takes edges in west, north, east, south order, which is the same order ToString prints
        /// them in as Left Top Right Bottom.
        /// </summary>
        public RectangleGeo(double west, double north, double east, double south)
        {
            this.topLeft = new PointGeo(north, west);
            this.bottomRight = new PointGeo(south, east);
        }

        public PointGeo TopLeft
        {
            get { return this.topLeft; }
            set { this.topLeft = value; }
        }

        public PointGeo BottomRight
        {
            get { return this.bottomRight; }
            set { this.bottomRight = value; }
        }

        public double Top
        {
            get { return this.topLeft.Lat; }
            set { this.topLeft.Lat = value; }
        }

        public double Left
        {
            get { return this.topLeft.Lon; }
            set { this.topLeft.Lon = value; }
        }

        public double Bottom
        {
            get { return this.bottomRight.Lat; }
            set { this.bottomRight.Lat = value; }
        }

        public double Right
        {
            get { return this.bottomRight.Lon; }
            set { this.bottomRight.Lon = value; }
        }

        /// <summary>
        /// Edges are included, so a point on the border shared by two adjacent rectangles lies in
        /// both. A rectangle whose Left exceeds Right, or whose Bottom exceeds Top, contains
        /// nothing.
        /// </summary>
        public bool Contains(PointGeo point)
        {
            return point.Lon >= this.Left
                && point.Lon <= this.Right
                && point.Lat >= this.Bottom
                && point.Lat <= this.Top;
        }

        public override string ToString()
        {
            return string.Format(
                "{0} {1} {2} {3}",
                this.Left,
                this.Top,
                this.Right,
                this.Bottom);
        }
    }
}
