/*
 * Property definition with a unit type and a unit-type property name; its default unit is resolved
 * by GetDefaultUnit against a property-definitions context.
 */
using System;

namespace GalteZa
{
   public interface IUnitizedPropertyDefinition : IPropertyDefinition
    {
      DorvetecUnitType UnitType { get; set; }

      string UnitTypeProperty { get; set; }

      [Obsolete("It is recommended to use GetDefaultUnit() method instead")]
      IUnitBase DefaultUnit { get;}

      IUnitBase GetDefaultUnit(IPropertyDefinitions context);
    }
}
