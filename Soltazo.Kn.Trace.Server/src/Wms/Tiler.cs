/*
 * Splits a geographic rectangle into tiles on a fixed global grid whose cells are TileSize degrees
 * wide and tall. It also maps a point to pixel coordinates across the whole tile array.
 */
using System;
using System.Linq;
using Soltazo.Kn.Trace.Server.Projection;

namespace Soltazo.Kn.Trace.Server.Wms
{
    public class Tiler
    {
        private double tileSize = 0.002f;
        private int resolution = 1600;

        public Tiler()
        {
            this.tileSize = Config.Instance.TileSize;
            this.resolution = Config.Instance.TileResolution;
        }

        public int Resolution
        {
            get { return this.resolution; }
        }

        public Tile[,] GetTilesByRectangle(RectangleGeo rectangle)
        {
            // Edges snap outward to grid lines. With size 0.002, Left 14.001 and Right 14.005 give
            // indices 7000 and 7003: three columns covering 14.000 to 14.006.
            long nL = (long)Math.Floor(rectangle.Left

                / this.tileSize);
            long nR = (long)Math.Ceiling(rectangle.Right / this.tileSize);

            long nT = (long)Math.Ceiling(rectangle.Top / this.tileSize);
            long nB = (long)Math.Floor(rectangle.Bottom / this.tileSize);

            // Indexed as [column, row].
            Tile[,] tiles = new Tile[nR - nL, nT - nB];


            long max = nT - nB;


            #region new tile system

            for (int i = 0; i < nT - nB; ++i)
            {
                for (int j = 0; j < nR - nL; ++j)
                {
                    // Rows are stored north first. Loop row i = 0 is the southern row and lands at
                    // index max - 1, so [j, 0] is the northernmost row.
                    tiles[j, (max - 1) - i] =
                        new Tile(
                            new RectangleGeo(
                            ((nL + j) * this.tileSize),
                            ((nB + i + 1) * this.tileSize),
                            ((nL + j + 1) * this.tileSize),
                            ((nB + i) * this.tileSize)
                        ),
                this.resolution);
                }
            } 

            #endregion


            return tiles;
        }

        /// <summary>
        /// Scans columns, then rows, and uses the first tile that contains the point, so a point on
        /// a shared edge goes to the earlier tile. Global x adds column times resolution, and
        /// global y adds row times resolution. A local (800, 300) in column 1, row 0 at resolution
        /// 1600 becomes (2400, 300). A point in no tile throws.
        /// </summary>
        public System.Drawing.Point ToXY(Tile[,] tiles, PointGeo point)
        {
            for (int i = 0; i < tiles.GetLength(0); ++i )
            {
                for (int j = 0; j < tiles.GetLength(1); ++j)
                {
                    Tile tile = tiles[i, j];

                    if (tile.Contains(point))
                    {
                        System.Drawing.Point xyWithinTile = tile.ToXY(point);

                        return new System.Drawing.Point(
                            i * this.resolution + xyWithinTile.X,
                            j * this.resolution + xyWithinTile.Y);                        

                    }
                }
            }

            throw new Exception();
        }
    }
}
