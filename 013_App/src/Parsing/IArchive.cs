namespace Parsing
{
    internal interface IArchive
    {
        IArchiveEntry CreateEntry(string name);
        global::System.IO.Stream OpenReadStream(string name);
        global::System.Collections.Generic.IEnumerable<string> AvailableStreams { get; }
        bool PrepareFromXml(global::System.Xml.XmlReader reader);
        void WriteToXml(global::System.Xml.XmlWriter writer);
    }
}
