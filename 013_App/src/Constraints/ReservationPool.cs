/*
 * Reuses ConstraintManager instances within one simulation run. Rent pops a pooled manager, or
 * creates one when the stack is empty, then rebuilds its constraints for the given token, owner
 * and logic run spaces. Return hands it back for later reuse.
 */
namespace Constraints;

using System.Collections.Generic;
using App.Tokens;
using App.Facility;
using App.Inventory;
using App.Properties;
using AddInRegistry;

#nullable disable
internal sealed class ReservationPool
{
  private readonly SimulationRun simulationRun;
  private readonly Stack<ConstraintManager> pool;

  public ReservationPool(SimulationRun simulationRun)
  {
    this.simulationRun = simulationRun;
    pool = new Stack<ConstraintManager>();
  }

  public ConstraintManager Rent(
    TokenRunSpace token,
    ObjectRunSpace owner,
    List<ConstraintLogicRunSpace2> constraintLogicRunSpaces,
    RepeatGroup materialAvailabilityConstraintsRepeatingPropertyInstance)
  {
    ConstraintManager manager;
    if (pool.Count == 0)
      manager = new ConstraintManager(simulationRun);
    else
      manager = pool.Pop();
    manager.BuildConstraints(token, owner, constraintLogicRunSpaces, materialAvailabilityConstraintsRepeatingPropertyInstance);
    return manager;
  }

  public void Return(ConstraintManager manager)
  {
    // Reset runs before the push, so a manager in the stack holds no state from its last token.
    // Returning the same manager twice would put it in the stack twice.
    manager.Reset();
    pool.Push(manager);
  }

}
