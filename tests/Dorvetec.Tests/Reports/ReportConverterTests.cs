extern alias DorvetecApp;

using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DorvetecApp::App.Views;
using DevExpress.XtraReports.UI;
using Xunit;

namespace Dorvetec.Tests.Reports
{
    /// <summary>Runs the report converter as the App runs it: ReportConverter/QualaVex.exe beside the App, under Mono.</summary>
    public class ReportConverterTests
    {
        const string CodeDomReport = @"namespace Reports
{
    public class SalesReport : DevExpress.XtraReports.UI.XtraReport
    {
        private DevExpress.XtraReports.UI.DetailBand Detail;
        private DevExpress.XtraReports.Parameters.Parameter Author;

        private void InitializeComponent()
        {
            this.Detail = new DevExpress.XtraReports.UI.DetailBand();
            this.Author = new DevExpress.XtraReports.Parameters.Parameter();
            this.Detail.Name = ""Detail"";
            this.Author.Name = ""Author"";
            this.Author.Value = ""Someone"";
            this.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] { this.Detail });
            this.Parameters.AddRange(new DevExpress.XtraReports.Parameters.Parameter[] { this.Author });
            this.Name = ""SalesReport"";
        }
    }
}
";

        static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The converter's path in the App's output folder of the same configuration as these tests.</summary>
        static string ConverterPath() => BuiltOutput.App("ReportConverter", "QualaVex.exe");

        static (int ExitCode, string Output, string Error) Run(params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + string.Join("\" \"", new[] { ConverterPath() }.Concat(args)) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Under Mono the exit status holds the low byte of the program's return value.
                return ((sbyte)process.ExitCode, output.Result, error);
            }
        }

        [Fact]
        public void Code_layout_is_saved_as_xml_layout_in_the_new_file()
        {
            var dir = NewFolder();
            var original = Path.Combine(dir, "SalesReport.cs");
            var converted = Path.Combine(dir, "SalesReport.repx");
            File.WriteAllText(original, CodeDomReport);

            var result = Run(original, converted);

            Assert.Equal(0, result.ExitCode);
            Assert.Equal(CodeDomReport, File.ReadAllText(original));
            var layout = XDocument.Load(converted).Root;
            Assert.Equal("SalesReport", (string)layout.Attribute("Name"));
            Assert.Contains("Author", layout.ToString());
        }

        [Fact]
        public void Same_path_for_both_overwrites_the_original()
        {
            var original = Path.Combine(NewFolder(), "SalesReport.cs");
            File.WriteAllText(original, CodeDomReport);

            var result = Run(original, original);

            Assert.Equal(0, result.ExitCode);
            Assert.Equal("SalesReport", (string)XDocument.Load(original).Root.Attribute("Name"));
        }

        [Fact]
        public void One_argument_gives_the_usage_message_and_minus_one()
        {
            var result = Run(Path.Combine(NewFolder(), "SalesReport.cs"));

            Assert.Equal(-1, result.ExitCode);
            Assert.Contains("Must provide orignal and final file name", result.Error);
        }

        [Fact]
        public void A_file_that_is_no_report_fails_with_minus_one()
        {
            var dir = NewFolder();
            var original = Path.Combine(dir, "notes.txt");
            var converted = Path.Combine(dir, "notes.repx");
            File.WriteAllText(original, "not a report");

            var result = Run(original, converted);

            Assert.Equal(-1, result.ExitCode);
            Assert.Contains("Failed to convert file", result.Output);
            Assert.Contains("Exception when attempting to re-save report", result.Error);
        }

        [Fact]
        public void The_Apps_converter_starts_the_converter_on_a_code_layout_and_the_report_loads_from_its_xml()
        {
            using (var converter = new CodeDomReportConverter())
            {
                Assert.True(converter.ConvertToXml(CodeDomReport));

                var report = XtraReport.FromStream(converter.OpenXmlStream(), true);

                Assert.Equal("SalesReport", report.Name);
                Assert.Equal("Someone", report.Parameters["Author"].Value);
            }
        }
    }
}
