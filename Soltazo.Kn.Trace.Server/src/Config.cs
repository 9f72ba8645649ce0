/*
 * Reads settings from config.xml, which sits in the entry assembly's directory, through one lazily
 * created instance. The filter loaders hand each configured filter to the matching manager, and
 * the properties query the XML on every read.
 */
using Soltazo.Kn.Trace.Server.Trace;
using Soltazo.Kn.Trace.Server.Wms;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Soltazo.Kn.Trace.Server
{
    class Config
    {
        private static Config instance;
        private XmlDocument xml = new XmlDocument();

        /// <summary>
        /// Load throws when the file is missing or is not well-formed XML, and the first access to
        /// Instance then fails.
        /// </summary>
        public Config()
        {
            string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "config.xml");
            this.xml.Load(fileName);
        }

        public static Config Instance
        {
            get
            {
                // The first access creates the instance, so the file is read then and never again.
                if (instance == null)
                {
                    instance = new Config();
                }

                return instance;
            }
        }

        public void LoadBitmapFilters()
        {
            // Filters are added in document order, and the managers later apply them in that
            // order.
            foreach (XmlNode node in this.xml.SelectNodes("/config/bitmapFilters/filter"))
            {
                string name = node.Attributes["name"].Value;
                var parameters = new Dictionary<string, string>();

                // filter parameters
                foreach (XmlNode paramNode in node.SelectNodes("param"))
                {
                    string pName = paramNode.Attributes["name"].Value;
                    string pValue = paramNode.Attributes["value"].Value;

                    // A repeated param name throws from Dictionary.Add, and a missing name or
                    // value attribute throws a NullReferenceException.
                    parameters.Add(pName, pValue);
                }

                // An unknown filter name throws from the bitmap manager, so Server.Start stops
                // here.
                BitmapFilterManager.Instance.AddFilter(name, parameters);
            }
        }


        public void LoadPointSetFilters()
        {
            foreach (XmlNode node in this.xml.SelectNodes("/config/pointSetFilters/filter"))
            {
                string name = node.Attributes["name"].Value;
                var parameters = new Dictionary<string, string>();

                // filter parameters
                foreach (XmlNode paramNode in node.SelectNodes("param"))
                {
                    string pName = paramNode.Attributes["name"].Value;
                    string pValue = paramNode.Attributes["value"].Value;

                    parameters.Add(pName, pValue);
                }

                // An unknown name is only logged by the point-set manager, and loading goes on.
                PointSetFilterManager.Instance.AddFilter(name, parameters);
            }
        }

        public int Port
        {
            get
            {
                XmlNode node = this.xml.SelectSingleNode("/config/webServer/endPoint");
                // A missing node or attribute throws a NullReferenceException, and int.Parse uses
                // the current culture.
                return int.Parse(node.Attributes["port"].Value);
            }
        }

        public double Surrounding
        {
            get
            {
                XmlNode node = this.xml.SelectSingleNode("/config/wms/surroundingToDownload");
                // Parsed with the invariant culture, so "0.001" reads the same under any locale;
                // Server uses it as the half-width in degrees of the area to trace around.
                return double.Parse(node.Attributes["size"].Value, CultureInfo.InvariantCulture);
            }
        }

        public int Treshold
        {
            get
            {
                XmlNode node = this.xml.SelectSingleNode("/config/wms/threshold");
                return int.Parse(node.Attributes["value"].Value);
            }
        }

        public int VerticalSkip
        {
            get
            {
                XmlNode node = this.xml.SelectSingleNode("/config/wms/downloader");
                return int.Parse(node.Attributes["verticalSkip"].Value);
            }
        }

        public double TileSize
        {
            get
            {
                XmlNode node = this.xml.SelectSingleNode("/config/wms/downloader");
                // Server uses this as the tile edge size; it is parsed invariantly, like
                // Surrounding.
                return double.Parse(node.Attributes["tileSize"].Value, CultureInfo.InvariantCulture);
            }
        }

        public int TileResolution
        {
            get
            {
                XmlNode node = this.xml.SelectSingleNode("/config/wms/downloader");
                return int.Parse(node.Attributes["resolution"].Value);
            }
        }

        public string Url
        {
            get
            {
                XmlNode node = this.xml.SelectSingleNode("/config/wms/downloader");
                return node.Attributes["url"].Value;
            }
        }
    }
}
