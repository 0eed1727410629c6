/*
 * Defines the "Repair" process step, which has two properties: an optional reference to a failure
 * element and a token wait action that defaults to KeepWaiting. CreateInstance gives each placed
 * step a RepairInstance, which looks these properties up by their exact names and runs the step.
 */
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps;

[StepCategory("Regular")]
class RepairDefinition : TypedStep<RepairDefinition>
{
    public RepairDefinition(ModelContext context) : base("Repair", context)
    {
        n(ResourceStrings.alb());
        // The string "FailureName" must match the name RepairInstance searches for when binding.
        // The empty default and RequiredValue false let the step be saved with no failure chosen.
        ElementReferenceProperty failureName = new ElementReferenceProperty("FailureName", typeof(FailureElement))
        {
            DisplayName = ResourceStrings.aeb(),
            Description = ResourceStrings.aeB(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = string.Empty,
            RequiredValue = false
        };
        // The default is written as the enum member's name text, so renaming KeepWaiting changes
        // the stored default string too.
        EnumPropertyDefinition waitAction = new EnumPropertyDefinition("TokenWaitAction", typeof(RepairTokenWaitAction))
        {
            DisplayName = ResourceStrings.aec(),
            Description = ResourceStrings.aeC(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = RepairTokenWaitAction.KeepWaiting.ToString()
        };
        Bw().Add(failureName);
        Bw().Add(waitAction);
    }

    public override ObjectInstance CreateInstance(string instanceName)
        => new RepairInstance(instanceName, HXo);
}
