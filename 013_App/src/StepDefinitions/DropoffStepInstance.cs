/*
 * Runs the Dropoff step: it finds a transporter and a target node, picks one rider bound for that
 * node, and starts an unload through a transfer token handed to the transporter.
 * BindToPropertyInstances looks up the property fields once by name; Execute and the load hooks
 * then read them through the getters, so binding has to come first. GetPropertyForLoad,
 * DoVersionUpgrade and LoadOldDefaultValuesForLoadFrom depend on context.L() and map older
 * settings onto the current FailIfBlocked and TransporterType properties.
 */
namespace StepDefinitions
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
    using App.Tables;
    using App.Tokens;
    using App.Transporters;
    using Csv;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using System;
    using System.Diagnostics;
    using Targets;
    
    internal class DropoffStepInstance : DefinitionBase<DropoffStep>
    {
        /// <summary>
        /// Each field holds the property instance found by name in BindToPropertyInstances; it is
        /// null until then, and also null if the found instance is not of the field's type, because
        /// of the as casts.
        /// </summary>
        private EnumPropertyItem transporterType;
        
        private ObjectReferenceProperty transporterObject;
        
        private NodeNameProperty nodeName;
        
        private ExpressionProperty unloadTime;
        
        private EnumPropertyItem failIfBlocked;
        
        public DropoffStepInstance(string name, ModelContext context) : base(name, context)
        {
        }
        
        protected override void BindToPropertyInstances()
        {
            // Each predicate is created on first use and stored in a static BindingPredicates
            // field, so later instances reuse the same delegate; base binding runs only after all
            // five fields are set.
            this.transporterType = propertyGroup.A(BindingPredicates.TransporterTypeMatch ?? (BindingPredicates.TransporterTypeMatch = new System.Predicate<PropertyInstance>(BindingPredicates.Instance.MatchesTransporterType)), RuleOrigin.Cod) as EnumPropertyItem;
            this.transporterObject = propertyGroup.A(BindingPredicates.TransporterObjectMatch ?? (BindingPredicates.TransporterObjectMatch = new System.Predicate<PropertyInstance>(BindingPredicates.Instance.MatchesTransporterObject)), RuleOrigin.Cod) as ObjectReferenceProperty;
            this.nodeName = propertyGroup.A(BindingPredicates.NodeNameMatch ?? (BindingPredicates.NodeNameMatch = new System.Predicate<PropertyInstance>(BindingPredicates.Instance.MatchesNodeName)), RuleOrigin.Cod) as NodeNameProperty;
            this.unloadTime = propertyGroup.A(BindingPredicates.UnloadTimeMatch ?? (BindingPredicates.UnloadTimeMatch = new System.Predicate<PropertyInstance>(BindingPredicates.Instance.MatchesUnloadTime)), RuleOrigin.Cod) as ExpressionProperty;
            this.failIfBlocked = propertyGroup.A(BindingPredicates.FailIfBlockedMatch ?? (BindingPredicates.FailIfBlockedMatch = new System.Predicate<PropertyInstance>(BindingPredicates.Instance.MatchesFailIfBlocked)), RuleOrigin.Cod) as EnumPropertyItem;
            base.BindToPropertyInstances();
        }
        
        public EnumPropertyItem GetTransporterType()
        {
            return this.transporterType;
        }
        
        public ObjectReferenceProperty GetTransporterObject()
        {
            return this.transporterObject;
        }
        
        public NodeNameProperty GetNodeName()
        {
            return this.nodeName;
        }
        
        public ExpressionProperty GetUnloadTime()
        {
            return this.unloadTime;
        }
        
        public EnumPropertyItem GetFailIfBlocked()
        {
            return this.failIfBlocked;
        }
        
        /// <summary>
        /// For L() below 26 the name BlockedAction, and for L() below 30 the name
        /// FailConditionType, load into FailIfBlocked, whose old text DoVersionUpgrade then
        /// converts; at L() 20 both names are accepted, at 28 only FailConditionType.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
        {
            if ((context.L() < 26) && NameComparer.a(name, "BlockedAction"))
            {
                return this.GetFailIfBlocked();
            }
            if ((context.L() < 30) && NameComparer.a(name, "FailConditionType"))
            {
                return this.GetFailIfBlocked();
            }
            return base.GetPropertyForLoad(name, context);
        }
        
        /// <summary>
        /// Only L() of 30 or more reaches base.DoVersionUpgrade; the two older ranges return after
        /// their own conversion. Below 26 the text FAIL, and from 26 to 29 the text
        /// TRANSFERBLOCKED, compared ignoring case, sets HXJ to True; any other text leaves HXJ
        /// unwritten.
        /// </summary>
        public override void DoVersionUpgrade(LoadContext context)
        {
            if (context.L() < 26)
            {
                try
                {
                    if (string.Equals(this.GetFailIfBlocked().HXF, "FAIL", System.StringComparison.OrdinalIgnoreCase))
                    {
                        this.GetFailIfBlocked().HXJ = "True";
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception doing version upgrade for dropoff step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }
            else
            {
                if (context.L() < 30)
                {
                    try
                    {
                        if (string.Equals(this.GetFailIfBlocked().HXF, "TRANSFERBLOCKED", System.StringComparison.OrdinalIgnoreCase))
                        {
                            this.GetFailIfBlocked().HXJ = "True";
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Exception doing version upgrade for dropoff step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                    }
                    return;
                }
                base.DoVersionUpgrade(context);
            }
        }
        
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
        {
            // For L() below 72 the transporter type is set to the name AssociatedObject before the
            // base loads its own old defaults.
            if (context.L() < 72)
            {
                this.GetTransporterType().HXJ = Dorvetec.DorvetecEnums.ResourceType.AssociatedObject.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }
        
        /// <summary>
        /// Checks run in this order: no transporter gives the primary exit with nothing unloaded;
        /// no node, no eligible rider, or a blocked node with FailIfBlocked on gives the alternate
        /// exit; a balking station gives the primary exit; a breakpoint returns with no exit;
        /// otherwise the rider is unloaded.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            TransporterRunSpace transporter = ElementResolver.ResolveElementFromObject<TransporterRunSpace>(token, this.GetTransporterType(), this.GetTransporterObject(), false, false);
            if (transporter != null)
            {
                TransferNode node = ElementResolver.ResolveSpecificElement<TransferNode>(token, this.GetNodeName(), false, false);
                if (node == null)
                {
                    if (transporter.OutgoingNode != null)
                    {
                        node = transporter.OutgoingNode;
                    }
                    else
                    {
                        if (token.TraceFlag)
                        {
                            string message = string.Format(ResourceStrings.aRu(), transporter.HierarchicalName);
                            token.traceMethod(token, ExperimentPhase.Member0, message);
                        }
                        AlternateExit.A(token, false);
                        return;
                    }
                }
                TravelingEntity rider = null;
                TravelingEntity selected = null;
                // Riders are scanned in list order and the first one that is not already unloading
                // and whose destination is this node or null is chosen; for riders A (unloading),
                // B (bound elsewhere) and C (no destination), C is picked.
                using (LinkedQueue<TravelingEntity>.QueueEnumerator riders = transporter.IsReportable().am().GetItemList().Enumerate())
                {
                    while (riders.MoveNext())
                    {
                        rider = riders.Current.E();
                        if (!rider.IsUnloadingFromTransporter())
                        {
                            if (rider.DestinationNode == node || rider.DestinationNode == null)
                            {
                                selected = rider;
                                break;
                            }
                        }
                    }
                }
                if (selected == null)
                {
                    if (token.TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.aRU(), transporter.HierarchicalName, node.HierarchicalName);
                        token.traceMethod(token, ExperimentPhase.Member0, message);
                    }
                    AlternateExit.A(token, false);
                    return;
                }
                // A station is looked up only when NeedsDefaultCostCenter is true for the node; a
                // balking station takes the rider through RegisterEntry, and the step leaves by
                // the primary exit without starting an unload.
                Station2 station = node.NeedsDefaultCostCenter() ? node.IsTracked().A(true, false) : null;
                if (station != null && station.ShouldBalk(token, selected))
                {
                    PrimaryExit.A(token, selected.GetHierarchicalDisplayName());
                    station.RegisterEntry(selected);
                    return;
                }
                if ((double)this.GetFailIfBlocked().F(token, token.ParentObjectRunSpace2) > 0.0)
                {
                    // The blocked test depends on the node: with NeedsDefaultCostCenter true,
                    // blocked means IsTracked().A(selected) is false; otherwise blocked means
                    // ComputeForwardDistance(selected) is true.
                    if (node.NeedsDefaultCostCenter() ? !node.IsTracked().A(selected) : node.ComputeForwardDistance(selected))
                    {
                        if (token.TraceFlag)
                        {
                            string blockedMessage = string.Format(ResourceStrings.aRV(), selected.HierarchicalName, node.HierarchicalName);
                            string failedMessage = string.Format(ResourceStrings.aRt(), transporter.HierarchicalName, node.HierarchicalName);
                            token.traceMethod(token, ExperimentPhase.Member0, blockedMessage);
                            token.traceMethod(token, ExperimentPhase.Member0, failedMessage);
                        }
                        // Station node inputs still register the rider with the reserved
                        // station before the failure exit.
                        if (node.NeedsDefaultCostCenter() && (node.IsTracked().b() == NodeInputLogicType.Station))
                        {
                            station = node.IsTracked().c();
                            station.RegisterEntry(selected);
                        }
                        AlternateExit.A(token, false);
                        return;
                    }
                }
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.aRv(), transporter.HierarchicalName, selected.HierarchicalName, node.HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                // A triggered breakpoint returns before the rider is enqueued, so on this pass no
                // exit is taken and no unload starts.
                if ((node.Definition as FacilityNode).TryTriggerBreakpoint(token, token.ParentObjectRunSpace2))
                {
                    return;
                }
                // The rider is enqueued before the delay is evaluated. The unload time is
                // evaluated in a proxy built from the rider and the transporter, and the proxy is
                // disposed as soon as the value is read.
                selected.EnqueueEntity(token);
                double delay;
                using (ElementRunSpaceProxy proxy = ((ElementRunSpace)token).GetRunSpaceContext().GetRunSpacePool().A(selected, transporter, token.ParentObjectRunSpace2, null))
                {
                    delay = (double)this.GetUnloadTime().F(proxy, token.ParentObjectRunSpace2);
                }
                // A negative unload time is reported through ErrorReporter with the value
                // converted to time units and the unit label.
                if (delay < 0.0)
                {
                    ErrorReporter.Report(token, string.Format(ResourceStrings.ln(), ((ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(delay, UnitType.Time).ToString(), ((ElementRunSpace)token).GetRunSpaceContext().GetUnitLabel(UnitType.Time) + " ", this.GetUnloadTime().bD()));
                }
                // Only delays above double.Epsilon are traced; the last value is
                // token.GetTimeSource().d() plus the delay, so d() of 10 and a delay of 2.5 give
                // 12.5 before unit conversion.
                if (token.TraceFlag && (delay > double.Epsilon))
                {
                    string format = ResourceStrings.aRT();
                    string message = string.Format(format, selected.HierarchicalName, ((ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(delay, UnitType.Time), ((ElementRunSpace)token).GetRunSpaceContext().GetUnitLabel(UnitType.Time), ((ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(token.GetTimeSource().d() + delay, UnitType.Time));
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                // The primary exit is taken before the Unloading transfer token is built from the
                // token, transporter, rider, node and delay and then handed to StartUnloading.
                PrimaryExit.A(token, selected.GetHierarchicalDisplayName());
                TransferToken transfer = ((ElementRunSpace)token).GetRunSpaceContext().GetTokenPool().A(TransferToken.TransferState.Unloading, token, transporter, selected, node, delay);
                transporter.StartUnloading(transfer);
                return;
            }
            // Reached only when no transporter resolved.
            PrimaryExit.A(token, false);
        }
        
        /// <summary>
        /// Holds one lazily created, shared predicate per bound property; each compares
        /// PropertyInstance.Name, exactly and case-sensitively, with a name DropoffStep registers.
        /// </summary>
        private sealed class BindingPredicates
        {
            public static System.Predicate<PropertyInstance> TransporterTypeMatch;
            
            public static System.Predicate<PropertyInstance> TransporterObjectMatch;
            
            public static System.Predicate<PropertyInstance> NodeNameMatch;
            
            public static System.Predicate<PropertyInstance> UnloadTimeMatch;
            
            public static System.Predicate<PropertyInstance> FailIfBlockedMatch;
            
            public static readonly DropoffStepInstance.BindingPredicates Instance = new DropoffStepInstance.BindingPredicates();
            
            internal bool MatchesTransporterType(PropertyInstance property)
            {
                return property.Name == "TransporterType";
            }
        
            internal bool MatchesTransporterObject(PropertyInstance property)
            {
                return property.Name == "TransporterObject";
            }
        
            internal bool MatchesNodeName(PropertyInstance property)
            {
                return property.Name == "NodeName";
            }
        
            internal bool MatchesUnloadTime(PropertyInstance property)
            {
                return property.Name == "UnloadTime";
            }
        
            internal bool MatchesFailIfBlocked(PropertyInstance property)
            {
                return property.Name == "FailIfBlocked";
            }
        }
    }
}
