/*
 * State definition that carries a unit type and a unit-type property name.
 */
namespace GalteZa
{
   public interface IUnitizedStateDefinition : IStateDefinition
    {
      DorvetecUnitType UnitType { get; set; }

      string UnitTypeProperty { get; set; }
    }
}
