/*
 * Defines the EndRun step, which has no properties, passes null for extra exit entries, and
 * creates EndRunStepInstance objects.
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
    
    [StepCategory("Regular")]
    internal class EndRunStep : TypedStep<EndRunStep>
    {
        public EndRunStep(ModelContext context) : base("EndRun", context, null)
        {
            this.n(ResourceStrings.aLR());
        }
        
        public override ObjectInstance CreateInstance(string name)
        {
            return new EndRunStepInstance(name, this.HXo);
        }
    }
}
