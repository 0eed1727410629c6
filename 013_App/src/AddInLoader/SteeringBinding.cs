/*
 * Pairs a travel steering behavior with the run space in which its rule was resolved. Create finds
 * the behavior rule that ruleStore references and builds the behavior from it. If no behavior
 * results and the store's double value is exactly 1, it reports an error. It returns the pair even
 * when the behavior is null.
 */
using GalteZa.Extensions;

namespace AddInLoader;

internal struct SteeringBinding
{
    private readonly ITravelSteeringBehavior behavior;
    private readonly global::App.Facility.ObjectRunSpace runSpace;

    public SteeringBinding(ITravelSteeringBehavior behavior, global::App.Facility.ObjectRunSpace runSpace)
    {
        this.behavior = behavior;
        this.runSpace = runSpace;
    }

    public readonly ITravelSteeringBehavior Behavior
    {
        get { return behavior; }
    }

    public readonly global::App.Facility.ObjectRunSpace RunSpace
    {
        get { return runSpace; }
    }

    public static SteeringBinding Create(global::AutoCompleteProviders.IRunSpaceContext context, global::App.Definitions.BehaviorRuleStore ruleStore, ITravelSteeringBehaviorCreationContext creationContext)
    {
        var runSpace = context.ParentObjectRunSpace;
        // runSpace starts as the parent run space and is passed by ref, so the lookup may replace
        // it. A found item that is not a BehaviorRule becomes null through the as cast.
        var rule = ruleStore.GetReferencedItem(context, context.ParentObjectRunSpace, ref runSpace) as global::App.Inventory.BehaviorRule;
        var behavior = rule?.CreateBehavior(creationContext);
        // The cast to PropertyInstance runs only when no behavior was made, because && stops at a
        // false left operand.
        if (behavior is null && ((global::App.Model.PropertyInstance) ruleStore).GetDoubleValue(context, context.ParentObjectRunSpace) == 1d)
        {
            global::App.Bindings.ErrorReporter.Report(context, ruleStore, string.Format(global::AddInContexts.ResourceStrings.SteeringBehaviorNotFound(), ruleStore.GetStringValue(context, context.ParentObjectRunSpace), ruleStore.GetDisplayName()));
        }

        return new SteeringBinding(behavior, runSpace);
    }

    /// <summary>
    /// Both members are null, so callers see no behavior and no run space.
    /// </summary>
    public static readonly SteeringBinding Empty = new(null, null);
}
