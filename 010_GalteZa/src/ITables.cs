/*
 * Named, mutable collection of tables that can also create an output table by name.
 */
namespace GalteZa
{
   public interface ITables : INamedDorvetecCollection<ITable>, INamedMutableDorvetecCollection<ITable>
   {
      ITable CreateOutputTable(string name);
   }
}
