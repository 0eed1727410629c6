/*
 * Runs a routing step. Execute resolves the traveling entity and the routing group, builds a
 * routing request from the step's properties, and starts a node router on the entity. The token
 * leaves through the primary exit at once when either lookup fails, when the request has no
 * candidate nodes, or when the router acquires immediately; otherwise the router's blocking step
 * is resumed. Two load hooks map values from older saved models onto the current properties.
 */
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tokens;
using Containers;
using Csv;
using Dorvetec.DorvetecEnums;
using RepeatGroup = App.Properties.RepeatGroup;

namespace Steps
{
    internal class RouteStep2 : DefinitionBase<RouteStep>
    {
        public RouteStep2(string name, ModelContext kernel) : base(name, kernel)
        {
        }

        /// <summary>
        /// Each property is found by exact name under the default rule origin; because of the `as`
        /// casts, a missing property or one of another type leaves that property null. The base
        /// call runs after all eleven assignments.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            EntityType = propertyGroup.FindProperty(p => p.Name == "EntityType", RuleOrigin.Default) as EnumPropertyItem;
            EntityObject = propertyGroup.FindProperty(p => p.Name == "EntityObject", RuleOrigin.Default) as ObjectReferenceProperty;
            RoutingGroupName = propertyGroup.FindProperty(p => p.Name == "RoutingGroupName", RuleOrigin.Default) as ObjectReferenceProperty;
            SelectionGoal = propertyGroup.FindProperty(p => p.Name == "SelectionGoal", RuleOrigin.Default) as EnumPropertyItem;
            SelectionValueExpression = propertyGroup.FindProperty(p => p.Name == "SelectionValueExpression", RuleOrigin.Default) as ExpressionProperty;
            SourceNode = propertyGroup.FindProperty(p => p.Name == "SourceNode", RuleOrigin.Default) as NodeNameProperty;
            BlockedDestinationRule = propertyGroup.FindProperty(p => p.Name == "BlockedDestinationRule", RuleOrigin.Default) as EnumPropertyItem;
            SelectionCondition = propertyGroup.FindProperty(p => p.Name == "SelectionCondition", RuleOrigin.Default) as ExpressionProperty;
            RouteConstraintLogic = propertyGroup.FindProperty(p => p.Name == "RouteConstraintLogic", RuleOrigin.Default) as RepeatGroup;
            RandomNumberStream = propertyGroup.FindProperty(p => p.Name == "RandomNumberStream", RuleOrigin.Default) as ExpressionProperty;
            RequiredMaterials = propertyGroup.FindProperty(p => p.Name == "RequiredMaterials", RuleOrigin.Default) as RepeatGroup;

            base.BindToPropertyInstances();
        }

        public EnumPropertyItem EntityType { get; private set; }
        public ObjectReferenceProperty EntityObject { get; private set; }
        public ObjectReferenceProperty RoutingGroupName { get; private set; }
        public EnumPropertyItem SelectionGoal { get; private set; }
        public ExpressionProperty SelectionValueExpression { get; private set; }
        public NodeNameProperty SourceNode { get; private set; }
        public EnumPropertyItem BlockedDestinationRule { get; private set; }
        public ExpressionProperty SelectionCondition { get; private set; }
        public RepeatGroup RouteConstraintLogic { get; private set; }
        public ExpressionProperty RandomNumberStream { get; private set; }
        public RepeatGroup RequiredMaterials { get; private set; }

        public override void Execute(TokenRunSpace context)
        {
            var entity = ElementResolver.ResolveElementFromObject<TravelingEntity>(context, EntityType, EntityObject, false, false);
            var routingGroup = ElementResolver.ResolveSpecificElement<RouterRunSpace>(context, RoutingGroupName, false, false);
            // A missing entity or routing group skips routing entirely and the token moves on
            // unchanged.
            if (entity == null || routingGroup == null)
            {
                PrimaryExit.TransferTokenTo(context, false);
                return;
            }

            RoutingRequest request = ((ElementRunSpace)context).GetRunSpaceContext().GetRoutingRequestFactory().CreateRequest(
                context, entity, routingGroup, SelectionGoal, SelectionValueExpression, SourceNode, RandomNumberStream, SelectionCondition, BlockedDestinationRule);
            // With no candidate nodes there is nowhere to route, so the request is disposed before
            // the token leaves.
            if (request.GetCandidateNodes().Count == 0)
            {
                request.Dispose();
                PrimaryExit.TransferTokenTo(context, false);
                return;
            }

            // The router is taken from the entity's run space context, not the token's, and
            // receives the request together with the material and constraint groups.
            NodeRouter router = ((ElementRunSpace)entity).GetRunSpaceContext()
                .GetNodeRouter().Start(request, RequiredMaterials, RouteConstraintLogic);
            // A true result from Acquire(null) means routing finished immediately, so the router
            // is disposed and the token continues. A false result leaves the router in place.
            if (router.Acquire(null))
            {
                router.Dispose();
                PrimaryExit.TransferTokenTo(context, false);
                return;
            }

            // If Blocking returns null, nothing is resumed here.
            router.Blocking()?.Resume();
        }

        public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
        {
            var elementDefineVer = context.GetVersionNumber();

            // For example, a model saved at version 33 gets SelectAvailableOnly as its blocked
            // destination rule, while version 34 skips this assignment; base defaults load
            // afterwards either way.
            if (elementDefineVer <= 33)
                BlockedDestinationRule.StringValue = BlockedRoutingRule.SelectAvailableOnly.ToString();

            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        public override PropertyInstance GetPropertyForLoad(string propertyName, LoadContext context)
        {
            var versionNum = context.GetVersionNumber();

            // Each check maps an earlier property name onto its current property only below a
            // version threshold. For example, BlockedRoutingRule maps at version 47, but at
            // version 48 it falls through to the base lookup; the other thresholds are 78 and 217.
            if (versionNum < 48 && NameComparer.NamesAreEqual(propertyName, "BlockedRoutingRule"))
                return BlockedDestinationRule;

            if (versionNum < 78 && NameComparer.NamesAreEqual(propertyName, "ObjectType"))
                return EntityType;

            if (versionNum < 217 && NameComparer.NamesAreEqual(propertyName, "SelectionExpression"))
                return SelectionValueExpression;

            return base.GetPropertyForLoad(propertyName, context);
        }
    }
}
