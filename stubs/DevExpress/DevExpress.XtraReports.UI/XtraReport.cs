// Stand-in for the reporting library's report (DevExpress.XtraReports.UI.XtraReport), a whole reporting engine:
// it loads a layout (XML, or a report class saved as code when the settings allow it), holds its bands and
// parameters, saves them as an XML layout, and builds a plain document of them (title, parameters, bands with the
// text of their elements, the data source's rows in the detail bands) into its printing system's pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.XtraReports.Configuration;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.Serialization;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : XtraReportBase
    {
        public ParameterCollection Parameters { get; } = new ParameterCollection();

        private const int LinesPerPage = 50;

        public bool RequestParameters { get; set; } = true;

        public PrintingSystemBase PrintingSystem { get; } = new PrintingSystemBase();

        /// <summary>Raised once the document is built.</summary>
        public event EventHandler AfterPrint;

        /// <summary>Raised when a designer has loaded the report.</summary>
        public event DesignerLoadedEventHandler DesignerLoaded;

        internal void RaiseDesignerLoaded(DesignerLoadedEventArgs e)
        {
            DesignerLoaded?.Invoke(this, e);
        }

        public void CreateDocument()
        {
            CreateDocument(false);
        }

        /// <summary>Builds the document; the stand-in builds it at once whether or not the caller would wait.</summary>
        public void CreateDocument(bool buildPagesInBackground)
        {
            OnDataSourceDemanded(EventArgs.Empty);
            var lines = new List<string> { Name ?? string.Empty, string.Empty };
            foreach (Parameter parameter in Parameters.Where(p => p.Visible))
                lines.Add($"{(string.IsNullOrEmpty(parameter.Description) ? parameter.Name : parameter.Description)}: {FormatValue(parameter.Value)}");
            AddBands(this, lines, 0);
            var pages = new List<List<string>>();
            for (int start = 0; start < lines.Count; start += LinesPerPage)
                pages.Add(lines.Skip(start).Take(LinesPerPage).ToList());
            PrintingSystem.SetPages(pages);
            AfterPrint?.Invoke(this, EventArgs.Empty);
        }

        private static void AddBands(XtraReportBase section, List<string> lines, int depth)
        {
            string indent = new string(' ', depth * 2);
            foreach (Band band in section.Bands)
            {
                foreach (XRControl control in band.Controls)
                {
                    string text = control.LayoutProperties.FirstOrDefault(p => p.Key == "Text").Value;
                    if (!string.IsNullOrEmpty(text))
                        lines.Add(indent + text);
                }
                if (band is XtraReportBase nested)
                    AddBands(nested, lines, depth + 1);
                else if (band.ControlType == "DetailBand" && section.DataSource is IEnumerable rows && !(section.DataSource is string))
                {
                    foreach (object row in rows)
                    {
                        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(row);
                        lines.Add(indent + string.Join(" | ", properties.Cast<PropertyDescriptor>().Take(8).Select(p => FormatValue(p.GetValue(row)))));
                    }
                }
            }
        }

        private static string FormatValue(object value)
        {
            if (value is string[] values)
                return string.Join(", ", values);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>Loads a report from a layout stream; loadState is accepted as the callers pass it.</summary>
        public static XtraReport FromStream(Stream stream, bool loadState)
        {
            string layout;
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                layout = reader.ReadToEnd();
            }

            var report = new XtraReport();
            switch (FileFormatDetector.GetSerializationFormat(layout))
            {
                case SerializationFormat.Xml:
                    ReportLayoutSerializer.ReadXml(layout, report);
                    break;
                case SerializationFormat.CodeDom:
                    if (!Settings.Default.AllowCodeDomLayoutDeserialization)
                        throw new InvalidOperationException("Loading a report layout saved as code is not allowed.");
                    ReportLayoutSerializer.ReadCodeDom(layout, report);
                    break;
                default:
                    throw new InvalidDataException("The stream does not hold a report layout.");
            }
            return report;
        }

        public static XtraReport FromFile(string path, bool loadState)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                return FromStream(stream, loadState);
            }
        }

        /// <summary>Writes the layout as XML; the stream stays open.</summary>
        public void SaveLayoutToXml(Stream stream)
        {
            ReportLayoutSerializer.WriteXml(this, stream);
        }
    }
}
