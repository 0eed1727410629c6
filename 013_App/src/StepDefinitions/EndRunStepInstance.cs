/*
 * Fixes the run's end time at the time source's current d() value, turns off its infinite setting,
 * and lets the token continue through the primary exit.
 */
namespace StepDefinitions
{
    using StepDefinitions;
    using AddInContexts;
    using AgentStatistics;
    using App.Diagnostics;
    using App.Elements;
    using App.Facility;
    using App.Tokens;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    
    internal class EndRunStepInstance : DefinitionBase<EndRunStep>
    {
        public EndRunStepInstance(string name, ModelContext context) : base(name, context)
        {
        }
        
        protected override void BindToPropertyInstances()
        {
            base.BindToPropertyInstances();
        }
        
        public override void Execute(TokenRunSpace token)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.aRY(), ((ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(token.GetTimeSource().d(), UnitType.Time).ToString(), ((ElementRunSpace)token).GetRunSpaceContext().GetUnitLabel(UnitType.Time));
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            // The end time is set before SetInfinite(false); the trace above reports the same d()
            // value converted to time units.
            token.GetTimeSource().SetEndTime(token.GetTimeSource().d());
            token.GetTimeSource().SetInfinite(false);
            PrimaryExit.A(token, false);
        }
    }
}
