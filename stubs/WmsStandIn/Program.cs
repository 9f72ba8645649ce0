// Stand-in for the WMS map server that TileDownloader asks for tiles (WMS 1.1.1 GetMap, EPSG:4326,
// image/png). It draws the outlines of map.txt, one "lat;lon|lat;lon|..." line each, in black on
// white for the requested BBOX; it is not a map server and answers nothing but GetMap.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace Soltazo.Kn.Trace.Server.Stubs.Wms
{
    class Program
    {
        private static NumberFormatInfo fi = NumberFormatInfo.InvariantInfo;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5051;

            // Each outline as pairs of lat, lon.
            List<double[][]> outlines = new List<double[][]>();
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "map.txt")))
            {
                if (line.Trim().Length > 0)
                {
                    outlines.Add(line.Split('|').Select(pt => pt.Split(';').Select(v => double.Parse(v, fi)).ToArray()).ToArray());
                }
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("WMS stand-in on port {0}, {1} outline(s).", port, outlines.Count);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body;
                try
                {
                    double[] bbox = context.Request.QueryString["BBOX"].Split(',').Select(v => double.Parse(v, fi)).ToArray();
                    int width = int.Parse(context.Request.QueryString["WIDTH"], fi);
                    int height = int.Parse(context.Request.QueryString["HEIGHT"], fi);

                    body = GetMap(outlines, bbox[0], bbox[1], bbox[2], bbox[3], width, height);
                    context.Response.ContentType = "image/png";
                    Console.WriteLine("GetMap {0} {1}x{2}", context.Request.QueryString["BBOX"], width, height);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 400;
                    body = System.Text.Encoding.UTF8.GetBytes(ex.Message);
                    Console.WriteLine("Bad request {0}", context.Request.RawUrl);
                }

                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Longitude maps to x from left to right, latitude to y from top to bottom, linearly over
        /// the whole image.
        /// </summary>
        private static byte[] GetMap(List<double[][]> outlines, double minLon, double minLat, double maxLon, double maxLat, int width, int height)
        {
            if (width <= 0 || height <= 0 || maxLon <= minLon || maxLat <= minLat)
            {
                throw new ArgumentException("Bad BBOX or size.");
            }

            using (Bitmap img = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(img))
            using (Pen pen = new Pen(Color.Black, 3))
            using (MemoryStream stream = new MemoryStream())
            {
                g.Clear(Color.White);
                foreach (double[][] outline in outlines)
                {
                    g.DrawPolygon(pen, outline.Select(ll => new PointF(
                        (float)((ll[1] - minLon) / (maxLon - minLon) * width),
                        (float)((maxLat - ll[0]) / (maxLat - minLat) * height))).ToArray());
                }

                img.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
