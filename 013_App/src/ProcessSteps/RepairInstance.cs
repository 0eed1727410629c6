/*
 * Runs the Repair step for a token. BindToPropertyInstances first finds the FailureName and
 * TokenWaitAction instances by name and caches them. Execute then resolves the referenced failure
 * as a TokenWaitBehavior. When one is found, it completes the repair with the chosen wait action;
 * otherwise the token leaves through the primary exit.
 */
using AgentStatistics;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tokens;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps;

class RepairInstance : DefinitionBase<RepairDefinition>
{
    private ObjectReferenceProperty failureName;

    private EnumPropertyItem tokenWaitAction;

    public RepairInstance(string name, ModelContext context) : base(name, context)
    {
    }

    protected override void BindToPropertyInstances()
    {
        // These names must match the ones RepairDefinition registers. The `as` cast leaves a field
        // null when the instance found has another type.
        failureName = propertyGroup.A((PropertyInstance sp) => sp.Name == "FailureName", RuleOrigin.Cod) as ObjectReferenceProperty;
        tokenWaitAction = propertyGroup.A((PropertyInstance sp) => sp.Name == "TokenWaitAction", RuleOrigin.Cod) as EnumPropertyItem;
        base.BindToPropertyInstances();
    }

    public ObjectReferenceProperty FailureName()
    {
        return failureName;
    }

    private void SetFailureName(ObjectReferenceProperty value)
    {
        failureName = value;
    }

    public EnumPropertyItem TokenWaitAction()
    {
        return tokenWaitAction;
    }

    private void SetTokenWaitAction(EnumPropertyItem value)
    {
        tokenWaitAction = value;
    }

    public override string GetSummary()
    {
        return FailureName().HXJ;
    }

    public override void Execute(TokenRunSpace context)
    {
        // A null result covers both an empty FailureName and a referenced element that is not a
        // TokenWaitBehavior.
        TokenWaitBehavior? failureProcessor = ElementResolver.ResolveSpecificElement<TokenWaitBehavior>(context, FailureName(), false, false);
        if (failureProcessor == null)
        {
            PrimaryExit.A(context, false);
        }
        else
        {
            // The wait action is evaluated in this token's context on every run. In this branch
            // Execute never calls PrimaryExit itself.
            RepairTokenWaitAction waitType = (RepairTokenWaitAction)TokenWaitAction().GetEnumValue(context, context.ParentObjectRunSpace2);
            failureProcessor.CompleteRepair(context, waitType);
        }
    }
}
