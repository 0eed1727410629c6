/*
 * Ends whatever transfer the chosen entity is in, whether into a station, onto a link or at
 * another location, and then always sends the token on through the primary exit. Execute routes by
 * location state and location type to three helpers. EndStationTransfer and EndLinkTransfer fall
 * back to EndTransferAtLocation when their own test finds nothing to end. Status text for the
 * station and link cases is raised at once, while the general case hands its text to
 * ScheduleMessage and a PendingMessage.
 */
namespace StepDefinitions
{
    using StepDefinitions;
    using AddInContexts;
    using AddInRegistry;
    using AgentStatistics;
    using App.Bindings;
    using App.Containers;
    using App.Diagnostics;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.Storage;
    using App.Tokens;
    using Csv;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using System;
    
    internal class EndTransferStepInstance : DefinitionBase<EndTransferStep>
    {
        /// <summary>
        /// Both fields are set by name in BindToPropertyInstances through the private setters; each
        /// is null until then, or if the found instance has another type.
        /// </summary>
        private EnumPropertyItem entityType;
        
        private ObjectReferenceProperty entityObject;
        
        public EndTransferStepInstance(string name, ModelContext context) : base(name, context)
        {
        }
        
        protected override void BindToPropertyInstances()
        {
            // The predicates are cached in static EntityPredicates fields on first use and reused
            // by every instance; base binding runs after both fields are set.
            this.SetObjectType(propertyGroup.A(EntityPredicates.EntityTypeMatch ?? (EntityPredicates.EntityTypeMatch = new System.Predicate<PropertyInstance>(EntityPredicates.Instance.MatchesEntityType)), RuleOrigin.Cod) as EnumPropertyItem);
            this.SetEntityObject(propertyGroup.A(EntityPredicates.EntityObjectMatch ?? (EntityPredicates.EntityObjectMatch = new System.Predicate<PropertyInstance>(EntityPredicates.Instance.MatchesEntityObject)), RuleOrigin.Cod) as ObjectReferenceProperty);
            base.BindToPropertyInstances();
        }
        
        public EnumPropertyItem GetObjectType()
        {
            return this.entityType;
        }
        
        private void SetObjectType(EnumPropertyItem value)
        {
            this.entityType = value;
        }
        
        public ObjectReferenceProperty GetEntityObject()
        {
            return this.entityObject;
        }
        
        private void SetEntityObject(ObjectReferenceProperty value)
        {
            this.entityObject = value;
        }
        
        /// <summary>
        /// For L() below 78 the name ObjectType loads into the EntityType property; from 78 on it
        /// goes to the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
        {
            if ((context.L() < 78) && NameComparer.a(name, "ObjectType"))
            {
                return this.GetObjectType();
            }
            return base.GetPropertyForLoad(name, context);
        }
        
        /// <summary>
        /// The primary exit is taken on every path, including when no entity resolves; outside a
        /// transition the switch picks a helper by CurrentLocationType, and any type other than
        /// Station, Link and EndOfLink goes to EndTransferAtLocation.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            TravelingEntity entity = ElementResolver.ResolveElementFromObject<TravelingEntity>(token, this.GetObjectType(), this.GetEntityObject(), false, false);
            if (entity != null)
            {
                // During a location transition, only flow through a regulator that has a link (bj)
                // and where HasFlowReceiver is false can end a transfer. Any other state is just traced.
                if (entity.LocationState() != Dorvetec.EntityLocationTransitionState.None)
                {
                    if (entity.LocationState() == Dorvetec.EntityLocationTransitionState.FlowingThroughRegulator && entity.bj() != null && !entity.HasFlowReceiver())
                    {
                        this.EndLinkTransfer(token, entity);
                    }
                    else if (token.TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.ara(), entity.HierarchicalName, entity.LocationState().ToString());
                        token.traceMethod(token, ExperimentPhase.Member0, message);
                    }
                }
                else
                {
                    switch (entity.CurrentLocationType)
                    {
                        case Dorvetec.EntityLocationType.Station:
                            this.EndStationTransfer(token, entity);
                            break;
                        case Dorvetec.EntityLocationType.Link:
                            // A link entity where HasFlowReceiver is true and j is 0 is only traced, and no
                            // transfer is ended.
                            if (entity.HasFlowReceiver() && entity.GetRunSpaceOwner().GetLevel() == 0.0)
                            {
                                if (token.TraceFlag)
                                {
                                    string message = string.Format(ResourceStrings.arB(), entity.HierarchicalName, (entity.bj() != null ? entity.bj().HierarchicalName : "[Unknown]"));
                                    token.traceMethod(token, ExperimentPhase.Member0, message);
                                }
                            }
                            else
                            {
                                this.EndLinkTransfer(token, entity);
                            }
                            break;
                        case Dorvetec.EntityLocationType.EndOfLink:
                            this.EndLinkTransfer(token, entity);
                            break;
                        default:
                            this.EndTransferAtLocation(token, entity);
                            break;
                    }
                }
            }
            PrimaryExit.A(token, false);
        }
        
        /// <summary>
        /// The status text uses the location description as it is now, before the final call on
        /// GetHierarchicalDisplayName, and is handed to ScheduleMessage rather than raised
        /// directly; it is built only when the model object exists and BW() is true.
        /// </summary>
        private void EndTransferAtLocation(TokenRunSpace token, TravelingEntity entity)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.arA(), entity.HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            entity.GetRunSpaceContext().A(entity);
            if (((ElementRunSpace)entity).GetRunSpaceContext().GetModelObject() != null && ((ElementRunSpace)entity).GetRunSpaceContext().GetModelObject().BW())
            {
                this.ScheduleMessage(((ElementRunSpace)entity).GetRunSpaceContext(), string.Format(ResourceStrings.aqT(), entity.CurrentLocationDescriptionString));
            }
            entity.GetHierarchicalDisplayName().A(entity);
        }
        
        private void EndStationTransfer(TokenRunSpace token, TravelingEntity entity)
        {
            // The station transfer is ended through aS() only when aR() of the current station
            // returns this entity; otherwise the general location path runs.
            if (entity.CurrentStation().aR() == entity)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.aRZ(), entity.HierarchicalName, entity.CurrentStation().HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                entity.CurrentStation().aS();
                // The station name is checked for null after aS(), and the status reads [Unknown]
                // when CurrentStation is null.
                if (((ElementRunSpace)entity).GetRunSpaceContext().GetModelObject() != null && ((ElementRunSpace)entity).GetRunSpaceContext().GetModelObject().BW())
                {
                    ((ElementRunSpace)entity).GetRunSpaceContext().GetModelObject().RaiseStatus(string.Format(ResourceStrings.aqS(), entity.CurrentStation() != null ? entity.CurrentStation().Definition.InstanceName : "[Unknown]"));
                }
            }
            else
            {
                this.EndTransferAtLocation(token, entity);
            }
        }
        
        /// <summary>
        /// Two passes pick the link: first one whose pending entity is this entity and that is also
        /// the token's ParentObjectRunSpace2, then any link pending this entity. With L1 and L2
        /// both pending it and the token's parent being L2, L2 is chosen; with a parent that is
        /// neither, L1 is chosen. When no link matches, the general location path runs.
        /// </summary>
        private void EndLinkTransfer(TokenRunSpace token, TravelingEntity entity)
        {
            LinkRuntime link = null;
            foreach (LinkRuntime candidate in entity.linkList)
            {
                if (candidate.PendingEntity() == entity && token.ParentObjectRunSpace2 == candidate)
                {
                    link = candidate;
                    break;
                }
            }
            if (link == null)
            {
                foreach (LinkRuntime candidate in entity.linkList)
                {
                    if (candidate.PendingEntity() == entity)
                    {
                        link = candidate;
                        break;
                    }
                }
            }
            if (link != null)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.aRz(), entity.HierarchicalName, link.HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                // Only ClearPendingEntity is called on the chosen link; status is raised directly
                // when the model object exists and BW() is true.
                link.ClearPendingEntity();
                if (((ElementRunSpace)entity).GetRunSpaceContext().GetModelObject() != null && ((ElementRunSpace)entity).GetRunSpaceContext().GetModelObject().BW())
                {
                    ((ElementRunSpace)entity).GetRunSpaceContext().GetModelObject().RaiseStatus(string.Format(ResourceStrings.aqs(), link.HierarchicalName));
                }
                return;
            }
            this.EndTransferAtLocation(token, entity);
        }
        
        /// <summary>
        /// Builds a PendingMessage holding the run and the text, sets its Deliver as handler of an
        /// item from GetModelRecord().A() with this step as the item's state, and passes the item
        /// to GetRunClock().e; when the handler runs, the fixed text is raised as status on the
        /// run's model object.
        /// </summary>
        private void ScheduleMessage(SimulationRun run, string text)
        {
            PendingMessage pending = new PendingMessage();
            pending.Owner = run;
            pending.Text = text;
            ScheduledItem item = pending.Owner.GetModelRecord().A();
            item.Handler(new BreakpointHandler(pending.Deliver));
            item.State(this);
            pending.Owner.GetRunClock().e(item);
        }

        /// <summary>
        /// Holds one cached predicate per property; each is an exact, case-sensitive comparison
        /// with a name EndTransferStep registers.
        /// </summary>
        private sealed class EntityPredicates
        {
            public static System.Predicate<PropertyInstance> EntityTypeMatch;
            
            public static System.Predicate<PropertyInstance> EntityObjectMatch;
            
            public static readonly EndTransferStepInstance.EntityPredicates Instance = new EndTransferStepInstance.EntityPredicates();
            
            internal bool MatchesEntityType(PropertyInstance property)
            {
                return property.Name == "EntityType";
            }
        
            internal bool MatchesEntityObject(PropertyInstance property)
            {
                return property.Name == "EntityObject";
            }
        }
        
        /// <summary>
        /// Keeps the run and the already formatted text, so Deliver raises exactly the text built
        /// when ScheduleMessage was called.
        /// </summary>
        private sealed class PendingMessage
        {
            public SimulationRun Owner;
            
            public string Text;
            
            internal void Deliver(ScheduledItem item)
            {
                this.Owner.GetModelObject().RaiseStatus(this.Text);
            }
        }
    }
}
