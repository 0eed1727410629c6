/*
 * Named, mutable collection of table state columns with one Add method per column kind (real,
 * integer, boolean, date-time, string, list and foreign key), each taking a name and returning the
 * column typed for that kind.
 */
namespace GalteZa
{
   public interface ITableStateColumns : INamedDorvetecCollection<ITableStateColumn>, INamedMutableDorvetecCollection<ITableStateColumn>
  {
        IRealTableStateColumn AddRealColumn(string Name);

        IIntegerTableStateColumn AddIntegerColumn(string Name);

        IBooleanTableStateColumn AddBooleanColumn(string Name);

        IDateTimeTableStateColumn AddDateTimeColumn(string Name);

        IStringTableStateColumn AddStringColumn(string Name);

        IListTableStateColumn AddListColumn(string Name);

        IForeignKeyTableStateColumn AddForeignKeyColumn(string name);

  }
}
