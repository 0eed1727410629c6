/*
 * Resolves a table reference property to runtime table data within a given context.
 */
namespace GalteZa
{
	public interface ITableReferencePropertyReader
	{
		ITableRuntimeData GetTableReference(IExecutionContext context);
	}
}
