/*
 * Table state column carrying a unit type and a unit-type property name.
 */
namespace GalteZa
{
   public interface IUnitizedTableStateColumn : ITableStateColumn, IStateDefinition
    {
      DorvetecUnitType UnitType { get; set; }

      string UnitTypeProperty { get; set; }
    }
}
