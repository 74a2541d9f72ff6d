// Stands in for FastReport.Net: writes the bands that Report.Prepare printed as CSV lines or PDF paragraphs.
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FastReport.Export
{
    public abstract class ExportBase : IDisposable
    {
        // Kept but not acted on: there is no progress window or viewer.
        public bool ShowProgress { get; set; }

        /// <summary>
        /// Ignored here. In FastReport.Net, a true value opens the exported file after the export
        /// finishes.
        /// </summary>
        public bool OpenAfterExport { get; set; }

        internal abstract void Export(List<PreparedBand> bands, Stream stream);

        public void Dispose()
        {
        }
    }
}

namespace FastReport.Export.Csv
{
    public class CSVExport : ExportBase
    {
        public bool NoQuotes { get; set; }

        public bool DataOnly { get; set; }

        internal override void Export(List<PreparedBand> bands, Stream stream)
        {
            IEnumerable<string> lines = bands.Where(band => !DataOnly || band.DataSource != null)
                .Select(band => string.Join(";", band.Texts.Select(text => NoQuotes ? text : "\"" + text + "\"")));
            byte[] bytes = Encoding.UTF8.GetBytes(string.Concat(lines.Select(line => line + Environment.NewLine)));
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace FastReport.Export.Pdf
{
    public class PDFExport : ExportBase
    {
        internal override void Export(List<PreparedBand> bands, Stream stream)
        {
            Document document = new Document();
            PdfWriter.GetInstance(document, stream);
            document.Open();
            foreach (PreparedBand band in bands)
            {
                document.Add(new Paragraph(string.Join(" ", band.Texts)));
            }
            document.Close();
        }
    }
}
