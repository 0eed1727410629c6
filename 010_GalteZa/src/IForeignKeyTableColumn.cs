/*
 * Table column property definition that is linked to a table key through TableKey.
 */
namespace GalteZa
{
    public interface IForeignKeyTableColumn : IPropertyDefinition, ITableColumn
    {
        string TableKey { get; set; }
    }
}
