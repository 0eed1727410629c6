/*
 * Step-definition base whose constructor loads the TStep steps for the owner and passes them, as
 * Step2, to StepBase.
 */
using App.Tables;

namespace App.Facility
{
    internal abstract class DefinitionBase<TStep> : StepBase
        where TStep : TypedStep<TStep>
    {
        public DefinitionBase(string strName, AgentStatistics.ModelContext owner) : base((Step2)TypedStep<TStep>.LoadSteps(owner), strName)
        {
        }
    }
}
