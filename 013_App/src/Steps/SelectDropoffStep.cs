namespace Steps
{
    using AddInContexts;
    using AgentStatistics;
    using App.Bindings;
    using App.Collections;
    using App.Containers;
    using App.Diagnostics;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.Storage;
    using App.Tokens;
    using App.Transporters;
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;

    /// <summary>
    /// Select Dropoff Step
    /// </summary>
    [StepCategory("Transporter")]
    internal class SelectDropoffStep : TypedStep<SelectDropoffStep>
    {
        /// <summary>
        /// Initializes a new instance of the class. Called when custom step is constructed
        /// </summary>
        /// <param name="pContext">The model context.</param>
        public SelectDropoffStep(ModelContext pContext) : base(
              "SelectDropoff"
            , pContext
            , new (string, string, string)?(("Failed", ResourceStrings.SelectDropoffFailedExitDescription(), ResourceStrings.SelectDropoffFailedExitDisplayName())))
        {
            // The failure exit is declared in the base constructor call above, so the primary exit
            // is renamed "OK" here to pair with "Failed". Execute leaves by "Failed" only when no
            // rider could be chosen.
            SetDescription(ResourceStrings.SelectDropoffStepDescription());

            // Execution Section properties
            ExitPointItem().Name = "OK";
            ExitPointItem().Description = ResourceStrings.SelectDropoffOkExitDescription();
            ExitPointItem().DisplayName = ResourceStrings.SelectDropoffOkExitDisplayName();

            // transporter type
            EnumPropertyDefinition rp_Type = new(
                          "TransporterType"
                        , typeof(PickupDropoffTransporterType))
            {
                DisplayName = ResourceStrings.SelectDropoffTransporterTypeDisplayName(),
                Description = ResourceStrings.SelectDropoffTransporterTypeDescription(),
                DefaultString = PickupDropoffTransporterType.AssociatedObject.ToString(),
                CategoryName = ResourceStrings.BasicLogicCategory()
            };

            // transporter object
            ElementReferenceProperty rp_Resource = new("TransporterObject")
            {
                DisplayName = ResourceStrings.SelectDropoffTransporterObjectDisplayName(),
                Description = ResourceStrings.SelectDropoffTransporterObjectDescription(),
                DefaultString = string.Empty,
                RequiredValue = false,
                CategoryName = ResourceStrings.BasicLogicCategory()
            };
            // The transporter reference is tied to the TransporterType switch and applies only
            // when that switch holds value 2. If the enum is reordered, this number must follow.
            rp_Resource.SwitchProperty = rp_Type;
            rp_Resource.SetSwitchValue(2);

            // Selection goal
            EnumPropertyDefinition rp_SelectionGoal = new(
                          "SelectionGoal"
                        , typeof(TripSelectionGoal))
            {
                Description = ResourceStrings.SelectDropoffSelectionGoalDescription(),
                DisplayName = ResourceStrings.SelectDropoffSelectionGoalDisplayName(),
                DefaultString = TripSelectionGoal.FirstInQueue.ToString(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory()
            };
            // Add new property to instance property list
            GetInstancePropertyList().Add(rp_Type);
            // Properties are added in display order. The instance looks them up by name, so
            // renaming "TransporterType", "TransporterObject" or "SelectionGoal" here breaks
            // binding and loading of saved models.
            GetInstancePropertyList().Add(rp_Resource);
            GetInstancePropertyList().Add(rp_SelectionGoal);
        }

        /// <summary>
        /// This function is called when the step is used.
        /// </summary>
        /// <param name="pObject">The name of the custom step.</param>
        /// <returns>SelectDropoff Instance</returns>
        public override ObjectInstance CreateInstance(string pObject)
        {
            // Each process use gets its own instance, bound to this definition's property list.
            return new SelectDropoffInstance(pObject, this.Context);
        }
    }

    /// <summary>
    /// A new instance of this step is created when this custom step is added to a process.
    /// </summary>
    internal class SelectDropoffInstance : DefinitionBase<SelectDropoffStep>
    {
        EnumPropertyItem _transporterType;
        ObjectReferenceProperty _transporter;
        EnumPropertyItem _selectionGoal;

        /// <summary>
        /// Constructor called when the step object is created.
        /// </summary>
        /// <param name="pName">The name of the step.</param>
        /// <param name="pContext">The model context.</param>
        public SelectDropoffInstance(string pName, ModelContext pContext) : base(pName, pContext) { }

        /// <summary>
        /// Configures all the properties 
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            // transporter type
            _transporterType = propertyGroup.GetProperty(p => p.Name == "TransporterType", RuleOrigin.Default) as EnumPropertyItem;
            // transporter object
            _transporter = propertyGroup.GetProperty(p => p.Name == "TransporterObject", RuleOrigin.Default) as ObjectReferenceProperty;
            // Selection goal
            _selectionGoal = propertyGroup.GetProperty(p => p.Name == "SelectionGoal", RuleOrigin.Default) as EnumPropertyItem;
            // The base call runs after the fields are bound, so anything in the base that relies
            // on the bound properties sees them set.
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public EnumPropertyItem TransporterTypeProperty => _transporterType;

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public ObjectReferenceProperty TransporterObjectProperty => _transporter;

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public EnumPropertyItem SelectionGoalProperty => _selectionGoal;

        /// <summary>
        /// Convert any deprecated default values into the expected defaults. Ideally users should have updated their
        /// models to not have been using outdated defaults, however we support loading old models so we auto update
        /// them when we load them.
        /// </summary>
        /// <param name="pReader">The load context used to get values from the file.</param>
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext pReader)
        {
            // Convert the value of the TransporterType property for older models
            if (pReader.LibraryVersion() < 72)
            {
                // Models saved before library version 72 are given NotDefined as the transporter
                // type. The base call below must still run for its own conversions.
                this.TransporterTypeProperty.Expression = Dorvetec.DorvetecEnums.ResourceType.ParentObject.ToString();
            }

            base.LoadOldDefaultValuesForLoadFrom(pReader);  // Must call the base class!
        }

        /// <summary>
        /// This method runs when an entity arrives at this step.
        /// </summary>
        /// <param name="pToken">The process execution token reference.</param>
        public override void Execute(TokenRunSpace pToken)
        {
            // Transporter doing the dropoff
            TransporterRunSpace transporter = ElementResolver.ResolveElementFromObject<TransporterRunSpace>(pToken, this.TransporterTypeProperty, this.TransporterObjectProperty, false, false);
            // If no transporter resolves, the step does nothing and leaves by the primary exit,
            // not the failure exit.
            if (transporter != null)
            {
                // The goal is evaluated with the transporter as context, so an expression in the
                // goal property can depend on the transporter.
                TripSelectionGoal goal = (TripSelectionGoal)this.SelectionGoalProperty.GetEnumValue(pToken, transporter);
                if (pToken.TraceFlag)
                {
                    string pMessage = string.Format(ResourceStrings.SelectDropoffTraceStart(), transporter.HierarchicalName, transporter.IsReportable().Queue().NumberInQueue);
                    pToken.traceMethod(pToken, ExperimentPhase.Member0, pMessage);
                }

                // Every goal is reduced to "smallest utility wins". A "largest" goal negates its
                // value, so one strict less-than comparison serves all four goals. For example,
                // distances 5 and 9 under LargestDistance become -5 and -9, and -9 wins.
                TravelingEntity rider = null;
                TravelingEntity selected = null;
                // Starting at positive infinity means the first eligible rider always replaces it.
                // NaN never compares less, so a rider whose value is NaN is never chosen.
                double bestUtility = double.PositiveInfinity;
                // The enumerator is disposed in the finally block, so an exception from a rider
                // check or a distance lookup cannot leave it open.
                LinkedQueue<TravelingEntity>.QueueEnumerator riders = transporter.IsReportable().Queue().Items().Enumerate();
                try
                {
                    while (riders.MoveNext())
                    {
                        rider = riders.Current.Value;
                        if (!IsEligible(transporter, rider, pToken))
                        {
                            continue;
                        }

                        // FirstInQueue takes the first eligible rider in queue order and stops
                        // looking. No utility is computed for it.
                        if (goal == TripSelectionGoal.FirstInQueue)
                        {
                            selected = rider;
                            break;
                        }

                        double utility;

                        if (goal == TripSelectionGoal.SmallestDistance || goal == TripSelectionGoal.LargestDistance)
                        {
                            // A rider with no destination node counts as distance 0. It therefore
                            // wins SmallestDistance unless another rider is also at 0 and earlier
                            // in the queue, and under LargestDistance it ranks as 0.
                            utility = rider.DestinationNode != null ? transporter.GetShortestPathDistanceToNode(rider.DestinationNode) : 0;
                        }
                        else
                        {
                            // Get the dropoff request priority
                            utility = rider.GetNameWithDisplay().GetValue();
                        }

                        if (goal == TripSelectionGoal.LargestDistance || goal == TripSelectionGoal.LargestPriority)
                        {
                            utility = -1.0 * utility;
                        }

                        // The comparison is strict, so on equal utility the rider earlier in the
                        // queue is kept.
                        if (utility < bestUtility)
                        {
                            selected = rider;
                            bestUtility = utility;
                        }
                    }
                }
                finally
                {
                    riders.Dispose();
                }

                // Reaching here with nothing selected means the queue was empty or every rider was
                // skipped or had a destination the transporter cannot visit.
                if (selected == null)
                {
                    if (pToken.TraceFlag)
                    {
                        string pMessage2 = string.Format(ResourceStrings.SelectDropoffTraceNoneSelected(), transporter.HierarchicalName);
                        pToken.traceMethod(pToken, ExperimentPhase.Member0, pMessage2);
                    }

                    AlternateExit.Continue(pToken, false);
                    return;
                }

                if (pToken.TraceFlag)
                {
                    string pMessage3 = string.Format(ResourceStrings.SelectDropoffTraceSelected(), transporter.HierarchicalName, selected.DestinationNode?.HierarchicalName ?? "Nothing", selected.HierarchicalName);
                    pToken.traceMethod(pToken, ExperimentPhase.Member0, pMessage3);
                }

                // Only the transporter's destination is set. The rider stays in the queue, and the
                // drop-off itself happens elsewhere.
                transporter.DestinationNode = selected.DestinationNode;
                PrimaryExit.Continue(pToken, false);
                return;
            }

            // This is the exit taken when no transporter resolved.
            PrimaryExit.Continue(pToken, false);
        }

        /// <summary>
        /// Is this rider a valid target to consider when selecting which rider to drop off? 
        /// </summary>
        /// <param name="pTransporter">The transporter doing the dropoff.</param>
        /// <param name="pRider">The rider to check.</param>
        /// <param name="pToken">The process execution token reference.</param>
        /// <returns>True if the rider may be selected.</returns>
        private bool IsEligible(TransporterRunSpace pTransporter, TravelingEntity pRider, TokenRunSpace pToken)
        {
            // Skipped riders are dropped without any trace message. Only the not-allowed case
            // below is traced.
            if (pRider.IsSkipped())
            {
                return false;
            }

            // A rider with no destination node is always eligible here, because the CanVisit check
            // needs a node to test.
            if (pRider.DestinationNode != null && !pTransporter.CanReach(pRider.DestinationNode))
            {
                if (pToken.TraceFlag)
                {
                    string pMessage = string.Format(ResourceStrings.SelectDropoffTraceNotAllowed(), pRider.HierarchicalName, pTransporter.HierarchicalName, pTransporter.CurrentLocationDescriptionString, pRider.DestinationNode.HierarchicalName);
                    pToken.traceMethod(pToken, ExperimentPhase.Member0, pMessage);
                }

                return false;
            }
            return true;
        }
    }
}
