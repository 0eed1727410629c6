/*
 * Outcome of an import: whether it completed, whether it was cancelled, and a message.
 */
namespace GalteZa
{
    public interface IDataImportResult
    {
        bool Complete { get; }
        bool Cancelled { get; }
        string Message { get; }
    }
}
