/*
 * Table column, also a property definition, carrying a unit type and a unit-type property name.
 */
namespace GalteZa
{
   public interface IUnitizedTableColumn : ITableColumn, IPropertyDefinition
    {
      DorvetecUnitType UnitType { get; set; }

      string UnitTypeProperty { get; set; }
    }
}
