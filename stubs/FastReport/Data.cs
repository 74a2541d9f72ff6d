// Stands in for FastReport.Net: the template's XML data connections and their connection strings.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;

namespace FastReport.Data
{
    public class Dictionary
    {
        /// <summary>
        /// Holds only XML connections read from the template. FastReport.Net's Connections also
        /// holds other kinds of data connection.
        /// </summary>
        public List<XmlDataConnection> Connections { get; }

        internal Dictionary(XDocument template)
        {
            Connections = template.Descendants("XmlDataConnection").Select(element => new XmlDataConnection(element)).ToList();
        }
    }

    public class XmlDataConnection
    {
        private XElement element;

        internal XmlDataConnection(XElement element)
        {
            this.element = element;
        }

        public string ConnectionString
        {
            get { return (string)element.Attribute("ConnectionString"); }
            set { element.SetAttributeValue("ConnectionString", value); }
        }
    }

    public class XmlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public XmlConnectionStringBuilder()
        {
        }

        public XmlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string XmlFile
        {
            get { return TryGetValue("XmlFile", out object value) ? (string)value : null; }
            set { this["XmlFile"] = value; }
        }

        public string XsdFile
        {
            get { return TryGetValue("XsdFile", out object value) ? (string)value : null; }
            set { this["XsdFile"] = value; }
        }
    }
}
