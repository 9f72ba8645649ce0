/*
 * Supplies a tile's prepared pixel grid, taken from the cache when present and otherwise fetched
 * from a WMS server and stored. The download asks for an image taller than the tile by a
 * configured number of rows and extends the bounding box north by the same share. It then crops
 * those top rows away and passes the remaining square to the preparer with the configured
 * threshold.
 */
using System;
using System.Net;
using System.Web;
using System.Drawing;
using System.Globalization;
using System.IO;
using Soltazo.Kn.Trace.Server.Cache;

namespace Soltazo.Kn.Trace.Server.Wms
{
    public class TileDownloader
    {
        private string wmsUrl = "http://wms.cuzk.cz/wms.asp?service=WMS&VERSION=1.1.1&REQUEST=GetMap&SRS=EPSG:4326&FORMAT=image/png";
        private int verticalSkipPx = 560;
        private BitmapPreparer preparer = new BitmapPreparer();
        private ICache cache;

        public TileDownloader(ICache cache)
        {
            this.cache = cache;
            // The configuration overrides the fields' initial values.
            this.verticalSkipPx = Config.Instance.VerticalSkip;
            this.wmsUrl = Config.Instance.Url;
        }

        public byte[][] Get(Tile tile)
        {
            if (cache.IsExists(tile))
            {
                return cache.GetTile(tile);
            }

            byte[][] pixel = Download(tile);
            // A freshly downloaded tile is stored before it is returned, so the cache can serve
            // later requests for it.
            cache.Put(tile, pixel);

            return pixel;
        }
        private byte[][] Download(Tile tile)
        {
            NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;

            // The extra degrees keep the pixel scale. With resolution 1600, a skip of 560 and a
            // tile 0.002 degrees tall, the ratio is 0.35 and the box grows north by 0.0007.
            double tPxRatio = (double)this.verticalSkipPx / tile.Resolution;

            double vzdalenost = tPxRatio * (tile.Rectangle.Top - tile.Rectangle.Bottom);

            // BBOX follows the WMS 1.1.1 order west, south, east, north. Values are printed with
            // four decimals in invariant culture, so the decimal separator is always a dot.
            string url =
                string.Format(
                "{0}&BBOX={1},{2},{3},{4}&WIDTH={5}&HEIGHT={6}",
                this.wmsUrl,
                tile.Rectangle.Left.ToString("F4", nfi),
                tile.Rectangle.Bottom.ToString("F4", nfi),
                tile.Rectangle.Right.ToString("F4", nfi),
                (tile.Rectangle.Top + vzdalenost).ToString("F4", nfi),
                tile.Resolution,//width
                tile.Resolution + this.verticalSkipPx//height
                );

            Console.WriteLine(url);

            using (WebClient wc = new WebClient())
            {
                byte[] fileData = wc.DownloadData(url);
                using (var img = new Bitmap(tile.Resolution, tile.Resolution, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    using (var g = Graphics.FromImage(img))
                    using (var stream = new MemoryStream(fileData))
                    using (var downloaded = new Bitmap(stream))
                    {
                        // The source rectangle starts at row verticalSkipPx, so the extra northern
                        // band is dropped and the kept square matches the tile.
                        g.DrawImage(
                            downloaded,
                            new Rectangle(new Point(), img.Size),
                            new Rectangle(new Point(0, this.verticalSkipPx), img.Size),
                            GraphicsUnit.Pixel
                        );
                    }

                    return preparer.Prepare(img, Config.Instance.Treshold);
                }
            }
        }
    }
}
