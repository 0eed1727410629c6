/*
 * Settable string binding per table name, as held by a scenario's TableBindingValues.
 */
namespace GalteZa
{
  public interface ITableBindingValues
  {
    string this[string tableName] { get; set; }
  }
}
