/*
 * Holds one step and runs it against a token run space on Execute; subclasses may override
 * Execute.
 */
using App.Tables;
using App.Tokens;

namespace App.Expressions3
{
    internal abstract class Executor
    {
        protected readonly StepBase step;

        public Executor(StepBase proc) { this.step = proc; }
        public virtual void Execute(TokenRunSpace context)
        {
            this.step.Execute(context);
        }
    }
}
