namespace Parsing
{
    internal interface IArchiveEntry
    {
        string Name { get; }
        global::System.IO.Stream OpenWriteStream();
    }
}
