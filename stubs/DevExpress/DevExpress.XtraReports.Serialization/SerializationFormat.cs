// Stand-in for the reporting library's layout formats (DevExpress.XtraReports.Serialization.SerializationFormat).
namespace DevExpress.XtraReports.Serialization
{
    public enum SerializationFormat
    {
        /// <summary>Neither an XML layout nor a report class.</summary>
        Unknown,
        /// <summary>A report class in C# source, as a designer saves it.</summary>
        CodeDom,
        /// <summary>The XML layout that SaveLayoutToXml writes.</summary>
        Xml
    }
}
