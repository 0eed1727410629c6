/*
 * Named import binding tied to an import data connector.
 */
namespace GalteZa
{
  public interface ITableImportBinding
  {
    string Name { get; }
    IImportDataConnector DataConnector { get; }
  }
}
