/*
 * An xUnit fixture that runs the real server end to end. The constructor copies the server, the
 * interfaces DLL and the example plugin into a new temporary folder. It then writes config.xml
 * there with free ports and the Colinear filter first, starts WmsStandIn and the server under
 * mono, and waits for the server's "Webserver" line. Get sends requests to it, and Dispose kills
 * both processes and deletes the folder. Both processes write their output into one buffer, which
 * is locked when read or written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Soltazo.Kn.Trace.Server.Tests
{
    /// <summary>
    /// The built server with the shipped config.xml (own ports, resolution 800, the example plugin
    /// in plugins/ and first in the chain) and the built WMS stand-in, both run by mono from a temp
    /// folder and ended by process id.
    /// </summary>
    public class ServerRun : IDisposable
    {
        /// <summary>
        /// The test output directory, which holds the built executables, config.xml and map.txt.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A new folder for each instance, so a second ServerRun made inside a test does not clash
        /// with the fixture's.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = FreePort();
        public readonly Process StandIn;
        private readonly Process server;
        private readonly StringBuilder output = new StringBuilder();

        public ServerRun()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "plugins"));
            File.Copy(Path.Combine(Bin, "Soltazo.Kn.Trace.Server.exe"), Path.Combine(Folder, "Soltazo.Kn.Trace.Server.exe"));
            File.Copy(Path.Combine(Bin, "Soltazo.Kn.Trace.Server.Trace.Interfaces.dll"), Path.Combine(Folder, "Soltazo.Kn.Trace.Server.Trace.Interfaces.dll"));
            File.Copy(Path.Combine(Bin, "Soltazo.Kn.Trace.Server.Examples.ColinearFilter.dll"), Path.Combine(Folder, "plugins", "Soltazo.Kn.Trace.Server.Examples.ColinearFilter.dll"));

            int wmsPort = FreePort();
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(Bin, "config.xml"));
            config.SelectSingleNode("/config/webServer/endPoint/@port").Value = Port.ToString();
            XmlNode url = config.SelectSingleNode("/config/wms/downloader/@url");
            // Only the text ":5051/" is swapped for the new port. A URL without that text stays
            // unchanged.
            url.Value = url.Value.Replace(":5051/", ":" + wmsPort + "/");
            config.SelectSingleNode("/config/wms/downloader/@resolution").Value = "800";
            XmlElement plugin = config.CreateElement("filter");
            plugin.SetAttribute("name", "Colinear");
            XmlNode chain = config.SelectSingleNode("/config/pointSetFilters");
            // PrependChild puts the plugin's filter ahead of every configured filter in the chain.
            chain.PrependChild(plugin);
            config.Save(Path.Combine(Folder, "config.xml"));

            // The server runs from Folder, while WmsStandIn runs from Bin. WmsStandIn reads
            // map.txt from its own base directory, which is Bin.
            StandIn = Start(Path.Combine(Bin, "WmsStandIn.exe") + " " + wmsPort);
            server = Start(Path.Combine(Folder, "Soltazo.Kn.Trace.Server.exe"));
            // The wait is at most 600 × 100 ms = 60 s, and it ends early once "Webserver" appears
            // in the combined output. If the line never appears, the constructor returns anyway.
            for (int i = 0; i < 600 && !Output.Contains("Webserver"); i++)
            {
                Thread.Sleep(100);
            }
        }

        public string Output
        {
            // The lock is needed because OutputDataReceived handlers append from other threads.
            get { lock (output) { return output.ToString(); } }
        }

        public int Get(string path, out string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + path);
            request.Timeout = 120000;
            HttpWebResponse response;
            try
            {
                // Error statuses arrive as a WebException that carries the response. They are
                // caught so their body and code can be returned. A WebException with no response,
                // such as a refused connection or a timeout, still propagates.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }

            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                body = reader.ReadToEnd();
                return (int)response.StatusCode;
            }
        }

        public void Dispose()
        {
            foreach (Process p in new[] { server, StandIn })
            {
                // Kill throws InvalidOperationException when the process has already exited, for
                // example a StandIn killed by a test. The code waits for each process to exit
                // before the folder is deleted.
                try { p.Kill(); } catch (InvalidOperationException) { }
                p.WaitForExit();
            }

            Directory.Delete(Folder, true);
        }

        private Process Start(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            Process p = Process.Start(info);
            // At the end of the stream, e.Data is null, and AppendLine then adds only a line
            // break.
            p.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
            p.BeginOutputReadLine();
            return p;
        }

        internal static int FreePort()
        {
            // Binding to port 0 lets the OS choose a free loopback port. The listener is stopped
            // at once, so the port can be used later.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
