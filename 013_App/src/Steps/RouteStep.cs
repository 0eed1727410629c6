/*
 * Describes the Route step's editable properties. These cover how the entity is chosen, routing
 * group and selection goal settings, a blocked-destination rule, a selection condition, constraint
 * logic, a random stream and a repeating set of required materials. The constructor builds each
 * definition, links dependent ones to the property they are tied to, and registers them all
 * through Bw() in a fixed order. CreateInstance produces a RouteStep2 for each placed step.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Storage;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using aix = App.Storage.EnumPropertyDefinition;
using aet = App.Elements.ElementReferenceProperty;
using aiZ = App.Storage.ExpressionPropertyDefinition;
using aJm = App.Facility.ContainerElement;

namespace Steps
{
    [StepCategory("Node")]
    internal class RouteStep : TypedStep<RouteStep>
    {
        /// <summary>
        /// Every definition is fully configured, including its links and child definitions, before
        /// it is added to Bw().
        /// </summary>
        public RouteStep(ModelContext context) : base("Route", context, null)
        {
            n(ResourceStrings.alF());

            // The default AssociatedObject means the step acts on the token's associated object
            // unless the user picks another entity type.
            var ep1 = new aix("EntityType", typeof(SetValueObjectType))
            {
                DisplayName = ResourceStrings.aGO(),
                Description = ResourceStrings.aGn(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = SetValueObjectType.AssociatedObject.ToString()
            };

            // ep2 is tied to ep1 through HXa but is given no switch condition or HXB here.
            var ep2 = new aet("EntityObject")
            {
                DisplayName = ResourceStrings.aGN(),
                Description = ResourceStrings.aGm(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = String.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)ep2).HXa = (NumericPropertyDefinition)ep1;
            ep2.d(2.0);

            // The group reference is restricted to RouterDefinition elements and may stay empty.
            var ep3 = new aet("RoutingGroupName", typeof(RouterDefinition))
            {
                DisplayName = ResourceStrings.aGY(),
                Description = ResourceStrings.aGx(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = String.Empty,
                RequiredValue = false
            };

            // The default goal AssociatedStationOverload matches the default of ep5's expression,
            // Candidate.Node.AssociatedStationOverload.
            var ep4 = new aix("SelectionGoal", typeof(NodeSelectionGoal))
            {
                DisplayName = ResourceStrings.agA(),
                Description = ResourceStrings.aGz(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = NodeSelectionGoal.AssociatedStationOverload.ToString()
            };

            var ep5 = new aiZ("SelectionValueExpression")
            {
                DisplayName = ResourceStrings.agB(),
                Description = ResourceStrings.aga(),
                ParentProperty = ep4,
                DefaultString = "Candidate.Node.AssociatedStationOverload",
                RequiredValue = false,
                SupportForeignStates = true
            };
            ((PropertyDefinition)ep5).HXa = (NumericPropertyDefinition)ep4;
            ep5.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ep5.HXB = NodeSelectionGoal.Expression.ToString() + "," + NodeSelectionGoal.Priority.ToString();

            // ep6 uses the same Equal link to ep4, but with the two path-based goals
            // NodeWithShortestPath and NodeWhoseNextNodeIsClosestToDestination.
            var ep6 = new aJm("SourceNode")
            {
                DisplayName = ResourceStrings.agC(),
                Description = ResourceStrings.agb(),
                ParentProperty = ep4,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)ep6).HXa = (NumericPropertyDefinition)ep4;
            ep6.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ep6.HXB = NodeSelectionGoal.NodeWithShortestPath.ToString() + "," + NodeSelectionGoal.NodeWhoseNextNodeIsClosestToDestination.ToString();

            // The default rule is Fail.
            var ep7 = new aix("BlockedDestinationRule", typeof(BlockedRoutingRule))
            {
                DisplayName = ResourceStrings.aGL(),
                Description = ResourceStrings.aGk(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = BlockedRoutingRule.Fail.ToString()
            };

            // Both this condition and ep5 have foreign states switched on, so their expressions
            // can use states from other objects.
            var ep8 = new aiZ("SelectionCondition")
            {
                DisplayName = ResourceStrings.aGZ(),
                Description = ResourceStrings.aGy(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = string.Empty,
                RequiredValue = false,
                SupportForeignStates = true
            };
            ep8.e(false);

            // A repeating group with a single child definition, a reference to a
            // ConstraintElement, so each row names one constraint logic.
            var ep9 = new RepeatingPropertyDefinition("RouteConstraintLogic", this)
            {
                DisplayName = ResourceStrings.aGX(),
                Description = ResourceStrings.aGw(),
                CategoryName = ResourceStrings.cP(),
                RequiredValue = false
            };

            var ep9ep1 = new aet("ConstraintLogicName", typeof(ConstraintElement))
            {
                DisplayName = ResourceStrings.aGM(),
                Description = ResourceStrings.aGl(),
                CategoryName = ResourceStrings.cV(),
                DefaultString = String.Empty,
                RequiredValue = false
            };
            ep9.ChildDefinitions.Add(ep9ep1);

            // The random stream defaults to "0". It is tied to ep4 through HXa, but no switch
            // condition or HXB is set on it.
            var ep10 = new aiZ("RandomNumberStream")
            {
                DisplayName = ResourceStrings.aGP(),
                Description = ResourceStrings.aGo(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = "0"
            };
            ((PropertyDefinition)ep10).HXa = (NumericPropertyDefinition)ep4;
            ((PropertyDefinition)ep10).d(4.0);

            // Each row describes one required material through the six child definitions added
            // below.
            var ep11 = new RepeatingPropertyDefinition("RequiredMaterials", this)
            {
                DisplayName = ResourceStrings.aGV(),
                Description = ResourceStrings.aGu(),
                CategoryName = ResourceStrings.cp(),
                RequiredValue = false
            };
            ep11.d(true);

            var ep11ep1 = new aix("RequiredMaterialConsumptionType", typeof(BOMActionRules))
            {
                DisplayName = ResourceStrings.aGQ(),
                Description = ResourceStrings.aGp(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = BOMActionRules.Material.ToString()
            };
            ep11ep1.A(new bool[] { true, true, false, false });

            var ep11ep2 = new aet("RequiredMaterialName", typeof(InventoryElement3))
            {
                DisplayName = ResourceStrings.aGT(),
                Description = ResourceStrings.aGs(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = String.Empty,
                RequiredValue = false
            };

            // The children form a chain. The site type, quantity and lot ID depend on the
            // consumption type through NotEqual, and the site object name depends on the site
            // type, not on the consumption type.
            var ep11ep3 = new aix("RequiredMaterialInventorySiteType", typeof(InventorySiteType))
            {
                DisplayName = ResourceStrings.aGR(),
                Description = ResourceStrings.aGq(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = InventorySiteType.LocalToEntity.ToString()
            };
            ((PropertyDefinition)ep11ep3).HXa = (NumericPropertyDefinition)ep11ep1;
            ep11ep3.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            ((PropertyDefinition)ep11ep3).d(2.0);

            // Equal against ep11ep3 ties the site object name to the chosen site type and not
            // directly to the consumption type.
            var ep11ep4 = new ObjectReferenceProperty("RequiredMaterialSiteObjectName")
            {
                DisplayName = ResourceStrings.aGW(),
                Description = ResourceStrings.aGv(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = String.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)ep11ep4).HXa = (NumericPropertyDefinition)ep11ep3;
            ep11ep4.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ep11ep4.d(3.0);

            var ep11ep5 = new aiZ("RequiredMaterialQuantity")
            {
                DisplayName = ResourceStrings.aGU(),
                Description = ResourceStrings.aGt(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = "1.0"
            };
            ((PropertyDefinition)ep11ep5).HXa = (NumericPropertyDefinition)ep11ep1;
            ep11ep5.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            ((PropertyDefinition)ep11ep5).d(2.0);

            var ep11ep6 = new aiZ("RequiredMaterialLotID")
            {
                DisplayName = ResourceStrings.aGS(),
                Description = ResourceStrings.aGr(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = String.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)ep11ep6).HXa = (NumericPropertyDefinition)ep11ep1;
            ep11ep6.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            ((PropertyDefinition)ep11ep6).d(2.0);

            // Children are added in declaration order, and that order is the column order of each
            // material row.
            ep11.ChildDefinitions.Add(ep11ep1);
            ep11.ChildDefinitions.Add(ep11ep2);
            ep11.ChildDefinitions.Add(ep11ep3);
            ep11.ChildDefinitions.Add(ep11ep4);
            ep11.ChildDefinitions.Add(ep11ep5);
            ep11.ChildDefinitions.Add(ep11ep6);

            // The properties that others depend on (ep1 and ep4) are registered before the
            // properties tied to them.
            Bw().Add(ep1);
            Bw().Add(ep2);
            Bw().Add(ep3);
            Bw().Add(ep4);
            Bw().Add(ep5);
            Bw().Add(ep6);
            Bw().Add(ep7);
            Bw().Add(ep8);
            Bw().Add(ep9);
            Bw().Add(ep10);
            Bw().Add(ep11);
        }

        /// <summary>
        /// The instance type is RouteStep2, not RouteStep; it receives the given name and HXo.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new RouteStep2(name, HXo);
        }
    }
}
