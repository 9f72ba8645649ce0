/*
 * Answers trace requests from the web server. A request whose Dir is trace/soltazo or trace/simple
 * carries a "lat;lon" point. The server fetches the tiles covering a square around that point
 * through a file-cached downloader, stitches them into one bordered bitmap and traces from the
 * point's pixel. It then maps the traced pixels back to coordinates and formats them with the
 * exporter for that route. Start must run before any request: it loads plugins, filters and
 * settings and builds the tiler, tracer and downloader that the handler uses.
 */
using Soltazo.Kn.Trace.Server.Cache;
using Soltazo.Kn.Trace.Server.Export;
using Soltazo.Kn.Trace.Server.Projection;
using Soltazo.Kn.Trace.Server.Trace;
using Soltazo.Kn.Trace.Server.Tracer;
using Soltazo.Kn.Trace.Server.Wms;
using Soltazo.Kn.Trace.Server.WebServer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Soltazo.Kn.Trace.Server
{
	class Server
	{
		/// <summary>
		/// Half the side, in degrees, of the square fetched around a requested point; Start
		/// replaces it with the configured Surrounding.
		/// </summary>
		private double delta = 0.001;
		private Tiler tiler;
		private TileDownloader down = null;
		private Tracer.Tracer tracer = null;
		private BitmapPreparer preparer = null;

        private static NumberFormatInfo fi = NumberFormatInfo.InvariantInfo;

		/// <summary>
		/// Start replaces this default with the configured port.
		/// </summary>
		private int port = 5050;

		private List<PointGeo> pointCollection = new List<PointGeo>();

        private bool started = false;

		public Server()
		{
		}

		public void Start()
		{
            // A second call returns here, so the handler is never registered twice.
            if (this.started)
            {
                return;
            }

            this.started = true;

            // Plugins must be loaded before the filters, because each filter manager scans the
            // loaded assemblies only once, when it is first created; filter types in a plugin
            // loaded later would not be found.
            LoadPlugins();

            Config.Instance.LoadBitmapFilters();

            Config.Instance.LoadPointSetFilters();

			this.port = Config.Instance.Port;
            this.delta = Config.Instance.Surrounding;

			Console.WriteLine();

			this.tiler = new Tiler();
			this.tracer = new Tracer.Tracer();
			this.down = new TileDownloader(new FileCache());
			this.preparer = new BitmapPreparer();

			SimpleWebServer server = new SimpleWebServer(port);
			// The handler is attached before the server starts, so no request arrives without it.
			server.GetContent += new EventHandler<GetDataEventArgs>(this.webServer_GetContent);

			server.Start();
		}

        private void LoadPlugins()
        {
            string pluginDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            pluginDir = Path.Combine(pluginDir, "plugins");

            if (!Directory.Exists(pluginDir))
            {
                Console.WriteLine("Plugin dir {0} not exists.", pluginDir);
                return;
            }

            Console.WriteLine("Plugin dir is {0}.", pluginDir);

            var pluginFiles = Directory.GetFiles(pluginDir);

            foreach (var file in pluginFiles)
            {
                var fileInfo = new FileInfo(file);
                // The comparison is case-sensitive, so a file ending in ".DLL" is skipped.
                if (fileInfo.Extension.Equals(".dll"))
                {
                    try
                    {
                        Assembly.LoadFrom(file);
                        Console.WriteLine("Plugin {0} loaded.", Path.GetFileName(file));
                    }
                    catch
                    {
                        // A plugin that fails to load is reported and the remaining files are
                        // still tried.
                        Console.WriteLine("Error plugin {0} loading.", Path.GetFileName(file));
                    }
                }
            }
        }

		public int Port 
		{ 
			get 
			{ 
				return this.port; 
			} 
		}
		
		private void webServer_GetContent(object sender, GetDataEventArgs e)
		{
			Console.WriteLine("- {0}/{1}", e.Dir, e.File);
			switch (e.Dir)
			{
                case "trace/soltazo":
                    {
                        try
                        {
                            // File holds "lat;lon" parsed invariantly, e.g. "50.1;14.5". A missing
                            // part or a bad number throws, and the catch answers 404 with the
                            // exception text.
                            string[] ss = e.File.Split(new char[] { ';' });
                            PointGeo pt = new PointGeo(double.Parse(ss[0], fi), double.Parse(ss[1], fi));

                            e.Data = this.TraceCommand(pt, new SoltazoExporter());
                            e.Mime = "text/xml";
                        }
                        catch (Exception ex)
                        {
                            e.Code = 404;
                            e.Data = ex.ToString();
                            Console.WriteLine("  not detected");
                        }
                    }
                    break;
                case "trace/simple":
                    {
                        try
                        {
                            string[] ss = e.File.Split(new char[] { ';' });
                            PointGeo pt = new PointGeo(double.Parse(ss[0], fi), double.Parse(ss[1], fi));

                            e.Data = this.TraceCommand(pt, new SimpleExporter());
                            e.Mime = "text/plain";
                        }
                        catch (Exception ex)
                        {
                            e.Code = 404;
                            e.Data = ex.ToString();
                            Console.WriteLine(ex);
                        }
                    }
                    break;
                default:
					// Any other Dir gets 404 and no data.
					e.Code = 404;
					break;
			}
		}

        private string TraceCommand(PointGeo point, IExporter exporter)
        {
            // The square spans lon ± delta and lat ± delta; e.g. delta 0.001 around (50.1, 14.5)
            // covers lon 14.499–14.501 and lat 50.099–50.101.
            Tile[,] tiles = tiler.GetTilesByRectangle(new RectangleGeo(point.Lon - delta, point.Lat + delta, point.Lon + delta, point.Lat - delta));
            byte[][] bitmap = CreateBitmap(tiles, tiler.Resolution);

            // The tracer must receive the stitched bitmap before Trace, which starts from the
            // point converted to pixel coordinates of the same tile grid.
            this.tracer.SetBitmap(bitmap);
            Point[] points = tracer.Trace(tiler.ToXY(tiles, point));

            PointGeo[] res = ConvertPointsToGeo(tiles, points);
            Console.WriteLine("  {0} point(s) polygon detected", res.Length);

            return exporter.Transform(res);
        }

		/// <summary>
		/// Finds the collection point with the smallest plain Euclidean distance in degrees and
		/// returns null when that distance exceeds maxDistance, which includes the case of an empty
		/// collection.
		/// </summary>
		private PointGeo? FindNearestPoint(PointGeo point, double maxDistance)
		{
			double minDistance = double.MaxValue;
			PointGeo minPoint = new PointGeo();

			foreach (PointGeo pp in this.pointCollection)
			{
				double dist = Math.Sqrt((point.Lon - pp.Lon) * (point.Lon - pp.Lon) + (point.Lat - pp.Lat) * (point.Lat - pp.Lat));
				if (dist < minDistance)
				{
					minDistance = dist;
					minPoint = pp;
				}
			}

			if (minDistance <= maxDistance)
			{
				return minPoint;
			}
			else
			{
				return null;
			}
		}

        /// <summary>
        /// Splits each traced pixel into a tile index and an offset within that tile; e.g. with
        /// Resolution 256, pixel (300, 40) falls in tiles[1, 0] at (44, 40).
        /// </summary>
        private PointGeo[] ConvertPointsToGeo(Tile[,] tiles, Point[] points)
        {
            PointGeo[] res = new PointGeo[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                Point pp = points[i];
                Tile t = tiles[pp.X / this.tiler.Resolution, pp.Y / this.tiler.Resolution];
                res[i] = t.ToGeo(new Point(pp.X % this.tiler.Resolution, pp.Y % this.tiler.Resolution));
            }

            return res;
        }

		/// <summary>
		/// Builds a grid of (tiles across × resolution + 2) by (tiles down × resolution + 2), with
		/// a pen border, and copies each tile's bitmap into its block; e.g. 3×3 tiles at 256 give
		/// 770×770.
		/// </summary>
		private byte[][] CreateBitmap(Tile[,] tiles, int resolution)
		{
			byte[][] total = preparer.CreateArray(tiles.GetLength(0) * resolution, tiles.GetLength(1) * resolution, true);
			
			for (int x = 0; x < tiles.GetLength(0); x++)
			{
				for (int y = 0; y < tiles.GetLength(1); y++)
				{
					Tile t = tiles[x, y];
					// Get is expected to return a bitmap of resolution rows of resolution bytes; a
					// larger one makes Copy throw.
					byte[][] b = this.down.Get(t);

					this.preparer.Copy(total, b, x * resolution, y * resolution);
				}
			}

			return total;
		}
    }
}
