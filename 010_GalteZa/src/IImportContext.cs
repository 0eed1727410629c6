/*
 * Import details: the data folder and the name of the table being imported.
 */
namespace GalteZa
{
    public interface IImportContext
    {
        string DataFolder { get; }
        string TableName { get; }
    }
}
