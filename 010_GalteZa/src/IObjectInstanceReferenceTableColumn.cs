/*
 * Table column form of an object-instance reference, adding a flag for automatically setting the
 * table row reference.
 */
namespace GalteZa
{
	public interface IObjectInstanceReferenceTableColumn : IObjectInstanceReferencePropertyDefinition, ITableColumn
	{
		bool AutoSetTableRowReference { get; set; }
	}
}
