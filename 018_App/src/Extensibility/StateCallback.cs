/*
 * Callback that receives a simulation run entity together with a CT state value.
 */
namespace Extensibility
{
    internal delegate void StateCallback(global::AddInRegistry.SimulationRun entity, CT state);
}
