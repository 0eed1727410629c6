/*
 * Removes the token from its process flow through DisposeToken and keeps the step out of
 * profiling.
 */
namespace StepDefinitions
{
    using StepDefinitions;
    using AddInContexts;
    using AgentStatistics;
    using App.Diagnostics;
    using App.Facility;
    using App.Tokens;
    using Dorvetec;
    
    internal class EndStepInstance : DefinitionBase<EndStep>
    {
        public EndStepInstance(string name, ModelContext context) : base(name, context)
        {
        }
        
        public override void Execute(TokenRunSpace token)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.aRy(), token.GetProcessFlow().HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            // No exit call follows, so the token's path ends here.
            token.GetProcessFlow().DisposeToken(token);
        }
        
        public override string TraceName
        {
            get
            {
                // Shows the definition name in brackets, so a definition named End traces as
                // [End].
                return string.Format("[{0}]", this.definition.Name);
            }
        }
        
        public override bool IsWorthProfiling
        {
            get
            {
                return false;
            }
        }
    }
}
