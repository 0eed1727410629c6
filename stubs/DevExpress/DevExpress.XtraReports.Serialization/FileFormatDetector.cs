// Stand-in for the reporting library's layout format detection (DevExpress.XtraReports.Serialization.FileFormatDetector):
// XML when the text is an XML document, CodeDOM when it declares a class deriving from XtraReport.
using System.Text.RegularExpressions;

namespace DevExpress.XtraReports.Serialization
{
    public static class FileFormatDetector
    {
        internal static readonly Regex ReportClass = new Regex(@"\bclass\s+(\w+)\s*:\s*(?:global::)?(?:[\w.]+\.)?XtraReport\b");

        public static SerializationFormat GetSerializationFormat(string layout)
        {
            if (string.IsNullOrWhiteSpace(layout))
                return SerializationFormat.Unknown;
            if (layout.TrimStart('\uFEFF', ' ', '\t', '\r', '\n').StartsWith("<"))
                return SerializationFormat.Xml;
            return ReportClass.IsMatch(layout) ? SerializationFormat.CodeDom : SerializationFormat.Unknown;
        }
    }
}
