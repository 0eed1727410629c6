using System;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Marks an importer definition whose importers read the model's own tables through
	/// IGridDataOpenImportDataContext.GetLocalTableRecords; unmarked importers may not.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class RequiresGetLocalTableRecordsAttribute : Attribute
	{
	}
}
