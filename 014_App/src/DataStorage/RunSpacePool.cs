/*
 * Recycles token run spaces for one token definition. Acquire takes a released run space off a
 * stack, or builds a new one from the creator instance when the stack is empty, then calls Enter
 * on it with the caller's arguments. Release resets a run space and pushes it back. The stack is
 * threaded through each element's previous-token link, so that link holds pool state while an
 * element sits there.
 */
namespace DataStorage;

internal class RunSpacePool
{
  private global::AddInRegistry.SimulationRun context;
  private global::App.Tokens.TokenInstance clileRunSpaceCreator;
  /// <summary>
  /// Top of the stack of released run spaces, or null when none are free.
  /// </summary>
  private global::App.Tokens.TokenRunSpace? runSpaceDestructionStack;

  public RunSpacePool(global::App.Tokens.TokenDefinition clileTableCreator, global::AddInRegistry.SimulationRun context)
  {
    this.context = context;
    clileRunSpaceCreator = (clileTableCreator.CreateInstance("CreatorInstance") as global::App.Tokens.TokenInstance)!;
  }

  public  global::App.Tokens.TokenRunSpace Acquire(global::App.Tokens.TokenRunSpace parentTokenRunSpace, global::App.Facility.ProcessFlow table, global::App.Facility.ObjectRunSpace tableNameTok, global::App.Facility.ObjectRunSpace tableQueryExpr, global::StepDefinitions.Entity2 isQueryFilter, global::Logs.LotAllocation begin, global::App.Definitions.RefSetCache end)
  {
    global::App.Tokens.TokenRunSpace element;
    if (runSpaceDestructionStack == null)
    {
      element = (clileRunSpaceCreator.CreateElementRunSpace(context.GetRootRunSpace(), context) as global::App.Tokens.TokenRunSpace)!;
    }
    else
    {
      element = runSpaceDestructionStack;
      runSpaceDestructionStack = element.GetPreviousLink();
      // Clearing the link detaches the reused element, so it carries no reference into the run
      // spaces still on the stack.
      element.SetPreviousToken((global::App.Tokens.TokenRunSpace)null!);
    }
    element.Enter(parentTokenRunSpace, table, tableNameTok, tableQueryExpr, isQueryFilter, begin, end);

    return element;
  }

  public void Release(global::App.Tokens.TokenRunSpace tableScript)
  {
    tableScript.Reset();
    // When the stack is empty this stores null, which marks the bottom of the stack for later
    // pops.
    tableScript.SetPreviousToken(runSpaceDestructionStack!);
    runSpaceDestructionStack = tableScript;
  }
}
