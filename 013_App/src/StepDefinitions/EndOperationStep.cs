/*
 * Defines the deprecated EndOperation step with no properties; its exit point is named Good, the
 * base gets a Bad entry, and its instances are EndOperationStepInstance objects.
 */
namespace StepDefinitions
{
    using StepDefinitions;
    using AddInContexts;
    using AgentStatistics;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using Dorvetec;
    using Dorvetec.Containers;
    
    [Dorvetec.Utils.Deprecated]
    [StepCategory("Regular")]
    internal class EndOperationStep : TypedStep<EndOperationStep>
    {
        public EndOperationStep(ModelContext context) : base("EndOperation", context, ("Bad", ResourceStrings.Jl(), ResourceStrings.JM()))
        {
            this.n(ResourceStrings.aLq());
            this.Bw();
            // Name, description and display name are all set on the same item returned by
            // GetExitPoint.
            ExcludedItemB exitPoint = this.GetExitPoint();
            exitPoint.Name = "Good";
            exitPoint.Description = ResourceStrings.Jm();
            exitPoint.DisplayName = ResourceStrings.JN();
        }
        
        public override ObjectInstance CreateInstance(string name)
        {
            return new EndOperationStepInstance(name, this.HXo);
        }
    }
}
