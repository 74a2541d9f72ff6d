/*
 * Renders a FastReport template against an XML/XSD data source into a PDF or CSV file, or rewrites
 * the template's first data connection so it points at given XML and XSD files. Main first parses
 * the arguments into an option map keyed by uppercase names. It runs a branch only when the
 * subcommand matches, every required option is present and each named input file exists; otherwise
 * it prints usage. Both branches switch off the global progress display while they work and
 * restore it afterwards. Any exception is written to a log file instead of escaping.
 */
using FastReport;
using FastReport.Export;
using FastReport.Export.Csv;
using FastReport.Export.Pdf;
using FastReport.Data;
using FastReport.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FRReport
{
    class Program
    {
        /// <summary>
        /// The member names double as file extensions: the output path's extension, uppercased, is
        /// parsed against them to choose the exporter.
        /// </summary>
        private enum SupportExtension
        {
            CSV,
            PDF
        }

        private static ExportBase CreateExport(SupportExtension extension)
        {
            switch (extension)
            {
                case SupportExtension.CSV:
                    // DataOnly limits the CSV to data band contents, and NoQuotes writes values
                    // without surrounding quotes.
                    return new CSVExport() { NoQuotes = true, DataOnly = true };
                case SupportExtension.PDF:
                    return new PDFExport();
                default:
                    return null;
            }
        }

        static void Main(string[] args)
        {
            // Only the first argument is taken as the subcommand, so options are read from index 1
            // onward.
            string sub_command = args.FirstOrDefault();
            char[] parameterPrefix = new char[] { '-', '/' };
            Dictionary<string, string> options = new Dictionary<string, string>();

            // Arguments are read as key/value pairs two at a time, so alignment matters: in
            // "output /template a.frx /xml b.xml", index 1 gives TEMPLATE=a.frx and index 3 gives
            // XML=b.xml.
            for (int i = 1; i < args.Length; i = i + 2)
            {
                // A key needs a leading '-' or '/' plus at least one more character; "/xml"
                // becomes "XML", so option names match regardless of case.
                string key = (args[i].Length > 1 && parameterPrefix.Contains(args[i][0])) ? (args[i].Substring(1).ToUpper()) : null;
                // A trailing key with nothing after it gets a null value and is skipped by the
                // check below.
                string value = (i + 1 < args.Length) ? args[i + 1] : null;
                if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value))
                {
                    // Add throws if the same key appears twice, and that exception is not caught
                    // here.
                    options.Add(key, value);
                }
            }

            string templatePath = null, xmlPath = null, xsdPath = null, outputPath;

            // The conditions short-circuit in order, so a missing option or file skips the later
            // checks and falls through to the usage text. For "C:\out\r.pdf", GetExtension gives
            // ".pdf", Substring(1) gives "pdf", and ToUpper gives "PDF", which parses to
            // SupportExtension.PDF.
            if (string.Compare(sub_command, "OUTPUT", true) == 0 
                && options.TryGetValue("TEMPLATE", out templatePath) && File.Exists(templatePath)
                && options.TryGetValue("XML", out xmlPath) && File.Exists(xmlPath)
                && options.TryGetValue("XSD", out xsdPath) && File.Exists(xsdPath)
                && options.TryGetValue("OUTPUT", out outputPath) && Path.HasExtension(outputPath)
                && Enum.TryParse(Path.GetExtension(outputPath).Substring(1).ToUpper(), out SupportExtension extension))
            {
                using (Report report = new Report())
                {
                    using (FileStream templateFile = new FileStream(templatePath, FileMode.Open))
                    {
                        using (ExportBase export = CreateExport(extension))
                        {
                            // FileMode.Create truncates or creates the output before the report is
                            // prepared, so the file exists even when a later step fails.
                            using (FileStream outputFile = new FileStream(outputPath, FileMode.Create))
                            {
                                // Save current progress setting, disable it temporary
                                bool progress_setting = Config.ReportSettings.ShowProgress;
                                // ShowProgress is a process-wide setting, so it is saved and
                                // restored in finally rather than left changed.
                                Config.ReportSettings.ShowProgress = false;

                                try
                                {
                                    report.Load(templateFile);
                                    // The template's first connection is re-pointed at the
                                    // supplied files before Prepare, so the report reads the new
                                    // data; a template with no connections throws here and lands
                                    // in the log.
                                    report.Dictionary.Connections[0].ConnectionString 
                                        = new XmlConnectionStringBuilder() {
                                        XmlFile = xmlPath,
                                        XsdFile = xsdPath
                                        }.ToString();
                                    report.Prepare();
                                    export.ShowProgress = false;
                                    export.OpenAfterExport = false;
                                    // The exporter writes into the open stream; the using blocks
                                    // then close the stream, dispose the exporter and dispose the
                                    // report.
                                    report.Export(export, outputFile);
                                }
                                catch (Exception ex)
                                {
                                    // The log uses a relative name, so it lands in the current
                                    // working directory, and each failure overwrites the previous
                                    // log.
                                    File.WriteAllText("FRReport.exe.log", "Arguments: " + string.Join(",", args) + " " + Environment.NewLine + " Message: " + ex.Message);
                                }
                                finally
                                {
                                    // Restore progress setting
                                    Config.ReportSettings.ShowProgress = progress_setting;
                                }
                            }
                        }
                    }
                }
            }
            else if (string.Compare(sub_command, "UPDATE", true) == 0
                && options.TryGetValue("TEMPLATE", out templatePath) && File.Exists(templatePath)
                && options.TryGetValue("XML", out xmlPath) && File.Exists(xmlPath)
                && options.TryGetValue("XSD", out xsdPath) && File.Exists(xsdPath))
            {
                using (Report report = new Report())
                {
                    // Save current progress setting, disable it temporary
                    bool progress_setting = Config.ReportSettings.ShowProgress;
                    Config.ReportSettings.ShowProgress = false;

                    try
                    {
                        // This branch loads by path, not by stream, because the same path is
                        // written back by Save below.
                        report.Load(templatePath);
                        XmlConnectionStringBuilder builder = new XmlConnectionStringBuilder(report.Dictionary.Connections[0].ConnectionString);
                        // The paths are compared case-insensitively, and the template is saved
                        // only when either path differs, so a template already pointing at these
                        // files is left untouched.
                        if (string.Compare(builder.XmlFile, xmlPath, true) != 0 || string.Compare(builder.XsdFile, xsdPath, true) != 0)
                        {
                            builder.XmlFile = xmlPath;
                            builder.XsdFile = xsdPath;
                            // The builder keeps the other settings parsed from the existing
                            // connection string and changes only the XML and XSD file entries.
                            report.Dictionary.Connections[0].ConnectionString = builder.ToString();
                            report.Save(templatePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        File.WriteAllText("FRReport.exe.log", "Arguments: " + string.Join(",", args) + " " + Environment.NewLine + " Message: " + ex.Message);
                    }
                    finally
                    {
                        // Restore progress setting
                        Config.ReportSettings.ShowProgress = progress_setting;
                    }
                }
            }
            else
            {
                // Usage is printed both for an unknown subcommand and for a known one whose
                // options are missing, point at absent files, or give an unsupported output
                // extension.
                Console.Write(string.Join(Environment.NewLine,
                    "FRReport is an utility tool for AP100US to run FastReport functions.",
                    "Usage: FRReport <sub_command> [options]",
                    "",
                    "Available subcommands:",
                    "   output",
                    "   update",
                    "",
                    "Subcommands:",
                    "   output:",
                    "       Generate PDF/CSV report via FastReport functions.",
                    "       Usage: FRReport output      /template <path_to_template>",
                    "                                   /xml <path_to_datasource_xml>",
                    "                                   /xsd <path_to_xsd_for_xml>",
                    "                                   /output <path_to_output>",
                    "       Options:",
                    "           path_to_template        Path to the FastReport.Net template file.",
                    "           path_to_datasource_xml  Path to the data source XML generated by AP100US.",
                    "           path_to_xsd_for_xml     Path to the XSD format for AP100US data source XML.",
                    "           path_to_output          Path to the output PDF/CSV report file.",
                    "",
                    "   update:",
                    "       Update the data source connection string in FRX template.",
                    "       Usage: FRReport update      /template <path_to_template>",
                    "                                   /xml <path_to_datasource_xml>",
                    "                                   /xsd <path_to_xsd_for_xml>",
                    "       Options:",
                    "           path_to_template        Path to the FastReport.Net template file.",
                    "           path_to_datasource_xml  Path to the data source XML generated by AP100US.",
                    "           path_to_xsd_for_xml     Path to the XSD format for AP100US data source XML.",
                    "",
                    ""));
            }
        }
    }
}
