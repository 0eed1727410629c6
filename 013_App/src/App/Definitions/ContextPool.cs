/*
 * Keeps a stack of idle LookupContext objects for reuse. Rent pops one, or builds a new one tied
 * to this pool when the stack is empty. LookupContext.Release hands a context back through Return
 * once its count reaches zero.
 */
using System.Collections.Generic;
using AddInRegistry;
namespace App.Definitions
{
    internal class ContextPool
    {
        private readonly SimulationRun run;
        private readonly Stack<LookupContext> available = new Stack<LookupContext>();
        public ContextPool(SimulationRun p_decoratedContext)
        {
            run = p_decoratedContext;
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        private SimulationRun Run()
        {
            return run;
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        private Stack<LookupContext> Available()
        {
            return available;
        }
        public LookupContext Rent()
        {
            if (this.Available().Count == 0)
            {
                return new LookupContext(this);
            }
            return this.Available().Pop();
        }
        public void Return(LookupContext p_ledgerSet)
        {
            // If the run reports a cancellation request, the returned context is not pushed back,
            // so the pool stops taking contexts in.
            if (this.Run().IsCancellationRequested())
            {
                return;
            }
            this.Available().Push(p_ledgerSet);
        }
    }
}
