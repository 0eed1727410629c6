/*
 * A single run-time table row, exposing its property readers and its states.
 */
namespace GalteZa
{
   public interface ITableRuntimeDataRow
    {
      IPropertyReaders Properties { get; }
      IStates States { get; }
    }
}
