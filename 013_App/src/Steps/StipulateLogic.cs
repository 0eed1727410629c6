/*
 * Records stipulations with the run space context when a token runs the Stipulate step.
 * StipulateStep declares the step's properties, and most of them name StipulationType as the
 * property they depend on. StipulateInstance binds those properties by name in its
 * BindToPropertyInstances override. In Execute it evaluates only the values the chosen type needs.
 * Each of the four types checks its own required values, writes a valid or invalid trace when
 * tracing is on, and calls its run space method only if the check passes. A failed check is not
 * passed to ErrorReporter, and after the switch the token goes to NextStep whatever the outcome.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using ListProperty = App.Facility.ListProperty;
using App.Model;
using App.Storage;
using App.Tokens;
using Engine;
using App.Definitions;

namespace Steps
{
    /// <summary>
    /// Defines the Stipulate step. StipulationType chooses among NodeListRoutingDependency, NodeListRequirement, ResourceAllocationDependency and
    /// ResourceListRequirement, and each property below is shown only for the types that use it.
    /// </summary>
    internal class StipulateStep : TypedStep<StipulateStep>
    {
        public StipulateStep(ModelContext logicRepository) : base("Stipulate", logicRepository, null)
        {
            SetDescription(ResourceStrings.StipulateStepDescription());
            // StipulationType is added first, and each property below that sets
            // RequiredPropertyInfo points at it. Its default, NodeListRoutingDependency, decides
            // which properties show before a type is chosen.
            var stipulationTypeNameBehavior = new EnumPropertyDefinition("StipulationType", typeof(Dorvetec.DorvetecEnums.StipulationType))
            {
                DisplayName = ResourceStrings.StipulationTypeDisplayName(),
                Description = ResourceStrings.StipulationTypeDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = Dorvetec.DorvetecEnums.StipulationType.NodeListRoutingDependency.ToString()
            };

            // Entity has no RequiredPropertyInfo, so it applies to every type. Execute reads it as
            // a string, and each type rejects it when empty or whitespace.
            var stepRefEntityBehavior = new ExpressionPropertyDefinition("Entity")
            {
                DisplayName = ResourceStrings.EntityDisplayName(),
                Description = ResourceStrings.EntityDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false
            };

            // RequiredValues is a comma-separated list of StipulationType names. Here the names
            // come from explicit ToString calls, which give the same text as the plain
            // interpolation used in the properties below.
            var nodeListRefBehavior = new DocumentModel("NodeList")
            {
                DisplayName = ResourceStrings.NodeListDisplayName(),
                Description = ResourceStrings.NodeListDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false,
                RequiredPropertyInfo = stipulationTypeNameBehavior,
                RequiredValues = $"{Dorvetec.DorvetecEnums.StipulationType.NodeListRequirement.ToString()},{Dorvetec.DorvetecEnums.StipulationType.NodeListRoutingDependency.ToString()}"

            };

            // Execute reads ResourceOrList only for ResourceAllocationDependency. There its value
            // may be an element reference or a list reference.
            var resOrListBehavior = new ExpressionPropertyDefinition("ResourceOrList")
            {
                DisplayName = ResourceStrings.ResourceOrListDisplayName(),
                Description = ResourceStrings.ResourceOrListDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false,
                RequiredPropertyInfo = stipulationTypeNameBehavior,
                Priority = 2
            };

            var entityToFollowBehavior = new ExpressionPropertyDefinition("EntityToFollow")
            {
                DisplayName = ResourceStrings.EntityToFollowDisplayName(),
                Description = ResourceStrings.EntityToFollowDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false,
                RequiredPropertyInfo = stipulationTypeNameBehavior,
                RequiredValues = $"{Dorvetec.DorvetecEnums.StipulationType.NodeListRoutingDependency},{Dorvetec.DorvetecEnums.StipulationType.ResourceAllocationDependency}"
            };

            // Execute floors this value for the two dependency types and rejects any result below
            // 1.
            var priorUsageBehavior = new ExpressionPropertyDefinition("PriorUsageCount")
            {
                DisplayName = ResourceStrings.PriorUsageCountDisplayName(),
                Description = ResourceStrings.PriorUsageCountDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                RequiredPropertyInfo = stipulationTypeNameBehavior,
                RequiredValues = $"{Dorvetec.DorvetecEnums.StipulationType.NodeListRoutingDependency},{Dorvetec.DorvetecEnums.StipulationType.ResourceAllocationDependency}"
            };

            // RequiredNode is read only in the NodeListRequirement case, through its referenced
            // element's instance name.
            var nodeRefBehavior = new ContainerElement("RequiredNode")
            {
                DisplayName = ResourceStrings.RequiredNodeDisplayName(),
                Description = ResourceStrings.RequiredNodeDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false,
                RequiredPropertyInfo = stipulationTypeNameBehavior,
                Priority = 1
            };

            // ResourceList holds objects. It is resolved only for ResourceListRequirement, in the
            // parent object's context.
            var resListBehavior = new ListProperty("ResourceList", Dorvetec.ListType.Object)
            {
                DisplayName = ResourceStrings.ResourceListDisplayName(),
                Description = ResourceStrings.ResourceListDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false,
                RequiredPropertyInfo = stipulationTypeNameBehavior,
                Priority = 3
            };

            // FilterToResources is set on this reference, and it is read only for
            // ResourceListRequirement.
            var resRefBehavior = new App.Properties.ObjectReferenceProperty("RequiredResource")
            {
                DisplayName = ResourceStrings.RequiredResourceDisplayName(),
                Description = ResourceStrings.RequiredResourceDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false,
                FilterToResources = true,
                RequiredPropertyInfo = stipulationTypeNameBehavior,
                Priority = 3
            };

            // RoutingGroup accepts RoutingGroupDefinition references and applies to the two node
            // list types. Execute turns an unresolved group into an empty string rather than
            // rejecting it.
            var pathGroupBehavior = new ElementReferenceProperty("RoutingGroup", typeof(RoutingGroupDefinition))
            {
                DisplayName = ResourceStrings.RoutingGroupDisplayName(),
                Description = ResourceStrings.RoutingGroupDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false,
                RequiredPropertyInfo = stipulationTypeNameBehavior,
                RequiredValues = $"{Dorvetec.DorvetecEnums.StipulationType.NodeListRequirement},{Dorvetec.DorvetecEnums.StipulationType.NodeListRoutingDependency}"
            };

            // SeizeLocation applies to the two resource types. Like RoutingGroup, it is optional
            // in Execute.
            var seizeLocBehavior = new App.Properties.ObjectReferenceProperty("SeizeLocation")
            {
                DisplayName = ResourceStrings.SeizeLocationDisplayName(),
                Description = ResourceStrings.SeizeLocationDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false,
                RequiredPropertyInfo = stipulationTypeNameBehavior,
                RequiredValues = $"{Dorvetec.DorvetecEnums.StipulationType.ResourceAllocationDependency},{Dorvetec.DorvetecEnums.StipulationType.ResourceListRequirement}"
            };

            // The eleven definitions are added in this order. StipulationType comes ahead of every
            // property that names it.
            StepPropertyInfos.Add(stipulationTypeNameBehavior);
            StepPropertyInfos.Add(stepRefEntityBehavior);
            StepPropertyInfos.Add(nodeListRefBehavior);
            StepPropertyInfos.Add(resOrListBehavior);
            StepPropertyInfos.Add(entityToFollowBehavior);
            StepPropertyInfos.Add(priorUsageBehavior);
            StepPropertyInfos.Add(nodeRefBehavior);
            StepPropertyInfos.Add(resListBehavior);
            StepPropertyInfos.Add(resRefBehavior);
            StepPropertyInfos.Add(pathGroupBehavior);
            StepPropertyInfos.Add(seizeLocBehavior);
        }

        public override ObjectInstance CreateInstance(string instanceName)
        {
            return new StipulateInstance(instanceName, Context);
        }
    }

    /// <summary>
    /// Runtime side of StipulateStep. Holds one field per declared property and records the
    /// stipulation chosen by StipulationType.
    /// </summary>
    internal class StipulateInstance : DefinitionBase<StipulateStep>
    {
        private ExpressionProperty _entityNameProperty;
        private ExpressionProperty _followEntityNameProperty;
        private DocumentView _nodeListProperty;
        private NodeNameProperty _nodeNameProperty;
        private App.Elements.ObjectReferenceProperty _pathGroupNameProperty;
        private ExpressionProperty _priorUsageProperty;
        private App.Properties.ObjectNameProperty _reqResourceNameProperty;
        private ViewBinding _resListProperty;
        private ExpressionProperty _resOrListNameProperty;
        private App.Properties.ObjectNameProperty _seizeLocNameProperty;
        private EnumPropertyItem _stipulateTypeNameProperty;
        
        /// <summary>
        /// The constructor leaves every field unset, so they stay null until
        /// BindToPropertyInstances runs.
        /// </summary>
        public StipulateInstance(string instanceName, ModelContext logicRepository) 
            : base(instanceName, logicRepository)
        {
        }
        /// <summary>
        /// Each field is found by the property name StipulateStep gave it, and the as casts leave a
        /// field null if the found property has another type. All fields are assigned before
        /// base.BindToPropertyInstances is called.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            this._stipulateTypeNameProperty = this.propertyGroup.Find(p => p.Name == "StipulationType", RuleOrigin.Default) as EnumPropertyItem;
            this._entityNameProperty = this.propertyGroup.Find(p => p.Name == "Entity", RuleOrigin.Default) as ExpressionProperty;
            this._nodeListProperty = this.propertyGroup.Find(p => p.Name == "NodeList", RuleOrigin.Default) as DocumentView;
            this._resOrListNameProperty = this.propertyGroup.Find(p => p.Name == "ResourceOrList", RuleOrigin.Default) as ExpressionProperty;
            this._pathGroupNameProperty = this.propertyGroup.Find(p => p.Name == "RoutingGroup", RuleOrigin.Default) as App.Elements.ObjectReferenceProperty;
            this._seizeLocNameProperty = this.propertyGroup.Find(p => p.Name == "SeizeLocation", RuleOrigin.Default) as App.Properties.ObjectNameProperty;
            this._followEntityNameProperty = this.propertyGroup.Find(p => p.Name == "EntityToFollow", RuleOrigin.Default) as ExpressionProperty;
            this._priorUsageProperty = this.propertyGroup.Find(p => p.Name == "PriorUsageCount", RuleOrigin.Default) as ExpressionProperty;
            this._nodeNameProperty = this.propertyGroup.Find(p => p.Name == "RequiredNode", RuleOrigin.Default) as NodeNameProperty;
            this._resListProperty = this.propertyGroup.Find(p => p.Name == "ResourceList", RuleOrigin.Default) as ViewBinding;
            this._reqResourceNameProperty = this.propertyGroup.Find(p => p.Name == "RequiredResource", RuleOrigin.Default) as App.Properties.ObjectNameProperty;
            base.BindToPropertyInstances();
        }

        public EnumPropertyItem GetStipulationTypeProperty()
        {
            return this._stipulateTypeNameProperty;
        }

        public ExpressionProperty GetEntityProperty()
        {
            return this._entityNameProperty;
        }

        public DocumentView GetNodeListProperty()
        {
            return this._nodeListProperty;
        }

        public ExpressionProperty GetResourceOrListProperty()
        {
            return this._resOrListNameProperty;
        }

        public App.Elements.ObjectReferenceProperty GetRoutingGroupProperty()
        {
            return this._pathGroupNameProperty;
        }

        public App.Properties.ObjectNameProperty GetSeizeLocationProperty()
        {
            return this._seizeLocNameProperty;
        }

        public ExpressionProperty GetEntityToFollowProperty()
        {
            return this._followEntityNameProperty;
        }

        public ExpressionProperty GetPriorUsageCountProperty()
        {
            return this._priorUsageProperty;
        }

        public NodeNameProperty GetRequiredNodeProperty()
        {
            return this._nodeNameProperty;
        }

        public ViewBinding GetResourceListProperty()
        {
            return this._resListProperty;
        }

        public App.Properties.ObjectNameProperty GetRequiredResourceProperty()
        {
            return this._reqResourceNameProperty;
        }

        /// <summary>
        /// Evaluates the shared inputs first, each only for the types that use it, and then checks
        /// and records one stipulation per execution in the switch.
        /// </summary>
        public override void Execute(TokenRunSpace context)
        {
            // Entity is evaluated for every type and cast to string. An empty or whitespace result
            // fails each type's check.
            string entityName = (string)_entityNameProperty.GetValue(context, context.ParentObjectRunSpace2);
            var enteredStipulationType = (Dorvetec.DorvetecEnums.StipulationType)_stipulateTypeNameProperty.GetEnumValue(context, context.ParentObjectRunSpace2);
            string listNameValue = null;
            if (enteredStipulationType == Dorvetec.DorvetecEnums.StipulationType.NodeListRoutingDependency ||
                enteredStipulationType == Dorvetec.DorvetecEnums.StipulationType.NodeListRequirement)
            {
                // Only the two node list types resolve a node list. For the other types,
                // listNameValue stays null.
                var location = ElementResolver.ResolveListInParent(context, this._nodeListProperty, context.ParentObjectRunSpace2, Dorvetec.ListType.Node);
                listNameValue = location.Name();
            }

            // These defaults apply to NodeListRequirement and ResourceListRequirement. For NodeListRoutingDependency and ResourceAllocationDependency, the zero is
            // replaced by the evaluated count and then must be at least 1.
            var priorUsage = 0;
            string followEntityName = null;
            if (enteredStipulationType == Dorvetec.DorvetecEnums.StipulationType.NodeListRoutingDependency ||
                enteredStipulationType == Dorvetec.DorvetecEnums.StipulationType.ResourceAllocationDependency)
            {
                // Floor truncates toward negative infinity. For example, 2.9 gives a count of 2,
                // while 0.99 gives 0 and fails the check of at least 1.
                priorUsage = (int)(Math.Floor((double)this._priorUsageProperty.GetValue(context, context.ParentObjectRunSpace2)));
                followEntityName = (string)this._followEntityNameProperty.GetValue(context, context.ParentObjectRunSpace2);
            }

            var pathGroupName = string.Empty;
            if (enteredStipulationType == Dorvetec.DorvetecEnums.StipulationType.NodeListRequirement ||
                enteredStipulationType == Dorvetec.DorvetecEnums.StipulationType.NodeListRoutingDependency)
            {
                // An unresolved routing group becomes an empty string rather than null. No check
                // below tests it, so it never blocks a stipulation.
                pathGroupName = this._pathGroupNameProperty.Evaluate(context, context.ParentObjectRunSpace2)?.HierarchicalName ?? string.Empty;
            }

            var seizeLocName = string.Empty;
            if (enteredStipulationType == Dorvetec.DorvetecEnums.StipulationType.ResourceListRequirement ||
                enteredStipulationType == Dorvetec.DorvetecEnums.StipulationType.ResourceAllocationDependency)
            {
                // The seize location follows the same rule: a missing reference gives an empty
                // name and no check tests it.
                seizeLocName = this._seizeLocNameProperty.GetReferencedObject(context, context.ParentObjectRunSpace2, null)?.HierarchicalName ?? string.Empty;
            }


            // Each case traces and then records only when valid. A StipulationType value outside
            // the four cases matches no case and goes straight to NextStep.
            switch (enteredStipulationType)
            {
                case Dorvetec.DorvetecEnums.StipulationType.NodeListRoutingDependency:
                    {
                        // NodeListRoutingDependency needs a node list, an entity and an entity to follow, plus a prior
                        // usage count of at least 1; the routing group may be empty.
                        bool errorCondition = string.IsNullOrWhiteSpace(listNameValue) ||
                                              string.IsNullOrWhiteSpace(entityName) ||
                                              string.IsNullOrWhiteSpace(followEntityName) ||
                                              priorUsage < 1;
                        if (context.TraceFlag)
                        {
                            string msg;
                            if (errorCondition)
                            {
                                // The invalid trace is written with whatever values were read.
                                // string.Format prints null arguments as empty text, so missing
                                // names show as blanks.
                                msg = string.Format(ResourceStrings.StipulateBatchInvalidTrace(), listNameValue, entityName, followEntityName, priorUsage, pathGroupName);

                            }
                            else
                            {
                                msg = string.Format(ResourceStrings.StipulateBatchTrace(), listNameValue, entityName, followEntityName, priorUsage, pathGroupName);
                            }
                            context.traceMethod(context, ExperimentPhase.Member0, msg);
                        }
                        // StipulateBatch takes the list name first and the entity second. This
                        // order differs from StipulateDownstream and StipulateArrival, which take
                        // the entity first.
                        if (!errorCondition)
                        {
                            ((ElementRunSpace)context).GetRunSpaceContext().StipulateBatch(listNameValue, entityName, followEntityName, priorUsage, pathGroupName);
                        }
                        break;
                    }
                case Dorvetec.DorvetecEnums.StipulationType.NodeListRequirement:
                    {
                        // The required node is read only for NodeListRequirement, and an unresolved
                        // reference yields a null name, which makes the stipulation invalid.
                        var nodeName = this._nodeNameProperty.GetValue(context, context.ParentObjectRunSpace2).GetReferencedElement()?.MyElementInstance.InstanceName;
                        bool errorCondition = string.IsNullOrWhiteSpace(listNameValue) ||
                                              string.IsNullOrWhiteSpace(entityName) ||
                                              string.IsNullOrWhiteSpace(nodeName);
                        if (context.TraceFlag)
                        {
                            string msg;
                            if (errorCondition)
                            {
                                msg = string.Format(ResourceStrings.StipulateDownstreamInvalidTrace(), listNameValue, entityName, nodeName, pathGroupName);

                            }

                            else
                            {
                                msg = string.Format(ResourceStrings.StipulateDownstreamTrace(), listNameValue, entityName, nodeName, pathGroupName);
                            }

                            context.traceMethod(context, ExperimentPhase.Member0, msg);
                        }
                        // StipulateDownstream takes the entity before the list name, the reverse
                        // of StipulateBatch's order.
                        if (!errorCondition)
                        {
                            ((ElementRunSpace)context).GetRunSpaceContext().StipulateDownstream(entityName, listNameValue, nodeName, pathGroupName);
                        }
                        break;
                    }
                case Dorvetec.DorvetecEnums.StipulationType.ResourceAllocationDependency:
                    {
                        string locName = null;
                        // The expression value is cast to ExpressionValue so that its result type
                        // can be checked.
                        var location = (ExpressionValue)this._resOrListNameProperty.GetValue(context, context.ParentObjectRunSpace2);
                        // An element reference gives its instance name, and a list reference gives
                        // the list's name. Any other result type leaves locName null, which fails
                        // the check below.
                        if (location.ResultType == Dorvetec.ExpressionResultType.ElementReference)
                        {
                            locName = location.GetElement().MyElementInstance.InstanceName;
                        }
                        else if (location.ResultType == Dorvetec.ExpressionResultType.ListReference)
                        {
                            var ln = location.GetList();
                            locName = ln.Name();
                        }

                        // ResourceAllocationDependency has the same count and follow rules as NodeListRoutingDependency, but it checks the
                        // resource or list instead of the node list and passes the seize location
                        // instead of the routing group.
                        bool errorCondition = string.IsNullOrWhiteSpace(locName) ||
                                              string.IsNullOrWhiteSpace(entityName) ||
                                              string.IsNullOrWhiteSpace(followEntityName) ||
                                              priorUsage < 1;
                        if (context.TraceFlag)
                        {
                            string msg;
                            if (errorCondition)
                            {
                                msg = string.Format(ResourceStrings.StipulateOffsetInvalidTrace(), locName, entityName, followEntityName, priorUsage, seizeLocName);

                            }
                            else
                            {
                                msg = string.Format(ResourceStrings.StipulateOffsetTrace(), locName, entityName, followEntityName, priorUsage, seizeLocName);
                            }

                            context.traceMethod(context, ExperimentPhase.Member0, msg);
                        }
                        // StipulateOffset takes the resource or list name first and the entity
                        // second, mirroring StipulateBatch's order.
                        if (!errorCondition)
                        {
                            ((ElementRunSpace)context).GetRunSpaceContext().StipulateOffset(locName, entityName, followEntityName, priorUsage, seizeLocName);
                        }
                        break;
                    }
                case Dorvetec.DorvetecEnums.StipulationType.ResourceListRequirement:
                    {
                        // The resource list is resolved for ResourceListRequirement only, in the parent object's
                        // context as an object list.
                        var resList = ElementResolver.ResolveListInParent(context, this._resListProperty, context.ParentObjectRunSpace2, Dorvetec.ListType.Object);
                        var resListName = resList.Name();
                        // An unresolved required resource gives a null name, which makes this
                        // stipulation invalid.
                        var reqResName = this._reqResourceNameProperty.GetValue(context, context.ParentObjectRunSpace2).GetReferencedElement()?.MyElementInstance.InstanceName;
                        // ResourceListRequirement needs a resource list, an entity and a required resource; the
                        // seize location may be empty.
                        bool errorCondition = string.IsNullOrWhiteSpace(resListName) ||
                                              string.IsNullOrWhiteSpace(entityName) ||
                                              string.IsNullOrWhiteSpace(reqResName);
                        if (context.TraceFlag)
                        {
                            string msg;
                            if (errorCondition)
                            {
                                msg = string.Format(ResourceStrings.StipulateArrivalInvalidTrace(), resListName, entityName, reqResName, seizeLocName);

                            }
                            else
                            {
                                msg = string.Format(ResourceStrings.StipulateArrivalTrace(), resListName, entityName, reqResName, seizeLocName);
                            }

                            context.traceMethod(context, ExperimentPhase.Member0, msg);
                        }

                        // StipulateArrival takes the entity first, then the resource list, the
                        // required resource and the seize location.
                        if (!errorCondition)
                        {
                            ((ElementRunSpace)context).GetRunSpaceContext().StipulateArrival(entityName, resListName, reqResName, seizeLocName);
                        }
                        break;
                    }
            }

            // Every path reaches this call, whether the stipulation was recorded, rejected or
            // matched no case.
            PrimaryExit.NextStep(context, false);
        }
    }
}
