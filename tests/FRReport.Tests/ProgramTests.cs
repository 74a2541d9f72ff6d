/*
 * Runs the FRReport program in the same process by loading its assembly and invoking its entry
 * point, with console output captured, against the example template, XML and XSD kept in a data
 * folder beside the test binaries. The output tests check the CSV lines and the PDF page text. The
 * update test checks that the connection string is rewritten, and that a second run with the same
 * paths leaves the file byte for byte unchanged. The other tests check that a missing option
 * prints the usage text and that a bad template is reported in the log file.
 */
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace FRReport.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The example.frx, example.xml and example.xsd files have to be copied next to the test
        /// assembly for these paths to resolve.
        /// </summary>
        private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");
        private static readonly string Xml = Path.Combine(Data, "example.xml");
        private static readonly string Xsd = Path.Combine(Data, "example.xsd");

        /// <summary>
        /// The arguments go to the entry point as one string[] element. Console.Out is put back in
        /// the finally block, so an exception from the program does not leave later tests writing
        /// into this StringWriter.
        /// </summary>
        private static string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assembly.Load("FRReport").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Both output tests write to the same temporary file name and differ only in the
        /// extension, which each run overwrites.
        /// </summary>
        private static string Output(string extension)
        {
            string output = Path.Combine(Path.GetTempPath(), "FRReport.Tests" + extension);
            Run("output", "/template", Path.Combine(Data, "example.frx"), "/xml", Xml, "/xsd", Xsd, "/output", output);
            return output;
        }

        [Fact]
        public void OutputToCsvWritesTheDataRows()
        {
            string[] lines = File.ReadAllLines(Output(".csv"));

            // Each line is one data row with its fields joined by semicolons and no quotes, and no
            // title or header line appears.
            Assert.Equal(new[] { "P-100;Bracket;4", "P-200;Hinge;12", "P-300;Latch;7" }, lines);
        }

        [Fact]
        public void OutputToPdfWritesTheRowsOnThePage()
        {
            PdfReader reader = new PdfReader(Output(".pdf"));
            // PDF page content keeps text as literal strings in parentheses, so the checks search
            // for the parenthesised text. "P-200 Hinge 12" has to be one run of text for the
            // second check to pass.
            string page = Encoding.ASCII.GetString(reader.GetPageContent(1));

            Assert.Contains("(Parts list)", page);
            Assert.Contains("(P-200 Hinge 12)", page);
        }

        [Fact]
        public void UpdateSavesTheTemplateOnlyWhenTheDataSourceDiffers()
        {
            string template = Path.Combine(Path.GetTempPath(), "FRReport.Tests.frx");
            File.Copy(Path.Combine(Data, "example.frx"), template, true);

            // The first run points the template's XmlDataConnection at the given XML and XSD
            // paths.
            Run("update", "/template", template, "/xml", Xml, "/xsd", Xsd);
            string connection = (string)XDocument.Load(template).Root.Element("Dictionary").Element("XmlDataConnection").Attribute("ConnectionString");
            Assert.Contains(Xml, connection);
            Assert.Contains(Xsd, connection);

            // Saving again would drop the trailing blank lines.
            File.AppendAllText(template, "\n\n");
            // The paths now match the saved ones, so identical bytes show that the second run did
            // not save the template.
            byte[] before = File.ReadAllBytes(template);
            Run("update", "/template", template, "/xml", Xml, "/xsd", Xsd);
            Assert.Equal(before, File.ReadAllBytes(template));
        }

        [Fact]
        public void MissingOptionPrintsTheUsage()
        {
            // The /output option is left out, so the command is incomplete.
            string output = Run("output", "/template", Path.Combine(Data, "example.frx"), "/xml", Xml, "/xsd", Xsd);

            Assert.Contains("Usage: FRReport <sub_command> [options]", output);
        }

        [Fact]
        public void ErrorGoesToTheLog()
        {
            string template = Path.Combine(Path.GetTempPath(), "FRReport.Tests.txt");
            File.WriteAllText(template, "not a template");
            // The log is read from the current directory. It is deleted first so the check sees
            // only this run's message, and File.Delete does not throw when the file is absent.
            File.Delete("FRReport.exe.log");

            Run("update", "/template", template, "/xml", Xml, "/xsd", Xsd);

            // The plain-text template fails when it is parsed as XML, and this is the start of
            // that parser's message.
            Assert.Contains("Message: Data at the root level is invalid", File.ReadAllText("FRReport.exe.log"));
        }
    }
}
