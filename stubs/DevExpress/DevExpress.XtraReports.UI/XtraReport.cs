// Stand-in for the reporting library's report (DevExpress.XtraReports.UI.XtraReport), a whole reporting engine:
// it loads a layout (XML, or a report class saved as code when the settings allow it), holds its bands and
// parameters, and saves them as an XML layout.
using System;
using System.IO;
using System.Text;
using DevExpress.XtraReports.Configuration;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.Serialization;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : XtraReportBase
    {
        public ParameterCollection Parameters { get; } = new ParameterCollection();

        public bool RequestParameters { get; set; } = true;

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
