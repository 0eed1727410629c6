/*
 * Runs a simulation step that moves a traveling entity from one kind of location (free space,
 * station, container, node or end of link) to another, and sends the step's token on through the
 * primary or alternate exit. Execute resolves the entity and its source type and checks them, then
 * hands off to a TransferFrom method for that source, which picks a TransferTo method for the
 * target. The target methods resolve a destination and run the blocking checks; when a move goes
 * ahead they leave the current location, apply the token wait action and give the entity to the
 * destination. The step's settings are property fields bound by name before execution, and the
 * load methods map old property names and values onto them. Defining TRACE keeps the
 * System.Diagnostics.Trace calls compiled in.
 */
#define TRACE

using System;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tokens;
using Csv;
using Engine;

namespace Steps
{
	/// <summary>
	/// Represents a step command that transfers an entity to another location.
	/// </summary>
	internal class TransferStep2 : DefinitionBase<TransferStep>
	{
        /// <summary>
        /// Step settings, each assigned in BindToPropertyInstances and read elsewhere only through
        /// the Get accessors below; a field stays null until binding has run.
        /// </summary>
        EnumPropertyItem _EntityType;
        ObjectReferenceProperty _EntityObject;
        EnumPropertyItem _FromType;
        EnumPropertyItem _ToType;
        NodeNameProperty _NodeName;
        ExternalNodeProperty _ExternalNodeName;
        ObjectReferenceProperty _StationName;
        ObjectReferenceProperty _ContainerName;
        ObjectNameProperty _FacilityName;
        EnumPropertyItem _OutboundLinkPreference;
        EnumPropertyItem _OutboundLinkRule;
        LinkNameProperty _OutboundLinkName;
        ObjectReferenceProperty _FlowRegulatorName;
        ObjectReferenceProperty _PathPlannerName;
        /// <summary>
        /// Forwarded only to link selection from preferences in DispatchFromNode.
        /// </summary>
        ExpressionProperty _RandomNumberStream;
        EnumPropertyItem _FailIfBlocked;
        EnumPropertyItem _TokenWaitAction;

        #region Constructors

        /// <summary>
        /// Constructs an instance of <see cref="TransferStep2"/>.
        /// </summary>
        /// <param name="name">Name of the step.</param>
        /// <param name="context">Model context this step belongs to.</param>
		public TransferStep2(string name, ModelContext context) : base(name, context)
		{
		}

        #endregion

        #region Property instance binding
        protected override void BindToPropertyInstances()
	    {
            // Each field is set from propertyGroup.A with a predicate on the property's Name and
            // RuleOrigin.Cod; the `as` cast leaves the field null when the result is null or of
            // another type, and its accessor then returns null.
            this._EntityType = propertyGroup.A(p => p.Name == "EntityType", RuleOrigin.Cod) as EnumPropertyItem;
            this._EntityObject = propertyGroup.A(p => p.Name == "EntityObject", RuleOrigin.Cod) as ObjectReferenceProperty;
            this._FromType = propertyGroup.A(p => p.Name == "FromType", RuleOrigin.Cod) as EnumPropertyItem;
            this._ToType = propertyGroup.A(p => p.Name == "ToType", RuleOrigin.Cod) as EnumPropertyItem;
            this._NodeName = propertyGroup.A(p => p.Name == "NodeName", RuleOrigin.Cod) as NodeNameProperty;
            this._ExternalNodeName = propertyGroup.A(p => p.Name == "ExternalNodeName", RuleOrigin.Cod) as ExternalNodeProperty;
            this._StationName = propertyGroup.A(p => p.Name == "StationName", RuleOrigin.Cod) as ObjectReferenceProperty;
            this._ContainerName = propertyGroup.A(p => p.Name == "ContainerName", RuleOrigin.Cod) as ObjectReferenceProperty;
            this._FacilityName = propertyGroup.A(p => p.Name == "FacilityName", RuleOrigin.Cod) as ObjectNameProperty;
            this._OutboundLinkPreference = propertyGroup.A(p => p.Name == "OutboundLinkPreference", RuleOrigin.Cod) as EnumPropertyItem;
            this._OutboundLinkRule = propertyGroup.A(p => p.Name == "OutboundLinkRule", RuleOrigin.Cod) as EnumPropertyItem;
            this._OutboundLinkName = propertyGroup.A(p => p.Name == "OutboundLinkName", RuleOrigin.Cod) as LinkNameProperty;
            this._FlowRegulatorName = propertyGroup.A(p => p.Name == "FlowRegulatorName", RuleOrigin.Cod) as ObjectReferenceProperty;
            this._PathPlannerName = propertyGroup.A(p => p.Name == "PathPlannerName", RuleOrigin.Cod) as ObjectReferenceProperty;
            this._RandomNumberStream = propertyGroup.A(p => p.Name == "RandomNumberStream", RuleOrigin.Cod) as ExpressionProperty;
            this._FailIfBlocked = propertyGroup.A(p => p.Name == "FailIfBlocked", RuleOrigin.Cod) as EnumPropertyItem;
            this._TokenWaitAction = propertyGroup.A(p => p.Name == "TokenWaitAction", RuleOrigin.Cod) as EnumPropertyItem;

			// The base binding runs last, after all seventeen fields here have been assigned.
			base.BindToPropertyInstances();
		}

        // Individual property instance accessors
        public EnumPropertyItem GetEntityType() 
        {
            // Each accessor returns its field as bound; execution and loading always go through
            // these accessors rather than the fields.
            return this._EntityType;
        }

        public ObjectReferenceProperty GetEntityObject() 
        {
            // Read together with GetEntityType by ElementResolver in Execute to find the entity
            // the step moves.
            return this._EntityObject;
        }

        public EnumPropertyItem GetFromType() 
        {
            // Besides giving the source type, this item is the property that DoRuntimeValidations
            // reports location errors against, and its Name appears in the mismatch message.
            return this._FromType;
        }

        public EnumPropertyItem GetToType() 
        {
            // Evaluated once per Execute; each TransferFrom method branches on its value.
            return this._ToType;
        }

        public NodeNameProperty GetNodeName() 
        {
            // Read only when the target type is Node and the source is not EndOfLink, which picks
            // its node from the link instead.
            return this._NodeName;
        }

        public ExternalNodeProperty GetExternalNodeName() 
        {
            // Read for ParentExternalNode targets, both as the node to resolve and, at the root
            // with A(...) equal to 1, as the name traced before the alternate exit.
            return this._ExternalNodeName;
        }

        public ObjectReferenceProperty GetStationName() 
        {
            // Resolved in TransferToStation; a redirect on the resolved station can replace it or
            // turn the move into a node transfer.
            return this._StationName;
        }

        public ObjectReferenceProperty GetContainerName() 
        {
            // Resolved in TransferToContainer; a null result sends the token out by PrimaryExit.A
            // with no move.
            return this._ContainerName;
        }

        public ObjectNameProperty GetFacilityName() 
        {
            // When its A(...) evaluates to 1, TransferToFreeSpace resolves it as the target;
            // otherwise the step's parent object or that object's facility is used.
            return this._FacilityName;
        }

        public EnumPropertyItem GetOutboundLinkPreference() 
        {
            // A value of LinkSelectionPreference.Default makes DispatchFromNode ignore this item,
            // the rule, the link name and the stream, and build the selection from the node and
            // destination instead.
            return this._OutboundLinkPreference;
        }

        public EnumPropertyItem GetOutboundLinkRule() 
        {
            // Passed only to CreateSelectionFromPreferences, so it matters only when the
            // preference is not Default.
            return this._OutboundLinkRule;
        }

        public LinkNameProperty GetOutboundLinkName() 
        {
            // Also the property that a blocked specific link is reported against in
            // DispatchFromNode.
            return this._OutboundLinkName;
        }

        public ObjectReferenceProperty GetFlowRegulatorName() 
        {
            // Resolved by container, associated-object and outbound-link transfers; a non-null
            // regulator changes how the entity leaves its location and which object completes the
            // move.
            return this._FlowRegulatorName;
        }

        public ObjectReferenceProperty GetPathPlannerName() 
        {
            // Consulted only in DispatchFromNode, and only when no regulator resolves there.
            return this._PathPlannerName;
        }

        public ExpressionProperty GetRandomNumberStream() 
        {
            // Forwarded only to CreateSelectionFromPreferences.
            return this._RandomNumberStream;
        }

        public EnumPropertyItem GetFailIfBlocked() 
        {
            // Every IsBlockedBy check returns false unless this evaluates above zero; IsLinkFull
            // does not read it. DoVersionUpgrade rewrites some of its older stored values.
            return this._FailIfBlocked;
        }

        public EnumPropertyItem GetTokenWaitAction() 
        {
            // Evaluated on each ApplyTokenWaitAction call; LoadOldDefaultValuesForLoadFrom fills
            // its value when p.L() is below 28.
            return this._TokenWaitAction;
        }
        #endregion

        #region Old property loading and instance binding

        /// <inheritdoc/>
        public override PropertyInstance GetPropertyForLoad(string name, LoadContext p)
        {
            // Old property names map to current items by thresholds on p.L(): "BlockedAction"
            // below 26 and "FailConditionType" below 30 both load into FailIfBlocked, and below 78
            // "ObjectType" and "RegulatorName" load into EntityType and FlowRegulatorName. Any
            // other name or larger value falls through to the base. Example: with p.L() at 27,
            // "BlockedAction" passes none of the tests and goes to the base, while
            // "FailConditionType" still maps to FailIfBlocked.
            if (p.L() < 26 && NameComparer.a(name, "BlockedAction"))
            {
                return this.GetFailIfBlocked();
            }
            else if (p.L() < 30 && NameComparer.a(name, "FailConditionType"))
            {
                return this.GetFailIfBlocked();
            }
            else if (p.L() < 78)
            {
                // Reached for any p.L() below 78, including values below 26 or 30 whose name
                // matched neither earlier test.
                if (NameComparer.a(name, "ObjectType"))
                {
                    return this.GetEntityType();
                }
                else if (NameComparer.a(name, "RegulatorName"))
                {
                    return this.GetFlowRegulatorName();
                }
            }
            // Names with no mapping here, and all names at p.L() of 78 or more, are left to the
            // base lookup.
            return base.GetPropertyForLoad(name, p);
        }

        /// <inheritdoc/>
        public override void DoVersionUpgrade(LoadContext p)
        {
            // The three branches are exclusive: below 26 the value "FAIL" is converted, from 26 to
            // 29 "TRANSFERBLOCKED" is converted, and only from 30 upward does the base upgrade
            // run. Example: p.L() of 26 skips the first test, converts a "TRANSFERBLOCKED" value
            // and does not call base.DoVersionUpgrade.
            if (p.L() < 26)
            {
                try
                {
                    // The comparison ignores case, so "fail" matches too; any other value, null
                    // included, leaves HXJ as it was.
                    if (String.Equals(GetFailIfBlocked().HXF, "FAIL", StringComparison.OrdinalIgnoreCase))
                        GetFailIfBlocked().HXJ = "True";
                }
                catch (Exception ex)
                {
                    // A failure in the conversion is only written to the trace, so loading carries
                    // on past this step.
                    System.Diagnostics.Trace.TraceError("Exception doing version upgrade for transfer step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }
            else if (p.L() < 30)
            {
                try
                {
                    // Same rule as the older branch, but for the value "TRANSFERBLOCKED".
                    if (String.Equals(GetFailIfBlocked().HXF, "TRANSFERBLOCKED", StringComparison.OrdinalIgnoreCase))
                        GetFailIfBlocked().HXJ = "True";
                }
                catch (Exception ex)
                {
                    // As in the older branch, the exception is traced and not rethrown.
                    System.Diagnostics.Trace.TraceError("Exception doing version upgrade for transfer step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }
            else
            {
                base.DoVersionUpgrade(p);
            }
        }

        /// <inheritdoc/>
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext p)
        {
            // Older model files didn't save their TransferTokenWaitAction.
            if(p.L() < 28)
                GetTokenWaitAction().HXJ = Dorvetec.DorvetecEnums.TransferTokenWaitAction.WaitUntilTransferring.ToString();

            // The base defaults are loaded after this one, for any p.L().
            base.LoadOldDefaultValuesForLoadFrom(p);
        }
        #endregion

        #region Execution

        /// <inheritdoc/>
        public override void Execute(TokenRunSpace exc)
        {
            // With no resolved entity, nothing moves and the token leaves by PrimaryExit.A at the
            // end of the method.
            TravelingEntity j = ElementResolver.ResolveElementFromObject<TravelingEntity>(exc, this.GetEntityType(), this.GetEntityObject(), false, false);
            if (j != null)
            {
                // The source type is evaluated against the token's parent object run space, so an
                // expression can give a different value on each call.
                Dorvetec.DorvetecEnums.TransferFromType fromType = (Dorvetec.DorvetecEnums.TransferFromType)this.GetFromType().GetEnumValue(exc, exc.ParentObjectRunSpace2);
                // "Current location" is mapped to a concrete source type. A location with no case
                // here (for example the end of a link) keeps the value Any,
                // matches no case in the later dispatch, and nothing moves.
                if(fromType == Dorvetec.DorvetecEnums.TransferFromType.Any)
                {
                    // Resolve the current location
                    switch (j.CurrentLocationType)
                    {
                        case Dorvetec.EntityLocationType.FreeSpace:
                            fromType = Dorvetec.DorvetecEnums.TransferFromType.FreeSpace;
                            break;

                        case Dorvetec.EntityLocationType.Station:
                            fromType = Dorvetec.DorvetecEnums.TransferFromType.CurrentStation;
                            break;

                        case Dorvetec.EntityLocationType.Container:
                            fromType = Dorvetec.DorvetecEnums.TransferFromType.CurrentContainer;
                            break;

                        case Dorvetec.EntityLocationType.Node:
                            fromType = Dorvetec.DorvetecEnums.TransferFromType.CurrentNode;
                            break;
                    }
                }

                // Runs after the Any mapping so the checks see the concrete source type; Execute
                // does not look at any result from it before continuing.
                this.DoRuntimeValidations(fromType, j, exc);

                // Evaluated after validation, against the same parent object run space as the
                // source type.
                Dorvetec.DorvetecEnums.TransferToType toType = (Dorvetec.DorvetecEnums.TransferToType)this.GetToType().GetEnumValue(exc, exc.ParentObjectRunSpace2);
                // Only free space, station and container sources are restricted: they may not go
                // to AssociatedObject or OutboundLink. The code below does not branch on this
                // result, and the TransferFrom methods for those sources have no case for those
                // targets.
                if(!this.AreFromAndToTypesValid(fromType, toType))
                {
                    // The report names the entity and both type values.
                    ErrorReporter.Report(exc, string.Format(ResourceStrings.Nd(), j.HierarchicalName, fromType, toType));
                }

                // Example: a station-to-node transfer calls D() here; a node-to-outbound-link
                // transfer skips it, and DispatchFromNode calls D() on that path only when a
                // regulator resolves; an end-of-link source skips it for every target.
                if (j.TraversalHandler != null)
                {
                    if (fromType != Dorvetec.DorvetecEnums.TransferFromType.CurrentNode ||
                        toType != Dorvetec.DorvetecEnums.TransferToType.OutboundLink)
                    {
                        if (fromType != Dorvetec.DorvetecEnums.TransferFromType.EndOfLink)
                        {
                            j.TraversalHandler.D();
                        }
                    }
                }

                // A source type with no case here, such as an Any that stayed unmapped, makes the
                // step return with no exit taken.
                switch (fromType)
                {
                    case Dorvetec.DorvetecEnums.TransferFromType.FreeSpace:
                        this.TransferFromFreeSpace(toType, exc, j);
                        break;

                    case Dorvetec.DorvetecEnums.TransferFromType.CurrentStation:
                        this.TransferFromStation(toType, exc, j);
                        break;

                    case Dorvetec.DorvetecEnums.TransferFromType.EndOfLink:
                        this.TransferFromEndOfLink(exc, j);
                        break;

                    case Dorvetec.DorvetecEnums.TransferFromType.CurrentNode:
                        this.TransferFromNode(toType, exc, j);
                        break;

                    case Dorvetec.DorvetecEnums.TransferFromType.CurrentContainer:
                        this.TransferFromContainer(toType, exc, j);
                        break;
                }

                // The chosen transfer method takes the exits; Execute adds none of its own after
                // it.
                return;
            }

            // Reached only when the entity did not resolve.
            PrimaryExit.A(exc, false);
        }

        #region Runtime Validations

        private void DoRuntimeValidations(Dorvetec.DorvetecEnums.TransferFromType fromType, TravelingEntity movable, TokenRunSpace exc)
        {
            // LocationState() has to be 0 before a transfer; any other value is reported with its
            // number and the location-type check below is skipped.
            if (movable.LocationState() != 0)
            {
                ErrorReporter.Report(exc, this.GetFromType(), string.Format(ResourceStrings.Ne(), movable.HierarchicalName, movable.LocationState()));
                return;
            }

            // Starts at None, so a source type without a case below is compared against None.
            // Example: an entity at the end of a link with FromType Any keeps Any, expects None,
            // and its EndOfLink location gives the mismatch report.
            Dorvetec.EntityLocationType expectedLocationType = Dorvetec.EntityLocationType.None;
            switch (fromType)
            {
                case Dorvetec.DorvetecEnums.TransferFromType.FreeSpace:
                    expectedLocationType = Dorvetec.EntityLocationType.FreeSpace;
                    break;

                case Dorvetec.DorvetecEnums.TransferFromType.CurrentStation:
                    expectedLocationType = Dorvetec.EntityLocationType.Station;
                    break;

                case Dorvetec.DorvetecEnums.TransferFromType.EndOfLink:
                    expectedLocationType = Dorvetec.EntityLocationType.EndOfLink;
                    break;

                case Dorvetec.DorvetecEnums.TransferFromType.CurrentNode:
                    expectedLocationType = Dorvetec.EntityLocationType.Node;
                    break;

                case Dorvetec.DorvetecEnums.TransferFromType.CurrentContainer:
                    expectedLocationType = Dorvetec.EntityLocationType.Container;
                    break;
            }
            // The message uses the entity's own location description and the FromType property's
            // name.
            if (movable.CurrentLocationType != expectedLocationType)
            {
                ErrorReporter.Report(exc, this.GetFromType(), string.Format(ResourceStrings.NF(), movable.HierarchicalName,
                    movable.CurrentLocationDescriptionString, this.GetFromType().Name));
            }
        }

        /// <summary>
        /// Only FreeSpace, CurrentStation and CurrentContainer sources carry a restriction;
        /// CurrentNode, EndOfLink and any other value accept every target type.
        /// </summary>
        private bool AreFromAndToTypesValid(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType)
        {
            switch (fromType)
            {
                case Dorvetec.DorvetecEnums.TransferFromType.FreeSpace:
                case Dorvetec.DorvetecEnums.TransferFromType.CurrentStation:
                case Dorvetec.DorvetecEnums.TransferFromType.CurrentContainer:
                    if (toType == Dorvetec.DorvetecEnums.TransferToType.AssociatedObject ||
                        toType == Dorvetec.DorvetecEnums.TransferToType.OutboundLink)
                    {
                        return false;
                    }
                    break;
            }
            
            return true;
        }
        #endregion

        /// <summary>
        /// Transfers an entity out of free space.
        /// </summary>
        /// <param name="toType">Type of location to transfer to.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="itemToTransfer">Item to transfer.</param>
        private void TransferFromFreeSpace(Dorvetec.DorvetecEnums.TransferToType toType, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            // Targets not listed, such as AssociatedObject or OutboundLink, match no case, so the
            // method returns with no exit taken.
            switch (toType)
            {
                case Dorvetec.DorvetecEnums.TransferToType.Station:
                    TransferToStation(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.Node:
                    TransferToNode(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, Dorvetec.DorvetecEnums.TransferToType.Node, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode:
                    TransferToNode(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.FreeSpace:
                    TransferToFreeSpace(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.Container:
                    TransferToContainer(Dorvetec.DorvetecEnums.TransferFromType.FreeSpace, exc, itemToTransfer);
                    break;
            }
        }

        /// <summary>
        /// Transfers an entity out of a station.
        /// </summary>
        /// <param name="toType">Type of location to transfer to.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="itemToTransfer">Item to transfer.</param>
        private void TransferFromStation(Dorvetec.DorvetecEnums.TransferToType toType, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            // Same table as free space, with CurrentStation passed as the source so that leaving
            // also runs the station call in LeaveCurrentLocation.
            switch (toType)
            {
                case Dorvetec.DorvetecEnums.TransferToType.Station:
                    TransferToStation(Dorvetec.DorvetecEnums.TransferFromType.CurrentStation, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.Node:
                    TransferToNode(Dorvetec.DorvetecEnums.TransferFromType.CurrentStation, Dorvetec.DorvetecEnums.TransferToType.Node, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode:
                    TransferToNode(Dorvetec.DorvetecEnums.TransferFromType.CurrentStation, Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.FreeSpace:
                    TransferToFreeSpace(Dorvetec.DorvetecEnums.TransferFromType.CurrentStation, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.Container:
                    TransferToContainer(Dorvetec.DorvetecEnums.TransferFromType.CurrentStation, exc, itemToTransfer);
                    break;
            }
        }

        /// <summary>
        /// Transfers an entity out of its current node.
        /// </summary>
        /// <param name="toType">Type of location to transfer to.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="itemToTransfer">Item to transfer.</param>
        private void TransferFromNode(Dorvetec.DorvetecEnums.TransferToType toType, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            // Node sources have the widest table: they alone have OutboundLink and
            // AssociatedObject cases, and a free-space target first applies the node's outbound
            // travel mode.
            switch (toType)
            {
                case Dorvetec.DorvetecEnums.TransferToType.Station:
                    TransferToStation(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.FreeSpace:
                    // Applied before the test below so it sees any value ApplyOutboundTravelMode
                    // has just written. Example: a travel mode with integer value 2 sets
                    // ReleaseChildrenOnRun to 1; with a non-null RaiseInitialized() the entity
                    // then stays at the node and the token takes the alternate exit.
                    ApplyOutboundTravelMode(exc, itemToTransfer);
                    if (itemToTransfer.RaiseInitialized() != null && itemToTransfer.ReleaseChildrenOnRun().GetIntegerValue() == 1)
                    {
                        // Trace text is built only while exc.TraceFlag is set; this holds for
                        // every trace in the class.
                        if (exc.TraceFlag)
                        {
                            string partialTraceMessage = string.Format(ResourceStrings.avG(), itemToTransfer.HierarchicalName, itemToTransfer.CurrentLocationDescriptionString);
                            exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                        }
                        AlternateExit.A(exc, false);
                        return;
                    }
                    // Reached only when the test above fails, so the move goes ahead with
                    // CurrentNode as the source.
                    TransferToFreeSpace(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.Node:
                    TransferToNode(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, Dorvetec.DorvetecEnums.TransferToType.Node, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode:
                    TransferToNode(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.Container:
                    TransferToContainer(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.OutboundLink:
                    // DispatchFromNode is internal, so code elsewhere in the assembly can also
                    // start an outbound-link transfer through it.
                    DispatchFromNode(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.AssociatedObject:
                    // The associated object is taken from the entity's outgoing node, not from a
                    // step property.
                    TransferToAssociatedObject(exc, itemToTransfer);
                    break;
            }
        }

        /// <summary>
        /// Transfers an entity from the end of its link onto the node at that end.
        /// </summary>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="itemToTransfer">Item to transfer.</param>
        private void TransferFromEndOfLink(TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            // toType is ignored here: the target is always the node at the far end of the link,
            // passed as a Node target.
            TransferToNode(Dorvetec.DorvetecEnums.TransferFromType.EndOfLink, Dorvetec.DorvetecEnums.TransferToType.Node, exc, itemToTransfer);
        }

        /// <summary>
        /// Transfers the movable from the container.
        /// </summary>
        /// <param name="toType">To type of transfer step.</param>
        /// <param name="exc">Execution context.</param>
        /// <param name="itemToTransfer">Item to move.</param>
        private void TransferFromContainer(Dorvetec.DorvetecEnums.TransferToType toType, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            // Same table as free space and station, with CurrentContainer as the source.
            switch (toType)
            {
                case Dorvetec.DorvetecEnums.TransferToType.Station:
                    TransferToStation(Dorvetec.DorvetecEnums.TransferFromType.CurrentContainer, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.Node:
                    TransferToNode(Dorvetec.DorvetecEnums.TransferFromType.CurrentContainer, Dorvetec.DorvetecEnums.TransferToType.Node, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode:
                    TransferToNode(Dorvetec.DorvetecEnums.TransferFromType.CurrentContainer, Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.FreeSpace:
                    TransferToFreeSpace(Dorvetec.DorvetecEnums.TransferFromType.CurrentContainer, exc, itemToTransfer);
                    break;

                case Dorvetec.DorvetecEnums.TransferToType.Container:
                    TransferToContainer(Dorvetec.DorvetecEnums.TransferFromType.CurrentContainer, exc, itemToTransfer);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Moves the entity off its current location.
        /// </summary>
        /// <param name="fromType">From location type acting as a move off of that location.</param>
        /// <param name="entity">Entity performing move.</param>
        /// <param name="exc">Execution context for this command.</param>
        private void LeaveCurrentLocation(Dorvetec.DorvetecEnums.TransferFromType fromType, TravelingEntity entity, TokenRunSpace exc)
        {
            // Overload for moves that do not go through a flow regulator; it passes false.
            this.LeaveCurrentLocation(fromType, entity, exc, false);
        }

        /// <summary>
        /// Moves the entity off its current location.
        /// </summary>
        /// <param name="fromType">From location type acting as a move off of that location.</param>
        /// <param name="entity">Entity performing move.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="throughRegulator">Whether the entity leaves through a flow regulator.</param>
        private void LeaveCurrentLocation(Dorvetec.DorvetecEnums.TransferFromType fromType, TravelingEntity entity, TokenRunSpace exc, bool throughRegulator)
        {
            // The entity leaves first; only a CurrentStation source adds the call on the entity's
            // CurrentStation(), and it runs after entity.LeaveCurrentLocation.
            entity.LeaveCurrentLocation(exc, throughRegulator, false);
            if (fromType == Dorvetec.DorvetecEnums.TransferFromType.CurrentStation)
            {
                entity.CurrentStation().b(entity);
            }
        }

        /// <summary>
        /// Transfers the entity into the free space of a facility.
        /// </summary>
        /// <param name="fromType">From location type acting as a move off of that location.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity performing move.</param>
        private void TransferToFreeSpace(Dorvetec.DorvetecEnums.TransferFromType fromType, TokenRunSpace exc, TravelingEntity entity)
        {
            ObjectRunSpace transferToLocation;
            // An A(...) result of exactly 1 selects the named facility; any other result uses the
            // step's parent object when it supports a facility view, otherwise that parent's
            // CurrentFacilityRunSpace.
            if (((PropertyInstance)this.GetFacilityName()).A(exc, exc.ParentObjectRunSpace2) == 1d)
            {
                transferToLocation = ElementResolver.ResolveSpecificElement<ObjectRunSpace>(exc, this.GetFacilityName(), false, false);
                if (!transferToLocation.GetSupportsFacilityView())
                {
                    // The report names the entity, the resolved object and that object's
                    // definition name.
                    ErrorReporter.Report(exc, this.GetFacilityName(), string.Format(ResourceStrings.NG(), entity.HierarchicalName,
                        transferToLocation.HierarchicalName, transferToLocation.MyElementInstance.definition.Name));
                }
            }
            else
            {
                transferToLocation = exc.ParentObjectRunSpace2.GetSupportsFacilityView() ? exc.ParentObjectRunSpace2 : exc.ParentObjectRunSpace2.CurrentFacilityRunSpace;
            }

            Location2 travelEndpoint;
            // Only a free-space source already in the target facility counts as no move; a
            // free-space entity in another facility is moved.
            if (fromType == Dorvetec.DorvetecEnums.TransferFromType.FreeSpace && 
                entity.CurrentFacilityRunSpace == transferToLocation)
            {
                // Already in the free space of that facility
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avD(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, transferToLocation.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }

                // Neither the location nor the wait action is touched in this case; the token just
                // leaves by PrimaryExit.A.
                PrimaryExit.A(exc, false);
                return;
            }

            // The travel endpoint is the logical-location object's own Location when that object
            // is in the target facility; otherwise Location2.bif is used.
            ObjectRunSpace executionLocEntity = entity.ObjectUsedAsMyLogicalLocation;
            if (executionLocEntity.CurrentFacilityRunSpace == transferToLocation)
            {
                travelEndpoint = executionLocEntity.Location;
            }
            else
            {
                travelEndpoint = Location2.bif;
            }

            // The transitional state is set before leaving and set back to None only after the new
            // location is in place.
            entity.SetLocationState(Dorvetec.EntityLocationTransitionState.TransferringToFreeSpace);

            if (exc.TraceFlag)
            {
                string partialTraceMessage = string.Format(ResourceStrings.ava(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, transferToLocation.HierarchicalName);
                exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
            }
            // The entity leaves and the wait action is applied before it is removed from the old
            // location and placed in the facility.
            this.LeaveCurrentLocation(fromType, entity, exc);
            this.ApplyTokenWaitAction(exc, entity);

            // Remove the entity from the previous location
            entity.GetRunSpaceContext().A((ObjectRunSpace)entity);
            // Taken off the network after the removal call above, with the entity still holding
            // its old station and container references for the calls that follow.
            entity.LeaveNetwork();

            // An entity on the agent population free list returns here, before its station and
            // container calls, its new location and the reset of its location state.
            if (entity.IsAgentPopulationMemberOnFreeList)
            {
                return;
            }

            // The null-conditional calls run only when the entity still reports a station or a
            // container.
            entity.CurrentStation()?.a(entity);
            entity.CurrentContainer()?.A(entity);

            // Set the entity's new location
            entity.SetNewLocation(transferToLocation, Dorvetec.EntityLocationType.FreeSpace, travelEndpoint);

            // Runs after SetNewLocation, so it sees the entity already in free space.
            entity.GetHierarchicalDisplayName().A((ObjectRunSpace)entity);
            // State goes back to None only after the new location is set; link movement flags are
            // cleared next and EnterFreeSpace runs last.
            entity.SetLocationState(Dorvetec.EntityLocationTransitionState.None);
            entity.ClearLinkMovementFlags();
            entity.EnterFreeSpace();
        }

        /// <summary>
        /// Resolves the node to transfer to and moves the entity there.
        /// </summary>
        /// <param name="fromType">From location type acting as a move off of that location.</param>
        /// <param name="toType">Type of transfer to transfer to.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity performing move.</param>
        private void TransferToNode(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, TokenRunSpace exc, TravelingEntity entity)
        {
            TransferNode loc = null;
            // End-of-link moves ignore the node properties: the far node follows the traffic
            // direction of entity.bj(). Example: Forward gives EndNode(); Reverse or any other
            // value gives StartNode().
            if (fromType == Dorvetec.DorvetecEnums.TransferFromType.EndOfLink)
            {
                if(entity.bj().CurrentTrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Forward)
                    loc = entity.bj().EndNode();
                else
                    loc = entity.bj().StartNode();
            }
            else
            {
                switch (toType)
                {
                    case Dorvetec.DorvetecEnums.TransferToType.Node:
                        loc = ElementResolver.ResolveSpecificElement<TransferNode>(exc, this.GetNodeName(), false, false);
                        break;

                    case Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode:
                        // When the parent is the root and ExternalNodeName's A(...) is 1, the step
                        // traces that name and takes the alternate exit without resolving a node.
                        if (((ElementRunSpace)exc.ParentObjectRunSpace2).IsRoot() && this.GetExternalNodeName().A(exc, exc.ParentObjectRunSpace2) == 1d)
                        {
                            if (exc.TraceFlag)
                            {
                                string partialTraceMessage = string.Format(ResourceStrings.avl(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, this.GetExternalNodeName().e(exc, exc.ParentObjectRunSpace2));
                                exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                            }
                            AlternateExit.A(exc, false);
                            return;
                        }
                        loc = ElementResolver.ResolveSpecificElement<TransferNode>(exc, this.GetExternalNodeName(), false, false);
                        break;

                    // Callers in this class pass only Node or ParentExternalNode, so this return,
                    // which takes no exit, is not reached from them.
                    default:
                        return;
                }
            }

            // A node that does not resolve sends the token out by PrimaryExit.A with the entity
            // unmoved.
            if (loc == null)
            {
                PrimaryExit.A(exc, false);
            }
            else
            {
                this.TransferToNode(fromType, toType, exc, entity, loc);
            }
        }

        /// <summary>
        /// Moves the entity onto the given node.
        /// </summary>
        /// <param name="fromType">From location type acting as a move off of that location.</param>
        /// <param name="toType">Type of transfer to transfer to.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity performing move.</param>
        /// <param name="loc">Node to move to.</param>
        private void TransferToNode(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, TokenRunSpace exc, TravelingEntity entity, TransferNode loc)
        {
            // The entry constraint is tested only for ParentExternalNode targets, including
            // redirects from TransferToStation; plain Node targets skip it.
            if (toType == Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode && !entity.CanEnterObject(loc.IsTracked().A()))
            {
                // Entry constraint for the entity failed.
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avP(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, loc.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);

                    // When the node's IsTracked().A().GetHierarchicalDisplayName() equals
                    // TransferConstraintsType.Default, the message names the entity's definition;
                    // otherwise it shows the value from
                    // IsReportable().ResourceIdleCostRateProperty().
                    if (loc.IsTracked().A().GetHierarchicalDisplayName() == Dorvetec.DorvetecEnums.TransferConstraintsType.Default)
                    {
                        partialTraceMessage = string.Format(ResourceStrings.aVw(), entity.Definition.Name);
                    }
                    else
                    {
                        partialTraceMessage = string.Format(ResourceStrings.aVv(), loc.IsTracked().A().IsReportable().ResourceIdleCostRateProperty().e(exc, exc.ParentObjectRunSpace2));
                    }
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                    partialTraceMessage = string.Format(ResourceStrings.avL(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, loc.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }
                AlternateExit.A(exc, false);
                return;
            }

            // Blocking is tested before the entity leaves, so a blocked transfer leaves it where
            // it was.
            if (this.IsBlockedByNode(loc, exc, entity))
            {
                AlternateExit.A(exc, false);
                return;
            }

            // An end-of-link entity is taken off its link before the enqueue test, so it is off
            // the link even when EnqueueEntity then returns true.
            if (fromType == Dorvetec.DorvetecEnums.TransferFromType.EndOfLink)
            {
                entity.TakeOffLink(entity.bj());
            }

            // A true result ends the method before the entity leaves its location, with no exit
            // taken here.
            if (loc.EnqueueEntity(exc))
            {
                return;
            }

            // Leave, wait action and acceptance follow in that order once every test has passed.
            this.LeaveCurrentLocation(fromType, entity, exc);
            this.ApplyTokenWaitAction(exc, entity);

            // The node receives the entity only after it has left its old location.
            loc.AcceptEntity(entity, exc);
        }

        /// <summary>
        /// Transfers the entity into a station.
        /// </summary>
        /// <param name="fromType">From location type acting as a move off of that location.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity performing move.</param>
        private void TransferToStation(Dorvetec.DorvetecEnums.TransferFromType fromType, TokenRunSpace exc, TravelingEntity entity)
        {
            // A station that does not resolve sends the token out by PrimaryExit.A with no move.
            Station2 stationObject = ElementResolver.ResolveSpecificElement<Station2>(exc, this.GetStationName(), false, false);
            if (stationObject == null)
            {
                PrimaryExit.A(exc, false);
                return;
            }

            // A balking entity is not moved: it gets the wait action and is registered at the
            // station without leaving its location.
            if (stationObject.ShouldBalk(exc, entity))
            {
                this.ApplyTokenWaitAction(exc, entity);
                stationObject.RegisterEntry(entity);
                return;
            }

            // The redirect is read once, from the first station; a station redirect replaces the
            // target, and a parent-external-node redirect continues as a node transfer with its
            // entry check. ShouldBalk was tested on the first station only.
            StationRedirect g = stationObject.GetHierarchicalNameWithDisplay();
            if (g.LocationType == Dorvetec.DorvetecEnums.StationRedirectLocationType.Station)
            {
                stationObject = g.StationTarget;
            }
            else if (g.LocationType == Dorvetec.DorvetecEnums.StationRedirectLocationType.ParentExternalNode)
            {
                this.TransferToNode(fromType, Dorvetec.DorvetecEnums.TransferToType.ParentExternalNode, exc, entity, g.FacilityTarget);
                return;
            }

            // A station whose ParentObjectRunSpace2 has IsAgentPopulationStaticParent set is
            // reported with the entity, station and parent names.
            if (stationObject.ParentObjectRunSpace2 != null && stationObject.ParentObjectRunSpace2.IsAgentPopulationStaticParent)
            {
                ErrorReporter.Report(exc, this.GetStationName(), string.Format(ResourceStrings.Nf(), entity.HierarchicalName,
                    stationObject.HierarchicalName, stationObject.ParentObjectRunSpace2.HierarchicalName));
            }

            // A blocked entity is registered at the station before the alternate exit, as in the
            // balk case, and does not leave its location.
            if(this.IsBlockedByStation(stationObject, exc, entity))
            {
                stationObject.RegisterEntry(entity);
                AlternateExit.A(exc, false);
                return;
            }

            // Move off the location
            this.LeaveCurrentLocation(fromType, entity, exc);
            this.ApplyTokenWaitAction(exc, entity);

            // The station that receives the entity may be the redirect target rather than the one
            // named by StationName.
            stationObject.AcceptEntity(entity, exc);
        }

        /// <summary>
        /// Transfers the entity into a container, optionally through a flow regulator.
        /// </summary>
        /// <param name="fromType">From location type acting as a move off of that location.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity performing move.</param>
        private void TransferToContainer(Dorvetec.DorvetecEnums.TransferFromType fromType, TokenRunSpace exc, TravelingEntity entity)
        {
            // A container that does not resolve sends the token out by PrimaryExit.A with no move.
            ContainerRunSpace container = ElementResolver.ResolveSpecificElement<ContainerRunSpace>(exc, this.GetContainerName(), false, false);
            if (container == null)
            {
                PrimaryExit.A(exc, false);
                return;
            }
            // Same static-parent report as for stations, naming the entity, container and parent.
            if (container.ParentObjectRunSpace2 != null && container.ParentObjectRunSpace2.IsAgentPopulationStaticParent)
            {
                ErrorReporter.Report(exc, this.GetContainerName(), string.Format(ResourceStrings.NE(), entity.HierarchicalName,
                    container.HierarchicalName, container.ParentObjectRunSpace2.HierarchicalName));
            }
            // FlowRegulatorName is optional here; a null regulator means the container is entered
            // directly.
            RegulatorBlock regulator = ElementResolver.ResolveSpecificElement<RegulatorBlock>(exc, this.GetFlowRegulatorName(), false, false);

            // The container's acceptance test runs when there is no regulator or its
            // OutputYieldFactor is above 0. Example: a factor of 0.5 tests CanAccept, while a
            // factor of 0 skips the test, so the entity is never blocked here.
            if (regulator == null || regulator.OutputYieldFactor.GetValue() > 0d)
            {
                if (this.IsBlockedByContainer(container, exc, entity))
                {
                    AlternateExit.A(exc, false);
                    return;
                }
            }

            // Move off the current location
            this.LeaveCurrentLocation(fromType, entity, exc, regulator != null);
            // The wait action comes after leaving and before the regulator or container receives
            // the entity.
            this.ApplyTokenWaitAction(exc, entity);

            if (regulator != null)
            {
                // With a regulator the regulator completes the move into the container, and
                // container.Enter is not called.
                regulator.RequestTransfer(exc, entity, Dorvetec.DorvetecEnums.TransferToType.Container, container);
            }
            else
            {
                container.Enter(entity, exc);
            }
        }

        /// <summary>
        /// Sends an entity from its current node onto an outbound link.
        /// </summary>
        /// <param name="fromType">From location type.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="itemToTransfer">Item to transfer.</param>
        internal void DispatchFromNode(Dorvetec.DorvetecEnums.TransferFromType fromType, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            // Applied first so the two tests below see any value it writes.
            this.ApplyOutboundTravelMode(exc, itemToTransfer);

            // A ReleaseChildrenOnRun value of 0 stops the dispatch with a trace and the alternate
            // exit.
            if (itemToTransfer.ReleaseChildrenOnRun().GetIntegerValue() == 0)
            {
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avH(), itemToTransfer.HierarchicalName, itemToTransfer.CurrentLocationDescriptionString);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }
                AlternateExit.A(exc, false);
                return;
            }

            // A null RaiseInitialized() also stops the dispatch before any regulator or planner is
            // resolved.
            if (itemToTransfer.RaiseInitialized() == null)
            {
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avh(), itemToTransfer.HierarchicalName, itemToTransfer.CurrentLocationDescriptionString);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }

                AlternateExit.A(exc, false);
                return;
            }

            // Both are optional; each resolves to null when its property names nothing.
            RegulatorBlock regulator = ElementResolver.ResolveSpecificElement<RegulatorBlock>(exc, this.GetFlowRegulatorName(), false, false);
            PathPlannerRunSpace pathPlanner = ElementResolver.ResolveSpecificElement<PathPlannerRunSpace>(exc, this.GetPathPlannerName(), false, false);

            // `== true` makes a null planner or a false CanPlanPath fall through to link
            // selection, and a planner is used only when no regulator resolves. The link transfer
            // pool then takes the entity; no exit or wait action is applied here.
            if (regulator == null && pathPlanner?.CanPlanPath(exc, itemToTransfer) == true)
            {
                // The path planner handles the transfer
                ((ElementRunSpace)itemToTransfer).GetRunSpaceContext().GetLinkTransferPool().A(pathPlanner, exc, itemToTransfer);
                return;
            }

            // A destination node is passed to the link selection only while GetAutoClearDestination() is false.
            // Otherwise the selection runs as if there were no destination.
            TransferNode destinationNode = itemToTransfer.DestinationNode != null && !itemToTransfer.GetAutoClearDestination() ? itemToTransfer.DestinationNode : null;

            // Defaults used when no regulator resolves: one selected link, and EvenlyIfPossible,
            // which only the split path would read.
            Dorvetec.DorvetecEnums.NodeOutputFlowStrategy flowStrategy = Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SingleFlow;
            Dorvetec.DorvetecEnums.NodeSplitAllocationRule flowAllocationRule = Dorvetec.DorvetecEnums.NodeSplitAllocationRule.EvenlyIfPossible;

            if (regulator != null)
            {
                // With a regulator the node picks the flow strategy for this entity, and a
                // SplitFlow strategy also asks it for the allocation rule.
                flowStrategy = itemToTransfer.OutgoingNode.GetOutputFlowStrategy(itemToTransfer);
                if (flowStrategy == Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SplitFlow)
                {
                    flowAllocationRule = itemToTransfer.OutgoingNode.GetSplitAllocationRule(itemToTransfer);
                }

                // On the node-to-outbound-link path this is where D() runs; Execute skipped it for
                // that pair.
                itemToTransfer.TraversalHandler?.D();
            }

            // Single-link path: no regulator, or a regulator with SingleFlow; a regulator with any
            // other strategy takes the split path below.
            if (regulator == null || flowStrategy == Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SingleFlow)
            {
                LinkSelector.SelectionCriteria selectionUsed = LinkSelector.SelectionCriteria.Default;
                // A non-null link from TraversalHandler?.c() is used as it is: no selection runs
                // and selectionUsed stays Default, and the null-link branch below is not entered.
                LinkRuntime forcedLink = itemToTransfer.TraversalHandler?.c();
                LinkRuntime selectedLink;
                if (forcedLink != null)
                {
                    selectedLink = forcedLink;
                }
                else
                {
                    // The reason tells the selector whether the move is discrete or goes through a
                    // regulator.
                    LinkSelector.SelectionReason selectionReason = regulator == null ? LinkSelector.SelectionReason.DiscreteTransfer : LinkSelector.SelectionReason.FlowTransfer;
                    // Preference Default builds the selection from the entity, its outgoing node
                    // and the destination; any other preference builds it from the step's rule,
                    // link name and random number stream.
                    selectionUsed = (Dorvetec.DorvetecEnums.LinkSelectionPreference)this.GetOutboundLinkPreference().GetEnumValue(exc, exc.ParentObjectRunSpace2) == Dorvetec.DorvetecEnums.LinkSelectionPreference.Default ?
                        LinkSelector.CreateSelection(selectionReason, itemToTransfer, itemToTransfer.OutgoingNode, destinationNode) :
                        LinkSelector.CreateSelectionFromPreferences(selectionReason, exc, exc.ParentObjectRunSpace2, this.GetOutboundLinkPreference(), this.GetOutboundLinkRule(), this.GetOutboundLinkName(), this.GetRandomNumberStream(), destinationNode);

                    selectedLink = LinkSelector.SelectLink(itemToTransfer, itemToTransfer.OutgoingNode, selectionUsed);
                }

                if (selectedLink == null)
                {
                    // With a Specific preference and no SpecificLink, the token takes
                    // PrimaryExit.A; with a SpecificLink that SelectLink did not return, an error
                    // naming that link and RaiseInitialized() is reported.
                    if (selectionUsed.Preference == LinkSelector.SelectionPreference.Specific)
                    {
                        // They specified a specific link and it isn't available
                        if (selectionUsed.SpecificLink == null)
                        {
                            PrimaryExit.A(exc, false);
                        }
                        else // It is blocked
                        {
                            ErrorReporter.Report(exc, this.GetOutboundLinkName(), string.Format(ResourceStrings.Ng(), itemToTransfer.HierarchicalName,
                                itemToTransfer.CurrentLocationDescriptionString, selectionUsed.SpecificLink.HierarchicalName,
                                itemToTransfer.RaiseInitialized().HierarchicalName));
                        }
                    }
                    else
                    {
                        // Any other preference with no link traces the destination, or
                        // NodeObject.NoDestinationLabel when there is none, and takes the
                        // alternate exit.
                        if (exc.TraceFlag)
                        {
                            string partialTraceMessage = string.Format(ResourceStrings.avF(),
                                itemToTransfer.HierarchicalName, itemToTransfer.CurrentLocationDescriptionString,
                                destinationNode == null ? NodeObject.NoDestinationLabel : destinationNode.HierarchicalName,
                                itemToTransfer.RaiseInitialized().HierarchicalName);

                            exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);

                            partialTraceMessage = string.Format(ResourceStrings.avg(), itemToTransfer.HierarchicalName,
                                itemToTransfer.CurrentLocationDescriptionString);
                            exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                        }

                        AlternateExit.A(exc, false);
                    }
                }
                else
                {
                    // Both branches pass the selected link; the regulator branch also forwards the
                    // selection, the strategy and the allocation rule.
                    if (regulator == null)
                    {
                        // Outputting from the node directly
                        this.TransferToLink(exc, itemToTransfer, selectedLink);
                    }
                    else
                    {
                        // Outputting through the flow regulator
                        this.TransferThroughRegulator(exc, itemToTransfer, regulator, selectedLink, selectionUsed, flowStrategy, flowAllocationRule);
                    }
                }
            }
            else
            {
                // Split to all links through the flow regulator
                LinkWeight[] splits = LinkSelector.SplitAllocations(itemToTransfer, itemToTransfer.OutgoingNode, destinationNode, flowAllocationRule);

                // A null allocation is handled inside SplitThroughRegulator with a trace and the
                // alternate exit.
                this.SplitThroughRegulator(exc, itemToTransfer, regulator, splits, flowStrategy, flowAllocationRule);
            }
        }

        /// <summary>
        /// Moves the entity across a link to the node at its other end.
        /// </summary>
        /// <param name="someLink">Link being traversed.</param>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity being transferred.</param>
        private void TransferThroughLink(LinkRuntime someLink, TokenRunSpace exc, TravelingEntity entity)
        {
            // The target is the end opposite OutgoingNode. Example: an OutgoingNode equal to
            // StartNode() gives EndNode(); any other OutgoingNode gives StartNode().
            TransferNode targetNode = entity.OutgoingNode == someLink.StartNode() ? someLink.EndNode() : someLink.StartNode();
            // Reached only from TransferToLink for a link in transfer, so the node blocking test
            // is the only blocking check on this path.
            if (this.IsBlockedByNode(targetNode, exc, entity))
            {
                AlternateExit.A(exc, false);
                return;
            }

            // The link's EnqueueEntity runs only when the node's returned false; either true
            // result ends the method with the entity unmoved.
            if (targetNode.EnqueueEntity(exc) || ((BreakpointRunSpace)someLink).EnqueueEntity(exc))
            {
                return;
            }

            // The entity leaves as a CurrentNode source, without a regulator.
            this.LeaveCurrentLocation(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, entity, exc);
            this.ApplyTokenWaitAction(exc, entity);
            // The entity is placed on the link toward the target node before that node accepts it.
            entity.PlaceOnLink(someLink, targetNode);
            targetNode.AcceptEntity(entity, exc);
        }

        /// <summary>
        /// Transfers the entity from its node into the object the node is associated with.
        /// </summary>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity being transferred.</param>
        private void TransferToAssociatedObject(TokenRunSpace exc, TravelingEntity entity)
        {
            Station2 stationObject;
            BreakpointRunSpace associatedObject;
            RegulatorBlock regulator;
            // When the outgoing node's NeedsDefaultCostCenter() is false, nothing moves: the step
            // traces and takes the alternate exit.
            if (!entity.OutgoingNode.NeedsDefaultCostCenter())
            {
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avK(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }
                AlternateExit.A(exc, false);
                return;
            }

            // Balking is tested only when IsTracked().A(true, false) gives a station; a balking
            // entity gets the wait action and is registered without leaving.
            stationObject = entity.OutgoingNode.IsTracked().A(true, false);
            if (stationObject != null && stationObject.ShouldBalk(exc, entity))
            {
                this.ApplyTokenWaitAction(exc, entity);
                stationObject.RegisterEntry(entity);
                return;
            }

            associatedObject = entity.OutgoingNode.IsTracked().A();
            // The entry-failure traces follow those in TransferToNode, but use the associated
            // object's input constraint and IsReportable().Cg().
            if (!entity.CanEnterObject(associatedObject))
            {
                // Entry constraint for the entity failed.
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avn(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, associatedObject.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);

                    if (associatedObject.GetInputConstraint() == Dorvetec.DorvetecEnums.TransferConstraintsType.Default)
                    {
                        partialTraceMessage = string.Format(ResourceStrings.aVW(), entity.Definition.Name);
                    }
                    else
                    {
                        partialTraceMessage = string.Format(ResourceStrings.aVV(), associatedObject.IsReportable().Cg().e(exc, exc.ParentObjectRunSpace2));
                    }
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                    partialTraceMessage = string.Format(ResourceStrings.avj(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, associatedObject.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }
                AlternateExit.A(exc, false);
                return;
            }

            // Resolved before the blocking test but used only when the move goes ahead, to choose
            // the leave mode and as RouteEntity's argument.
            regulator = ElementResolver.ResolveSpecificElement<RegulatorBlock>(exc, this.GetFlowRegulatorName(), false, false);
            if (this.IsBlockedByObject(associatedObject, exc, entity))
            {
                // When the node's IsTracked().b() equals NodeInputLogicType.Station, the station
                // from IsTracked().c() registers the entity before the alternate exit.
                if (entity.OutgoingNode.IsTracked().b() == Dorvetec.DorvetecEnums.NodeInputLogicType.Station)
                {
                    stationObject = entity.OutgoingNode.IsTracked().c();
                    stationObject.RegisterEntry(entity);
                }
                AlternateExit.A(exc, false);
                return;
            }

            // A true result ends the method before the entity leaves its node.
            if (associatedObject.EnqueueEntity(exc))
            {
                return;
            }

            // The throughRegulator flag is true exactly when a regulator resolved.
            this.LeaveCurrentLocation(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, entity, exc, regulator != null);
            this.ApplyTokenWaitAction(exc, entity);
            // The node routes the entity together with the regulator, which may be null.
            entity.OutgoingNode.RouteEntity(exc, entity, regulator);
        }

        /// <summary>
        /// Applies the token wait action configured for the step.
        /// </summary>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity being transferred.</param>
        /// <returns>The configured wait action.</returns>
        private Dorvetec.DorvetecEnums.TransferTokenWaitAction ApplyTokenWaitAction(TokenRunSpace exc, TravelingEntity entity)
        {
            // NoWait releases the token with no hold: it leaves by the primary exit once the step
            // returns (as the Ride step's NoWait token does), and an open exit ends it. The value
            // is re-evaluated on every call, so it can depend on the current state.
            Dorvetec.DorvetecEnums.TransferTokenWaitAction waitAction = (Dorvetec.DorvetecEnums.TransferTokenWaitAction)this.GetTokenWaitAction().GetEnumValue(exc, exc.ParentObjectRunSpace2);
            // Each of the three values passes something different to PrimaryExit.A: the entity's
            // GetRunSpaceContext(), its GetHierarchicalDisplayName(), or false; any other value
            // takes no exit here. TransferToFreeSpace later calls A on those same two entity
            // objects, after this call.
            if (waitAction == Dorvetec.DorvetecEnums.TransferTokenWaitAction.WaitUntilTransferring)
            {
                PrimaryExit.A(exc, entity.GetRunSpaceContext());
            }
            else if (waitAction == Dorvetec.DorvetecEnums.TransferTokenWaitAction.WaitUntilTransferred)
            {
                PrimaryExit.A(exc, entity.GetHierarchicalDisplayName());
            }
            else if (waitAction == Dorvetec.DorvetecEnums.TransferTokenWaitAction.NoWait)
            {
                PrimaryExit.A(exc, false);
            }
            // Callers in this class discard the returned value.
            return waitAction;
        }

        /// <summary>
        /// Applies the outbound travel mode of the entity's current node.
        /// </summary>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity being transferred.</param>
        private void ApplyOutboundTravelMode(TokenRunSpace exc, TravelingEntity entity)
        {
            // The mode comes from the entity's outgoing node and may differ per entity.
            Dorvetec.DorvetecEnums.NodeOutboundTravelMode travelMode = entity.OutgoingNode.GetOutboundTravelMode(entity);
            // Continue leaves ReleaseChildrenOnRun untouched.
            if (travelMode != Dorvetec.DorvetecEnums.NodeOutboundTravelMode.Continue)
            {
                // Example: a mode with integer value 1 gives 0 and one with value 2 gives 1;
                // DispatchFromNode takes the alternate exit on 0, and a node-to-free-space
                // transfer does so on 1 when RaiseInitialized() is not null.
                int targetValue = (int)travelMode - 1;
                // The value is written and traced only when it changes.
                if (entity.ReleaseChildrenOnRun().GetIntegerValue() != targetValue)
                {
                    if (exc.TraceFlag)
                    {
                        string partialTraceMessage = string.Format(ResourceStrings.aVu(), entity.ReleaseChildrenOnRun().GetHierarchicalName(), targetValue);
                        exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                    }
                    entity.ReleaseChildrenOnRun().SetIntegerValue(targetValue);
                }
            }
        }

        /// <summary>
        /// Transfers an entity from a node onto a link.
        /// </summary>
        /// <param name="exc">Execution context for this command.</param>
        /// <param name="entity">Entity being transferred.</param>
        /// <param name="someLink">Link to be transferred onto.</param>
        internal void TransferToLink(TokenRunSpace exc, TravelingEntity entity, LinkRuntime someLink)
        {
            // A link whose IsInTransfer() is true is crossed at once to its other node through
            // TransferThroughLink, skipping the checks below.
            if (someLink.IsInTransfer())
            {
                TransferThroughLink(someLink, exc, entity);
                return;
            }

            // The link-full test applies only to entities held by a link cross section; other
            // entities go straight to the turnaround check.
            if (entity.IsHeldByLinkCrossSection() && this.IsLinkFull(null, someLink, exc, entity))
            {
                // Link is blocked
                AlternateExit.A(exc, false);
                return;
            }
            // exitingE refers to the same entity; the turnaround flag is set through it.
            TravelingEntity exitingE = entity;

            bool isTurnaround;
            // Turnaround applies only to a bidirectional link that is the entity's bj(). Example:
            // leaving from EndNode() while traffic is Forward, from StartNode() while it is
            // Reverse, or with any TraversalHandler sets it; leaving from StartNode() under
            // Forward does not.
            if (someLink.ConnectionType() == Dorvetec.DorvetecEnums.LinkType.Bidirectional && entity.bj() == someLink)
            {
                if (entity.TraversalHandler != null ||
                    ((entity.OutgoingNode == someLink.StartNode() && someLink.CurrentTrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Reverse) ||
                    (entity.OutgoingNode == someLink.EndNode() && someLink.CurrentTrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Forward)))
                {
                    isTurnaround = true;
                }
                else
                {
                    isTurnaround = false;
                }
            }
            else
            {
                isTurnaround = false;
            }

            // Set before IsBlockedByLink, which reads IsTurnedAround to choose its rule.
            exitingE.SetTurnedAround(isTurnaround);

            // A blocked link clears the turnaround flag again before the alternate exit.
            if (this.IsBlockedByLink(someLink, exc, entity))
            {
                // Link is blocked
                entity.SetTurnedAround(false);
                AlternateExit.A(exc, false);
                return;
            }

            // After an enqueue the turnaround flag stays as it was set above.
            if (((BreakpointRunSpace)someLink).EnqueueEntity(exc))
            {
                return;
            }

            // The entity leaves its node only after every test has passed, without a regulator.
            this.LeaveCurrentLocation(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, entity, exc, false);

            this.ApplyTokenWaitAction(exc, entity);

            // The link takes over the entity after the wait action has been applied.
            someLink.BeginTransfer(entity, exc);
        }

        /// <summary>
        /// Sends the entity through the regulator onto the selected link: first the link-full test
        /// naming the regulator, then the link blocking test, then the link's enqueue test, and
        /// only then leaving the node and applying the wait action before
        /// RequestTransferWithOption. forcedLink is the link DispatchFromNode selected.
        /// </summary>
        private void TransferThroughRegulator(TokenRunSpace exc, TravelingEntity movable, RegulatorBlock transferRouteForNode, LinkRuntime forcedLink,
            LinkSelector.SelectionCriteria selectionUsed, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy nodeOutputFlowStrategy,
            Dorvetec.DorvetecEnums.NodeSplitAllocationRule splitAllocationRule)
        {
            if (this.IsLinkFull(transferRouteForNode, forcedLink, exc, movable))
            {
                AlternateExit.A(exc, false);
                return;
            }

            // The turnaround flag is cleared when blocked, as in TransferToLink; this method does
            // not set it itself.
            if (this.IsBlockedByLink(forcedLink, exc, movable))
            {
                // Link is blocked
                movable.SetTurnedAround(false);
                AlternateExit.A(exc, false);
                return;
            }

            if (((BreakpointRunSpace)forcedLink).EnqueueEntity(exc))
            {
                return;
            }

            // The leave passes true for throughRegulator.
            this.LeaveCurrentLocation(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, movable, exc, true);

            this.ApplyTokenWaitAction(exc, movable);

            transferRouteForNode.RequestTransferWithOption(exc, movable, Dorvetec.DorvetecEnums.TransferToType.OutboundLink, forcedLink, selectionUsed, nodeOutputFlowStrategy, splitAllocationRule);
        }

        /// <summary>
        /// Splits the entity over several links through the regulator, and every link in the
        /// allocation has to pass the full test before it leaves. Example: with three links and the
        /// second full, the token takes the alternate exit and the third is not checked; an empty
        /// array passes straight through. No link blocking or enqueue test runs on this path.
        /// </summary>
        private void SplitThroughRegulator(TokenRunSpace exc, TravelingEntity movable, RegulatorBlock transferRouteForNode, LinkWeight[] splits,
            Dorvetec.DorvetecEnums.NodeOutputFlowStrategy nodeOutputFlowStrategy,
            Dorvetec.DorvetecEnums.NodeSplitAllocationRule splitAllocationRule)
        {
            // A null allocation is traced with the RaiseInitialized() name and ends with the
            // alternate exit.
            if (splits == null)
            {
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avI(), movable.HierarchicalName,
                        movable.CurrentLocationDescriptionString, movable.RaiseInitialized().HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }
                AlternateExit.A(exc, false);
                return;
            }

            foreach (var item in splits)
            {
                if (this.IsLinkFull(transferRouteForNode, item.Link, exc, movable))
                {
                    AlternateExit.A(exc, false);
                    return;
                }
            }

            // The entity leaves through the regulator only after all links have passed.
            this.LeaveCurrentLocation(Dorvetec.DorvetecEnums.TransferFromType.CurrentNode, movable, exc, true);
            this.ApplyTokenWaitAction(exc, movable);
            // The regulator receives the whole allocation with the strategy and rule.
            transferRouteForNode.RequestTransferWithRules(exc, movable, Dorvetec.DorvetecEnums.TransferToType.OutboundLink, splits,
                nodeOutputFlowStrategy, splitAllocationRule);
        }

        /// <summary>
        /// Every IsBlockedBy check shares one gate: FailIfBlocked's F(...) must be above zero, or
        /// it returns false without testing. This one tests the outgoing node's
        /// IsTracked().A(itemToTransfer), not blockedDest, which only names the target in the
        /// traces.
        /// </summary>
        private bool IsBlockedByObject(BreakpointRunSpace blockedDest, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            if (this.GetFailIfBlocked().F(exc, exc.ParentObjectRunSpace2) > 0d && !itemToTransfer.OutgoingNode.IsTracked().A(itemToTransfer))
            {
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avN(), itemToTransfer.HierarchicalName,
                        itemToTransfer.CurrentLocationDescriptionString, blockedDest.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);

                    partialTraceMessage = string.Format(ResourceStrings.avj(), itemToTransfer.HierarchicalName,
                        itemToTransfer.CurrentLocationDescriptionString, blockedDest.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the gate is open and stationObject.CanAcceptEntity refuses the
        /// entity.
        /// </summary>
        private bool IsBlockedByStation(Station2 stationObject, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            if (this.GetFailIfBlocked().F(exc, exc.ParentObjectRunSpace2) > 0d && !stationObject.CanAcceptEntity(itemToTransfer))
            {
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avo(), itemToTransfer.HierarchicalName,
                        itemToTransfer.CurrentLocationDescriptionString, stationObject.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);

                    partialTraceMessage = string.Format(ResourceStrings.avk(), itemToTransfer.HierarchicalName,
                        itemToTransfer.CurrentLocationDescriptionString, stationObject.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The acceptance test is loc.ComputeForwardDistance(itemToTransfer); a false result under
        /// an open gate blocks the move.
        /// </summary>
        private bool IsBlockedByNode(TransferNode loc, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            if (this.GetFailIfBlocked().F(exc, exc.ParentObjectRunSpace2) > 0d && !loc.ComputeForwardDistance(itemToTransfer))
            {
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avO(), itemToTransfer.HierarchicalName,
                        itemToTransfer.CurrentLocationDescriptionString, loc.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);

                    partialTraceMessage = string.Format(ResourceStrings.avJ(), itemToTransfer.HierarchicalName,
                        itemToTransfer.CurrentLocationDescriptionString, loc.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the container's CanAccept as the acceptance test.
        /// </summary>
        private bool IsBlockedByContainer(ContainerRunSpace process, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            if (this.GetFailIfBlocked().F(exc, exc.ParentObjectRunSpace2) > 0d && !process.CanAccept(itemToTransfer))
            {
                if (exc.TraceFlag)
                {
                    string partialTraceMessage = string.Format(ResourceStrings.avm(), itemToTransfer.HierarchicalName,
                        itemToTransfer.CurrentLocationDescriptionString, process.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);

                    partialTraceMessage = string.Format(ResourceStrings.avi(), itemToTransfer.HierarchicalName,
                        itemToTransfer.CurrentLocationDescriptionString, process.HierarchicalName);
                    exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                }
                return true;
            }
            return false;
        }

        private bool IsBlockedByLink(LinkRuntime someLink, TokenRunSpace exc, TravelingEntity movable)
        {
            if (this.GetFailIfBlocked().F(exc, exc.ParentObjectRunSpace2) > 0d)
            {
                // && binds tighter than ?:, so the test is (turned around and GetMinimumSize() not
                // IgnoreRule) ? !GetNominalSize() : !someLink.CanTransferIn(movable). Example: a
                // turned-around entity under IgnoreRule is judged by CanTransferIn.
                if (movable.IsTurnedAround() && movable.GetMinimumSize() != Dorvetec.DorvetecEnums.NetworkTurnaroundMethod.IgnoreRule ? !movable.GetNominalSize() : !someLink.CanTransferIn(movable))
                {
                    if (exc.TraceFlag)
                    {
                        // The trace branch tests IsTurnedAround alone, so a turned-around entity
                        // under IgnoreRule that CanTransferIn refuses gets the turnaround
                        // messages.
                        if (movable.IsTurnedAround())
                        {
                            string partialTraceMessage = string.Format(ResourceStrings.avE(), movable.HierarchicalName,
                                movable.CurrentLocationDescriptionString);
                            exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);

                            partialTraceMessage = string.Format(ResourceStrings.avd(), movable.HierarchicalName,
                                movable.CurrentLocationDescriptionString);
                            exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                        }
                        else
                        {
                            string partialTraceMessage = string.Format(ResourceStrings.avM(), movable.HierarchicalName,
                                movable.CurrentLocationDescriptionString, someLink.HierarchicalName);
                            exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);

                            partialTraceMessage = string.Format(ResourceStrings.avg(), movable.HierarchicalName,
                                movable.CurrentLocationDescriptionString);
                            exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Not gated by FailIfBlocked: a link counts as full when it is not IsInTransfer() and
        /// either N() or m() of its GetHierarchicalNameWithDisplay() is at most zero. Example: N()
        /// of 3 with m() of 0 is full; a link in transfer is never full here.
        /// </summary>
        private bool IsLinkFull(RegulatorBlock transferRouteForNode, LinkRuntime blockedLink, TokenRunSpace exc, TravelingEntity itemToTransfer)
        {
            if (!blockedLink.IsInTransfer())
            {
                if (((ObjectRunSpace)blockedLink).GetHierarchicalNameWithDisplay().N() <= 0d || ((ObjectRunSpace)blockedLink).GetHierarchicalNameWithDisplay().m() <= 0d)
                {
                    if (exc.TraceFlag)
                    {
                        string partialTraceMessage;
                        // The first trace names the regulator when one is given, otherwise the
                        // cross-section case; a call with neither gets only the final message.
                        if (transferRouteForNode != null)
                        {
                            partialTraceMessage = string.Format(ResourceStrings.avc(), itemToTransfer.HierarchicalName,
                                blockedLink.HierarchicalName, transferRouteForNode.HierarchicalName);
                            exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                        }
                        else if (itemToTransfer.IsHeldByLinkCrossSection())
                        {
                            partialTraceMessage = string.Format(ResourceStrings.aVX(), itemToTransfer.HierarchicalName,
                                blockedLink.HierarchicalName);
                            exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                        }

                        partialTraceMessage = string.Format(ResourceStrings.avg(), itemToTransfer.HierarchicalName,
                            itemToTransfer.CurrentLocationDescriptionString);
                        exc.traceMethod(exc, ExperimentPhase.Member0, partialTraceMessage);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
