/*
 * Supplies each process trigger with a ThresholdCrossingState that receives this factory as its
 * project.
 */
namespace Curves;

internal class StateRunSpaceProvider : App.Resolving.RunSpaceFactory
{
    public StateRunSpaceProvider(Xr _project, Numeric.HostOptions _definition) 
        : base(_project, _definition) { }

    public override global::App.Model.StateRunSpace CreateStateRunSpace(global::App.Elements.ElementRunSpace processTrigger)
    {
        return new Numeric.ThresholdCrossingState(this, processTrigger);
    }  
}
