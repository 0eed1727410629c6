/*
 * Defines the End step, which has no properties and no extra exit entries; each instance it
 * creates is an EndStepInstance.
 */
namespace StepDefinitions
{
    using StepDefinitions;
    using AgentStatistics;
    using App.Facility;
    using App.Model;
    using Dorvetec;
    
    internal class EndStep : TypedStep<EndStep>
    {
        public EndStep(ModelContext context) : base("End", context, null)
        {
        }
        
        public override ObjectInstance CreateInstance(string name)
        {
            return new EndStepInstance(name, this.HXo);
        }
    }
}
