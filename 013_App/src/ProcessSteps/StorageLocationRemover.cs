/*
 * Detaches storage locations from storage groups, row by row, using the StorageLocationRemovals
 * repeating group. Each row is read through a TableCellCursor. Slot 4 is an expression that must
 * not exceed zero, slot 0 names the owning group, slot 1 picks the area or item branch, and slot 2
 * or 3 names the location to remove. A row that fails any check is skipped, and after all rows the
 * token leaves through PrimaryExit.
 */
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using App.Storage;
using App.Tokens;

namespace ProcessSteps;

class StorageLocationRemover : DefinitionBase<RemoveStorageLocationsStep>
{
    private RepeatGroup locationRemovals;

    public StorageLocationRemover(string name, ModelContext context) : base(name, context)
    {
    }

    protected override void BindToPropertyInstances()
    {
        locationRemovals = (RepeatGroup)propertyGroup.A((PropertyInstance sp) => sp.Name == "StorageLocationRemovals", RuleOrigin.Cod);
        base.BindToPropertyInstances();
    }

    public RepeatGroup LocationRemovals()
    {
        return locationRemovals;
    }

    private void SetLocationRemovals(RepeatGroup value)
    {
        locationRemovals = value;
    }

    public override void Execute(TokenRunSpace context)
    {
        // The row count is taken in this token's context. With zero rows the loop does nothing and
        // the step only forwards the token.
        int count = LocationRemovals().A(context, context.ParentObjectRunSpace2, null);
        for (int i = 0; i < count; ++i)
        {
            using TableCellCursor tokenDes = LocationRemovals().A(i, context, context.ParentObjectRunSpace2, null, DefinitionKind.CRg);
            var waitTime = tokenDes.GetSlot<ExpressionProperty>(4);
            // Only a value greater than zero skips the row: 2.5 skips it, while 0 or -1 lets it
            // proceed.
            if ((double)waitTime.Evaluate(context, context.ParentObjectRunSpace2, i) > 0)
            {
                continue;
            }
            var belongsExpression = tokenDes.GetSlot<ObjectReferenceProperty>(0);
            // The explicit ElementRunSpace cast throws on a non-null value of another type. The as
            // StorageGroup then yields null for a run space that is not a group, and that row is
            // skipped.
            var element = (ElementRunSpace)belongsExpression.Evaluate(context, context.ParentObjectRunSpace2, i) as StorageGroup;
            if (element is null)
            {
                continue;
            }
            var locationType = tokenDes.GetSlot<EnumPropertyItem>(1);
            // The enum in slot 1 picks the branch: Area removes a child group, and any
            // other value removes a child item.
            if ((Dorvetec.DorvetecEnums.StorageLocationType)locationType.EvaluateEnum(context, context.ParentObjectRunSpace2, i) == Dorvetec.DorvetecEnums.StorageLocationType.Area)
            {
                var locationsExpressions = tokenDes.GetSlot<ObjectReferenceProperty>(2);
                // Resolved with the row index i, so each row can name a different group.
                StorageGroup? storageLocation = ElementResolver.ResolveSpecificElementProperty<StorageGroup, ObjectReferenceProperty>(context, locationsExpressions, i, false, false);
                if (storageLocation == null)
                {
                    continue;
                }

                // Messages are formatted only when TraceFlag is set, with the location's
                // hierarchical name first and the owner's second.
                if (context.TraceFlag)
                {
                    context.traceMethod(context, ExperimentPhase.Member0,
                        string.Format(ResourceStrings.asS(),
                            storageLocation.HierarchicalName, element.HierarchicalName));
                }

                // Removal runs only when HasChildGroup confirms this owner holds the location;
                // otherwise the row is traced and skipped.
                if (!element.HasChildGroup(storageLocation))
                {
                    if (context.TraceFlag)
                    {
                        context.traceMethod(context, ExperimentPhase.Member0,
                            string.Format(ResourceStrings.asR(),
                                storageLocation.HierarchicalName, element.HierarchicalName));
                    }

                    continue;
                }

                element.RemoveChildGroup(storageLocation);
            }
            else
            {
                var transportLocationsExpression = tokenDes.GetSlot<ObjectReferenceProperty>(3);
                // This branch resolves a StorageRunSpaceBase rather than a StorageGroup because it
                // removes a child item.
                StorageRunSpaceBase? storageTransportLocation = ElementResolver.ResolveSpecificElementProperty<StorageRunSpaceBase, ObjectReferenceProperty>(context, transportLocationsExpression, i, false, false);
                if (storageTransportLocation == null)
                {
                    continue;
                }

                if (context.TraceFlag)
                {
                    context.traceMethod(context, ExperimentPhase.Member0,
                        string.Format(ResourceStrings.ass(),
                            storageTransportLocation.HierarchicalName, element.HierarchicalName));
                }

                // Mirrors the area branch by checking HasChildItem before calling RemoveChildItem.
                if (!element.HasChildItem(storageTransportLocation))
                {
                    if (context.TraceFlag)
                    {
                        context.traceMethod(context, ExperimentPhase.Member0,
                            string.Format(ResourceStrings.asr(),
                                storageTransportLocation.HierarchicalName, element.HierarchicalName));
                    }

                    continue;
                }

                element.RemoveChildItem(storageTransportLocation);
            }
        }

        // Reached once after all rows, whether or not any removal happened.
        PrimaryExit.A(context, false);
    }
}
