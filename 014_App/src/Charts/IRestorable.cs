/*
 * Declares a positioned object that can save its state as an untyped object and later restore from
 * that object.
 */
namespace Displays;
using AgentPopulations;
internal interface IDisplayRestorable : IPositionedObject
{
    object GetRestoreData();
    void RestoreTo(object data);
}
