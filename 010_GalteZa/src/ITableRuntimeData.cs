/*
 * Gives run-time access to a table's rows: count them, read or remove one by index, clear them
 * all, or add a row with or without a key value, each call given an execution context.
 */
namespace GalteZa
{
   public interface ITableRuntimeData
    {
      int GetCount(IExecutionContext context);
      ITableRuntimeDataRow GetRow(int index, IExecutionContext context);
      ITableRuntimeDataRow AddRow(IExecutionContext context);
      ITableRuntimeDataRow AddRow(IExecutionContext context, object keyValue);
      void RemoveRow(int index, IExecutionContext context);
      void RemoveAllRows(IExecutionContext context);
      ITable Table { get; }
    }
}
