/*
 * End-to-end tests of the trace jobs, sent as GET requests to a running server. One ServerRun
 * fixture is shared by the whole class. The cache test starts its own ServerRun, so killing its
 * map server does not affect the other tests. Answered points are matched with the corners in
 * map.txt, within Tolerance degrees for latitude and for longitude separately.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Soltazo.Kn.Trace.Server.Tests
{
    /// <summary>
    /// The jobs as a client sees them: GET requests to the running server, tiles from the WMS
    /// stand-in, whose map.txt holds the buildings (line 0 a rectangle crossing a tile edge, line 1
    /// an L, line 2 a triangle).
    /// </summary>
    public class TraceJobTests : IClassFixture<ServerRun>
    {
        private const double Tolerance = 0.00002;
        private readonly ServerRun run;

        public TraceJobTests(ServerRun run)
        {
            this.run = run;
        }

        [Fact]
        public void SimpleTraceAnswersTheBuildingsCorners()
        {
            string body;
            Assert.Equal(200, run.Get("/trace/simple/50.0800;14.4188", out body));

            AssertCorners(0, Outline(body));
        }

        [Fact]
        public void SoltazoTraceAnswersNodesAndOneWayInOrder()
        {
            string body;
            Assert.Equal(200, run.Get("/trace/soltazo/50.0788;14.4210", out body));

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(body);
            XmlNodeList nodes = xml.SelectNodes("/soltazo/node");
            for (int i = 0; i < nodes.Count; i++)
            {
                // Node ids count down from -1 in document order: -1, -2, and so on.
                Assert.Equal((-1 - i).ToString(), nodes[i].Attributes["id"].Value);
            }

            // The way's nd refs must equal the node ids in the same order. So each node appears
            // once, and the first node is not repeated at the end.
            Assert.Equal(
                nodes.Cast<XmlNode>().Select(n => n.Attributes["id"].Value),
                xml.SelectNodes("/soltazo/way/nd").Cast<XmlNode>().Select(n => n.Attributes["ref"].Value));
            Assert.Single(xml.SelectNodes("/soltazo/way"));
            AssertCorners(2, nodes.Cast<XmlNode>().Select(n => new[] { Parse(n.Attributes["lat"].Value), Parse(n.Attributes["lon"].Value) }).ToArray());
        }

        [Fact]
        public void UnreadableCoordinatesAndUnknownPathsAnswer404()
        {
            string body;
            // An unreadable number or a missing longitude gives 404, and the body names the
            // exception.
            Assert.Equal(404, run.Get("/trace/simple/50.08x;14.42", out body));
            Assert.Contains("FormatException", body);

            Assert.Equal(404, run.Get("/trace/soltazo/50.08", out body));
            Assert.Contains("IndexOutOfRangeException", body);

            Assert.Equal(404, run.Get("/nothing/here", out body));
        }

        [Fact]
        public void TracedTilesAreCachedAndServeTheTraceWithoutTheMapServer()
        {
            // A separate server, so killing its map server leaves the shared fixture working.
            using (ServerRun own = new ServerRun())
            {
                string first, second;
                Assert.Equal(200, own.Get("/trace/simple/50.0812;14.4214", out first));
                // Tracing leaves *.kn cache files in the server's working folder.
                Assert.NotEmpty(Directory.GetFiles(own.Folder, "*.kn"));

                own.StandIn.Kill();
                own.StandIn.WaitForExit();

                // With the map server gone, this answer must come from the cache and match the
                // first one exactly.
                Assert.Equal(200, own.Get("/trace/simple/50.0812;14.4214", out second));
                Assert.Equal(first, second);
                AssertCorners(1, Outline(second));

                // a cache file cut short answers 404, not a hang
                foreach (string file in Directory.GetFiles(own.Folder, "*.kn"))
                {
                    using (FileStream stream = File.OpenWrite(file))
                    {
                        // Each cache file is cut to half its length. The next request must fail at
                        // once with EndOfStreamException, not wait until the 120 s timeout.
                        stream.SetLength(stream.Length / 2);
                    }
                }

                Assert.Equal(404, own.Get("/trace/simple/50.0812;14.4214", out second));
                Assert.Contains("EndOfStreamException", second);
            }
        }

        [Fact]
        public void PluginFromPluginsFolderIsLoadedAndItsFilterAdded()
        {
            // The filter name "Colinear" comes from the plugin's attribute, which the config
            // prepended.
            Assert.Contains("Plugin Soltazo.Kn.Trace.Server.Examples.ColinearFilter.dll loaded.", run.Output);
            Assert.Contains("PointSet filter Colinear added.", run.Output);
        }

        private static double Parse(string value)
        {
            // Invariant culture reads '.' as the decimal point whatever the machine's locale.
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Points of an outline written as "lat;lon|lat;lon|…", as map.txt and /trace/simple/ have it.
        /// </summary>
        private static double[][] Outline(string text)
        {
            return text.Split('|').Select(p => p.Split(';').Select(Parse).ToArray()).ToArray();
        }

        /// <summary>
        /// Each corner of map.txt's outline on the given line has one answered point near it.
        /// </summary>
        private static void AssertCorners(int line, double[][] points)
        {
            // The line index picks the building. Equal counts together with a match for each
            // corner require the answer to have one point near each corner.
            string outline = File.ReadAllLines(Path.Combine(ServerRun.Bin, "map.txt"))[line];
            double[][] corners = Outline(outline);

            Assert.Equal(corners.Length, points.Length);
            foreach (double[] corner in corners)
            {
                Assert.Contains(points, p => System.Math.Abs(p[0] - corner[0]) < Tolerance && System.Math.Abs(p[1] - corner[1]) < Tolerance);
            }
        }
    }
}
