/*
 * Chooses an exit from the exclusion expression alone. A result of exactly 1 selects the primary
 * exit, and 2 selects the alternate one, each only when that exit exists and its bH() is true. Any
 * other result, or no expression, gives Unrouted.
 */
namespace App.Tables
{
    using App.Facility;

    abstract partial class StepBase
    {
        protected internal virtual ExitRouting GetStaticExitRoutingFor(ObjectRunSpace runSpace)
        {
            if (exclusion != null)
            {
                double result = exclusion.Evaluate(runSpace);
                if (result == 1)
                {
                    if (PrimaryExit.bH())
                    {
                        return ExitRouting.MainExit;
                    }
                }
                else if (result == 2)
                {
                    if (AlternateExit != null && AlternateExit.bH())
                    {
                        return ExitRouting.AlternateExit;
                    }
                }
            }
            return ExitRouting.Unrouted;
        }
    }
}
