/*
 * Writes a traced polygon as an indented XML document: a "soltazo" root with version 0.6 holds one
 * node element per point, followed by one way element that lists those nodes in order. Ids are
 * negative and count down from -1, nodes first and the way last; e.g. three points give nodes -1,
 * -2 and -3, then way -4 with refs -1, -2 and -3.
 */
using Soltazo.Kn.Trace.Server.Projection;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Soltazo.Kn.Trace.Server.Export
{
    class SoltazoExporter : IExporter
    {
        private static NumberFormatInfo fi = NumberFormatInfo.InvariantInfo;

        public SoltazoExporter()
		{
		}

        public string Transform(PointGeo[] points)
        {
            StringBuilder sb = new StringBuilder();
            // A StringWriter reports UTF-16, so the XML declaration names utf-16 whatever encoding
            // the caller later sends.
            using (StringWriter sw = new StringWriter(sb))
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    writer.Formatting = System.Xml.Formatting.Indented;
                    WriteToXml(writer, points);
                }
            }

            // The builder holds the complete document only after WriteToXml has ended it and
            // closed the writer.
            return sb.ToString();
        }

        private void WriteToXml(XmlTextWriter writer, PointGeo[] points)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("soltazo");
            writer.WriteAttributeString("version", "0.6");

            // Counting down from -1 gives every node and the way a distinct id.
            int nodeId = -1;

            // nodes
            int firstNodeId = nodeId;
            foreach (PointGeo tp in points)
            {
                writer.WriteStartElement("node");
                writer.WriteAttributeString("id", nodeId.ToString());
                writer.WriteAttributeString("visible", "true");
                writer.WriteAttributeString("lat", tp.Lat.ToString("F6", fi));
                writer.WriteAttributeString("lon", tp.Lon.ToString("F6", fi));
                writer.WriteEndElement();

                nodeId--;
            }

            // ways
            writer.WriteStartElement("way");
            writer.WriteAttributeString("id", nodeId.ToString());
            writer.WriteAttributeString("visible", "true");
            // After the node loop nodeId is one below the last node's id, so this covers exactly
            // the nodes written; with no points the way has no nd children.
            for (int i = firstNodeId; i > nodeId; i--)
            {
                writer.WriteStartElement("nd");
                writer.WriteAttributeString("ref", i.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            nodeId--;

            writer.WriteEndElement();

            writer.WriteEndDocument();
            writer.Close();
        }
    }
}
