/*
 * Defines the Engage step in the Link category, naming DisengageStepDefinition in its category
 * attribute, with one expression property, MinimumCellsBeforeEngaging, that defaults to 0.
 */
namespace ProcessSteps
{
    using StepDefinitions;
    using AddInContexts;
    using AgentStatistics;
    using App.Facility;
    using App.Model;
    using App.Storage;
    using Dorvetec;
    using Dorvetec.Containers;
    
    [StepCategory("Link", typeof(DisengageStepDefinition))]
    internal class EngageStep : TypedStep<EngageStep>
    {
        public EngageStep(ModelContext context) : base("Engage", context, null)
        {
            this.n(ResourceStrings.aLS());
            ExpressionPropertyDefinition minimumCells = new ExpressionPropertyDefinition("MinimumCellsBeforeEngaging");
            minimumCells.DisplayName = ResourceStrings.JQ();
            minimumCells.Description = ResourceStrings.Jp();
            minimumCells.DefaultString = "0";
            minimumCells.CategoryName = ResourceStrings.cP();
            this.Bw().Add(minimumCells);
        }
        
        public override ObjectInstance CreateInstance(string name)
        {
            // Instances are ConveyorEntryBehavior objects rather than a step instance type of
            // their own, and each receives this definition's HXo value.
            return new ConveyorEntryBehavior(name, this.HXo);
        }
    }
}
