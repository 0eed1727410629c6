/*
 * Named collection of state definitions that grows through typed Add methods; every adder returns
 * the base IStateDefinition, and one AddRealState overload also takes a DorvetecUnitType.
 */
using System;

namespace GalteZa
{
  public interface IStateDefinitions : INamedDorvetecCollection<IStateDefinition>
  {
    IStateDefinition AddState(System.String Name);
    IStateDefinition AddRealState(System.String Name);
    IStateDefinition AddRealState(System.String Name, DorvetecUnitType unitType);
    IStateDefinition AddStringState(System.String Name);
    IStateDefinition AddDateTimeState(System.String Name);
    IStateDefinition AddListState(System.String Name);
  }
}
