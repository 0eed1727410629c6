/*
 * Holds an optional breakpoint for a fixed element, registers it in the parent runtime's binding
 * items, and can halt a token passing through during an interactive run. The element's run space
 * calls TryTriggerBreakpoint for each entering token. On a halt, a deferred callback schedules an
 * item whose handler later executes the token again inside an EnabledScope on the captured
 * breakpoint. Six bound property instances supply the constraints and distances the run space
 * reads. The breakpoint is written to and read from the XML body, and source format 0 can also
 * switch it on through a boolean attribute.
 */
using System.Collections.Generic;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Storage;
using App.Support;
using App.Tokens;
using Parsing;
using Dorvetec.DorvetecEnums;
using GalteZa;
using ValueProviders;

namespace AgentModel
{
    internal class BreakpointElement : AttachedObjectType, IBreakpointable
    {
        /// <summary>
        /// These six references are assigned only in BindPropertyInstanceReferences, so they stay
        /// null until property binding has run.
        /// </summary>
        private EnumPropertyItem inputConstraintSource;
        private ExpressionProperty inputDistanceSource;
        private EnumPropertyItem outputConstraintSource;
        private ExpressionProperty outputDistanceSource;
        private ExpressionProperty forwardDistanceSource;
        private ExpressionProperty reverseDistanceSource;
        /// <summary>
        /// Created on first request by GetFacilityObject and reused, so every caller gets the same
        /// adapter instance.
        /// </summary>
        private IFixedObject facilityObject;
        /// <summary>
        /// Null means no breakpoint is set; SetBreakpoint, RestoreBreakpoint and ReadBodyFromXml
        /// assign it, and ClearBreakpoint sets it back to null.
        /// </summary>
        private Breakpoint breakpoint;

        public EnumPropertyItem GetInputConstraintSource()
        {
            return inputConstraintSource;
        }

        public ExpressionProperty GetInputDistanceSource()
        {
            return inputDistanceSource;
        }

        public EnumPropertyItem GetOutputConstraintSource()
        {
            return outputConstraintSource;
        }

        public ExpressionProperty GetOutputDistanceSource()
        {
            return outputDistanceSource;
        }

        public ExpressionProperty GetForwardDistanceSource()
        {
            return forwardDistanceSource;
        }

        public ExpressionProperty GetReverseDistanceSource()
        {
            return reverseDistanceSource;
        }

        public BreakpointElement(FixedDefinition fixedDefinition, string name, ElementScope scope)
            : base(fixedDefinition, name, scope)
        {
        }

        protected override int BindPropertyInstanceReferences(int index)
        {
            // The base consumes its own slots first and returns the next free index; if it returns
            // 5, these six take slots 5 to 10 and 11 is returned for any further binding, while a
            // type mismatch at a slot throws InvalidCastException.
            index = base.BindPropertyInstanceReferences(index);
            // Bind the property instances in the same order they were generated, storing them off in member variables for easy access
            inputConstraintSource = (EnumPropertyItem)propertyGroup[index++];
            inputDistanceSource = (ExpressionProperty)propertyGroup[index++];
            outputConstraintSource = (EnumPropertyItem)propertyGroup[index++];
            outputDistanceSource = (ExpressionProperty)propertyGroup[index++];
            forwardDistanceSource = (ExpressionProperty)propertyGroup[index++];
            reverseDistanceSource = (ExpressionProperty)propertyGroup[index++];
            return index;
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parentRunSpace, SimulationRun run)
        {
            // Each simulation run gets its own run space that refers back to this element as its
            // definition.
            return new BreakpointRunSpace(parentRunSpace, run, this);
        }

        /// <summary>The nodes placed with the element (its attached nodes), as its adapter and run space list them.</summary>
        public List<App.Containers.FacilityNode> AssociatedNodes => AttachedNodes;

        /// <summary>The element's nodes, under the name the model wrapper reads.</summary>
        public List<App.Containers.FacilityNode> Nodes => AttachedNodes;

        public IFixedObject GetFacilityObject()
        {
            if (facilityObject == null)
            {
                facilityObject = new ElementObjectAdapter(this);
            }
            return facilityObject;
        }

        public void SetBreakpoint()
        {
            // Returning early keeps SetBreakpoint idempotent: a second call neither replaces the
            // existing breakpoint nor registers another one.
            if (breakpoint != null)
            {
                return;
            }

            breakpoint = new Breakpoint(this, (definition as FixedDefinition).BreakpointManager);

            // Without a parent the breakpoint is created but neither registered nor announced.
            if (Parent != null)
            {
                // The Contains check keeps the breakpoint from appearing twice in the binding
                // items.
                if (!Parent.Runtime.GetBindingItems().Contains(breakpoint))
                {
                    Parent.Runtime.GetBindingItems().Add(breakpoint);
                }

                OnBreakpointChanged();
            }
        }

        /// <summary>
        /// Returns a pair of this element and the removed breakpoint so RestoreBreakpoint can
        /// reinstate that same object, or null when no breakpoint was set.
        /// </summary>
        public BindingPair ClearBreakpoint()
        {
            if (breakpoint == null)
            {
                return null;
            }

            if (Parent != null)
            {
                Parent.Runtime.GetBindingItems().Remove(breakpoint);
            }

            BindingPair result = new BindingPair(this, breakpoint);

            breakpoint = null;

            OnBreakpointChanged();

            return result;
        }

        public void RestoreBreakpoint(BindingPair definition)
        {
            // Restoring is skipped when a breakpoint already exists or when the pair was made for
            // a different element.
            if (breakpoint != null)
            {
                return;
            }

            if (definition.GetDefinition() != this)
            {
                return;
            }

            breakpoint = definition.GetProvider();

            if (Parent != null)
            {
                if (!Parent.Runtime.GetBindingItems().Contains(breakpoint))
                {
                    Parent.Runtime.GetBindingItems().Add(breakpoint);
                }

                OnBreakpointChanged();
            }
        }

        public void OnBreakpointChanged()
        {
            if (Parent != null)
            {
                // The parent receives an inserted notification followed by a removed one for this
                // element, and neither is sent without a parent.
                Parent.NotifyDynamicPropertyInserted(this);
                Parent.NotifyDynamicPropertyRemoved(this);
            }
        }

        public Breakpoint Breakpoint
        {
            get { return breakpoint; }
        }

        string IBreakpointable.GetBreakpointId()
        {
            // The breakpoint is identified by the element's instance name.
            return InstanceName;
        }

        ExperimentRunner IBreakpointable.GetBreakpointState()
        {
            if (Parent != null)
            {
                // The parent's runtime serves as the breakpoint state; without a parent there is
                // none.
                return Parent.Runtime;
            }

            return null;
        }

        /// <summary>
        /// Returns true when the run was halted here, so the caller stops the token; it returns
        /// false when no break applies. On a halt, ScheduleActivation is deferred to resume the
        /// token when the run goes on.
        /// </summary>
        public bool TryTriggerBreakpoint(TokenRunSpace thisToken, ObjectRunSpace parentRunSpace)
        {
            // First check to see whether we have a breakpoint on...
            if (((ElementRunSpace)thisToken).GetRunSpaceContext().GetRunMode() == ExperimentRunner.RunMode.InteractiveMode &&
                breakpoint != null && breakpoint.Enabled &&
                breakpoint.ShouldBreak(thisToken, parentRunSpace, null))
            {
                if (thisToken.TraceFlag)
                {
                    string breakpointMessage = string.Format(ResourceStrings.TraceBreakpointActivated, InstanceName);

                    // The message switches to the other-model text when the token's model object
                    // is nested and belongs to a model other than the one in the breakpoint
                    // manager's state.
                    if (((ElementRunSpace)thisToken).GetRunSpaceContext().GetModelObject().IsNested() &&
                        ((ElementRunSpace)thisToken).GetRunSpaceContext().GetModelObject().Model != breakpoint.Manager.GetBreakpointState().Model)
                    {
                        breakpointMessage = string.Format(ResourceStrings.TraceBreakpointActivatedInOtherModel, InstanceName);
                    }

                    thisToken.traceMethod(thisToken.GetTimeSource().GetCurrentTime(), thisToken, ExperimentPhase.Member1,
                        breakpointMessage);
                }

                // If RequestHalt refuses the halt, false lets the token continue as if no break
                // applied, though the trace line has already been written.
                if (thisToken.GetTimeSource().RequestHalt(() => ScheduleActivation(thisToken), breakpoint))
                {
                    return true;
                }
                return false;
            }

            return false;
        }

        private void ScheduleActivation(TokenRunSpace token)
        {
            // The item is attached to the token once scheduled, and ActivateBreakpoint detaches it
            // when the item runs.
            ScheduledItem item = ((ElementRunSpace)token).GetRunSpaceContext().GetModelRecord().Acquire();
            item.Handler(new BreakpointHandler(ActivateBreakpoint));
            // The breakpoint is captured when the item is scheduled, so clearing it afterwards
            // leaves the pending resume untouched.
            item.State(new ExecutionState { Token = token, Breakpoint2 = breakpoint });
            token.GetTimeSource().Schedule(item);
            token.AttachScheduledItem(item);
        }

        private void ActivateBreakpoint(ScheduledItem item)
        {
            ExecutionState state = (ExecutionState)item.State();
            state.Token.DetachScheduledItem(item);
            // The token is executed inside an EnabledScope on the captured breakpoint, and the
            // scope is disposed whether Execute returns or throws.
            using (new EnabledScope(state.Breakpoint2))
            {
                state.Token.simulationHost.Execute(state.Token);
            }
        }

        protected override void ReadAttributesFromXml(XmlReader reader, LoadContext context, Dictionary<string, string> attributeNameToTypeString)
        {
            // Only source format 0 reads the Breakpoint attribute, and ChangeBreakpoint acts only
            // when its value is true.
            if ((int)context.SourceFormat == 0)
            {
                XmlHelper.ReadBoolAttribute(reader, "Breakpoint", ChangeBreakpoint);
            }

            base.ReadAttributesFromXml(reader, context, attributeNameToTypeString);
        }

        protected override void WriteBodyToXml(XmlWriter writer, XmlWriteContext context)
        {
            // The base body is written before the breakpoint, and ReadBodyFromXml likewise offers
            // each element to the base before trying it as a breakpoint.
            base.WriteBodyToXml(writer, context);

            if (breakpoint != null)
            {
                breakpoint.WriteXml(writer);
            }
        }

        protected override bool ReadBodyFromXml(XmlReader reader, LoadContext context)
        {
            if (base.ReadBodyFromXml(reader, context))
            {
                return true;
            }

            Breakpoint bpToLoad = Breakpoint.FromXml(reader, context, this);

            if (bpToLoad != null)
            {
                breakpoint = bpToLoad;
                Parent.Runtime.GetBindingItems().Add(breakpoint);
                return true;
            }

            // False means the current XML element was neither a base body element nor a
            // breakpoint.
            return false;
        }

        /// <summary>
        /// Analyzes the behavior's add-in properties in order to
        /// set those values to match prior versions.
        /// </summary>
        /// <param name="context">
        /// The context from which the model is being loaded.
        /// </param>
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
        {
            // For files below format version 32 the output constraint is set to the name of
            // TransferConstraintsType value 0 before the base applies its own defaults.
            if (context.FileFormatVersion < 32)
            {
                GetOutputConstraintSource().StringValue = ((TransferConstraintsType)0).ToString();
            }

            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        private void ChangeBreakpoint(bool newBreakpointValue)
        {
            // A false value leaves any existing breakpoint in place.
            if (newBreakpointValue)
            {
                SetBreakpoint();
            }
        }

        /// <summary>
        /// Carries the token and breakpoint from ScheduleActivation to ActivateBreakpoint through
        /// the scheduled item's state.
        /// </summary>
        private class ExecutionState
        {
            public TokenRunSpace Token;
            public Breakpoint Breakpoint2;
        }
    }
}
