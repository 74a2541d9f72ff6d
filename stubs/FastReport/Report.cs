// Stands in for FastReport.Net: reads an FRX template, fills its text objects from the XML data source
// and hands the printed bands to an export. Layout, formats, scripts and nested bands are not drawn.
using FastReport.Data;
using FastReport.Export;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace FastReport
{
    public class Report : IDisposable
    {
        private XDocument template;

        public Dictionary Dictionary { get; private set; }

        internal List<PreparedBand> PreparedBands { get; } = new List<PreparedBand>();

        public void Load(Stream stream)
        {
            Load(XDocument.Load(stream));
        }

        public void Load(string fileName)
        {
            Load(XDocument.Load(fileName));
        }

        private void Load(XDocument document)
        {
            template = document;
            Dictionary = new Dictionary(document);
        }

        public void Save(string fileName)
        {
            template.Save(fileName);
        }

        /// <summary>
        /// Returns nothing here, while FastReport.Net's Prepare returns a bool. Every band under a
        /// ReportPage is printed once, or once per row of its DataSource table.
        /// </summary>
        public void Prepare()
        {
            DataSet data = new DataSet();
            foreach (XmlDataConnection connection in Dictionary.Connections)
            {
                XmlConnectionStringBuilder builder = new XmlConnectionStringBuilder(connection.ConnectionString);
                data.ReadXmlSchema(builder.XsdFile);
                data.ReadXml(builder.XmlFile);
            }

            PreparedBands.Clear();
            foreach (XElement band in template.Root.Elements("ReportPage").SelectMany(page => page.Elements()))
            {
                string dataSource = (string)band.Attribute("DataSource");
                IEnumerable<DataRow> rows = dataSource == null ? new DataRow[] { null } : data.Tables[dataSource].Rows.Cast<DataRow>();
                foreach (DataRow row in rows)
                {
                    List<string> texts = band.Elements("TextObject")
                        .Select(text => Fill(data, (string)text.Attribute("Text"), dataSource, row)).ToList();
                    PreparedBands.Add(new PreparedBand() { DataSource = dataSource, Texts = texts });
                }
            }
        }

        // Replaces every [Table.Column] with the current row of its band's table, or else the table's first row.
        private static string Fill(DataSet data, string text, string dataSource, DataRow row)
        {
            return Regex.Replace(text ?? "", @"\[(\w+)\.(\w+)\]", match =>
            {
                string table = match.Groups[1].Value;
                DataRow source = (table == dataSource) ? row : data.Tables[table].Rows[0];
                return source[match.Groups[2].Value].ToString();
            });
        }

        public void Export(ExportBase export, Stream stream)
        {
            export.Export(PreparedBands, stream);
        }

        public void Dispose()
        {
        }
    }

    internal class PreparedBand
    {
        public string DataSource;
        public List<string> Texts;
    }
}
