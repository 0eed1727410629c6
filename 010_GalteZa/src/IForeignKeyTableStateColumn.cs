/*
 * Table state column that is linked to a table key through TableKey.
 */
namespace GalteZa
{
    public interface IForeignKeyTableStateColumn : ITableStateColumn
    {
        string TableKey { get; set; }
    }
}
