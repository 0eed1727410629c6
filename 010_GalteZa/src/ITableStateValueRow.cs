/*
 * A row of table state values, reached through its StateValues collection.
 */
namespace GalteZa
{
   public interface ITableStateValueRow
    {
      ITableStateValues StateValues { get;}
    }
}
