/*
 * Turns XML objects into strings for database parameters and back, one handler per XML type. The
 * shared base stores each value as text and then marks the parameter as DbType.Xml.
 */
using System.Xml;
using System.Xml.Linq;

namespace Dapper
{
    internal sealed class XmlDocumentHandler : XmlTypeHandler<XmlDocument>
    {
        protected override XmlDocument Parse(string xml)
        {
            XmlDocument obj = new XmlDocument();
            // Malformed input throws an XmlException here rather than yielding a partial document.
            obj.LoadXml(xml);
            return obj;
        }
        protected override string Format(XmlDocument xml)
        {
            return xml.OuterXml;
        }
    }
    internal sealed class XDocumentHandler : XmlTypeHandler<XDocument>
    {
        protected override XDocument Parse(string xml)
        {
            return XDocument.Parse(xml);
        }
        protected override string Format(XDocument xml)
        {
            return xml.ToString();
        }
    }
    internal sealed class XElementHandler : XmlTypeHandler<XElement>
    {
        protected override XElement Parse(string xml)
        {
            return XElement.Parse(xml);
        }
        protected override string Format(XElement xml)
        {
            return xml.ToString();
        }
    }

}
