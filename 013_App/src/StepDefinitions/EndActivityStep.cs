/*
 * Defines the deprecated EndActivity step, which has no properties, names its exit point Ended,
 * hands the base a NextBatch entry, and creates EndActivityStepInstance objects.
 */
namespace StepDefinitions
{
    using StepDefinitions;
    using AddInContexts;
    using AgentStatistics;
    using App.Facility;
    using App.Model;
    using Dorvetec;
    using Dorvetec.Containers;
    
    [Dorvetec.Utils.Deprecated]
    [StepCategory("Regular")]
    internal class EndActivityStep : TypedStep<EndActivityStep>
    {
        public EndActivityStep(ModelContext context) : base("EndActivity", context, ("NextBatch", ResourceStrings.Jk(), ResourceStrings.JL()))
        {
            this.n(ResourceStrings.aLQ());
            // The name is set through GetExitPoint, while the display name and description are set
            // through ExitPointItem.
            this.GetExitPoint().Name = "Ended";
            this.ExitPointItem().DisplayName = ResourceStrings.JK();
            this.ExitPointItem().Description = ResourceStrings.Jj();
        }
        
        public override ObjectInstance CreateInstance(string name)
        {
            return new EndActivityStepInstance(name, this.HXo);
        }
    }
}
