/*
 * Defines the Scan step type. It sets the step description, registers a single optional Condition
 * expression that defaults to 0.0, and creates a ScanStepInstance for each named instance.
 */
using AddInContexts;
using AgentStatistics;
using App.Facility;
using App.Model;
using App.Storage;

namespace Steps
{
    [Dorvetec.Containers.StepCategory("Common Steps")]
    internal class ScanStep : TypedStep<ScanStep>
    {
        public ScanStep(ModelContext kernel)
            : base("Scan", kernel, null)
        {
            SetDescription(ResourceStrings.PropCombinedDesc_Scan());

            // The 0.0 default never passes the instance's strictly-greater-than-zero test.
            var conditionruneProp = new ExpressionPropertyDefinition("Condition")
            {
                DisplayName = ResourceStrings.Testers_Condition(), Description = ResourceStrings.ParametersToolTip_Testers_Condition(),
                CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = "0.0", RequiredValue = false,
            };

            PropertyDefinitions.Add(conditionruneProp);
        }

        public override ObjectInstance CreateInstance(string name) => new ScanStepInstance(name, Context);
    }
}
