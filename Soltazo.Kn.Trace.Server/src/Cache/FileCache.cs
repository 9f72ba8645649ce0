/*
 * Stores tile bitmaps on disk as one file per tile, named after the tile's rectangle; a relative
 * name, so files land in the process's current directory. IsExists, GetTile and Put all derive the
 * same name, so a tile is found again only if its edges format to the same strings. The bytes are
 * written and read by BitmapPreparer's Save and Load.
 */
using Soltazo.Kn.Trace.Server.Wms;
using System.Globalization;
using System.IO;

namespace Soltazo.Kn.Trace.Server.Cache
{
    public class FileCache : ICache
    {
        private BitmapPreparer preparer = new BitmapPreparer();
        
        public FileCache()
        {
        }

        /// <summary>
        /// Invariant formatting keeps a dot as the decimal mark on any machine; e.g. edges left
        /// 14.5, bottom 50.1, right 14.52, top 50.12 give "14.5000_50.1000_14.5200_50.1200.kn".
        /// Edges that differ only past the fourth decimal share one file.
        /// </summary>
        private string GetFileName(Tile tile)
        {
            NumberFormatInfo fi = NumberFormatInfo.InvariantInfo;
            return tile.Rectangle.Left.ToString("F4", fi) + "_" +
                tile.Rectangle.Bottom.ToString("F4", fi) + "_" +
                tile.Rectangle.Right.ToString("F4", fi) + "_" +
                tile.Rectangle.Top.ToString("F4", fi) + ".kn";
        }

        public bool IsExists(Tile tile)
        {
            return File.Exists(GetFileName(tile));
        }

        public byte[][] GetTile(Tile tile)
        {
            using (Stream s = File.OpenRead(this.GetFileName(tile)))
            {
                return this.preparer.Load(s);
            }
        }

        public void Put(Tile tile, byte[][] data)
        {
            using (Stream s = File.Create(this.GetFileName(tile)))
            {
                this.preparer.Save(data, s);
            }
        }
    }
}
