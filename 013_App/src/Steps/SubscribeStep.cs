/*
 * Defines a Subscribe step and the object that runs it. The definition class builds the step's
 * editable properties: one top-level set of event name, event condition and process name, plus an
 * "Events" repeating group that holds the same three values in each row. The instance class binds
 * the top-level properties by name and acts on them when a token executes the step. Execute
 * handles the top-level set first and then each row in index order. Every set goes through one
 * private Subscribe overload, which resolves the event and the process and attaches the event to
 * that process, with or without the condition.
 */
namespace Steps
{
    using GalteZa;
    using Dorvetec.Containers;
    using System;
    using AddInContexts;
    using App.Bindings;
    using App.Elements;
    using App.Tables;
    using App.Definitions;
    using App.Tokens;
    using App.Facility;
    using App.Properties;
    using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
    using ExpressionProperty = App.Storage.ExpressionProperty;
    using App.Model;
    using App.Diagnostics;
    using AutoCompleteProviders;
    using AgentStatistics;
    using App.Storage;
    using Constraints;


    #region Step Definition

    [StepCategory("Regular")]
    class SubscribeStep : TypedStep<SubscribeStep>
    {
        /// <summary>
        /// Builds the property definitions in a fixed order. Only pd0 to pd3 go through Bw(); pd4
        /// to pd6 reach the step only as children of pd3. The order in which they are added to pd3
        /// matches the slot indices 0, 1 and 2 that Execute reads from each row. Every definition
        /// here sets RequiredValue to false.
        /// </summary>
        public SubscribeStep(ModelContext kh)
            : base("Subscribe", kh, default((string, string, string)?))
        {
            #region Step Property Definition Code
            this.n(ResourceStrings.alM());

            ElementEventDefinition pd0 = new ElementEventDefinition("EventName");
            pd0.DisplayName = ResourceStrings.aNF();
            pd0.Description = ResourceStrings.aNe();
            pd0.CategoryName = ResourceStrings.cs();
            pd0.DefaultString = string.Empty;
            pd0.RequiredValue = false;

            ExpressionPropertyDefinition pd1 = new ExpressionPropertyDefinition("EventCondition");
            pd1.DisplayName = ResourceStrings.aNE();
            pd1.Description = ResourceStrings.aNd();
            pd1.CategoryName = ResourceStrings.cs();
            pd1.DefaultString = string.Empty;
            pd1.RequiredValue = false;

            ElementReferenceProperty pd2 = new ElementReferenceProperty("ProcessName", typeof(ProcessElement));
            pd2.DisplayName = ResourceStrings.aNH();
            pd2.Description = ResourceStrings.aNg();
            pd2.CategoryName = ResourceStrings.cs();
            pd2.DefaultString = string.Empty;
            pd2.RequiredValue = false;
            pd2.AllowProcessInputArguments = false;
            pd2.AllowProcessReturnValues = false;

            RepeatingPropertyDefinition pd3 = new RepeatingPropertyDefinition("Events", this);
            pd3.DisplayName = ResourceStrings.aNG();
            pd3.Description = ResourceStrings.aNf();
            pd3.CategoryName = ResourceStrings.cs();
            pd3.RequiredValue = false;

            // The row-level definitions reuse the display name and description resources of pd0 to
            // pd2, so a row shows the same labels as the top-level set. Only the property names
            // differ, carrying the Events prefix.
            ElementEventDefinition pd4 = new ElementEventDefinition("EventsEventName");
            pd4.DisplayName = ResourceStrings.aNF();
            pd4.Description = ResourceStrings.aNe();
            pd4.CategoryName = ResourceStrings.cs();
            pd4.DefaultString = string.Empty;
            pd4.RequiredValue = false;

            ExpressionPropertyDefinition pd5 = new ExpressionPropertyDefinition("EventsEventCondition");
            pd5.DisplayName = ResourceStrings.aNE();
            pd5.Description = ResourceStrings.aNd();
            pd5.CategoryName = ResourceStrings.cs();
            pd5.DefaultString = string.Empty;
            pd5.RequiredValue = false;

            ElementReferenceProperty pd6 = new ElementReferenceProperty("EventsProcessName", typeof(ProcessElement));
            pd6.DisplayName = ResourceStrings.aNH();
            pd6.Description = ResourceStrings.aNg();
            pd6.CategoryName = ResourceStrings.cs();
            pd6.DefaultString = string.Empty;
            pd6.RequiredValue = false;
            pd6.AllowProcessInputArguments = false;
            pd6.AllowProcessReturnValues = false;

            pd3.ChildDefinitions.Add(pd4);
            pd3.ChildDefinitions.Add(pd5);
            pd3.ChildDefinitions.Add(pd6);

            Bw().Add(pd0);
            Bw().Add(pd1);
            Bw().Add(pd2);
            Bw().Add(pd3);
            #endregion
        }

        /// <summary>
        /// Each call returns a new SubscribeStepInstance for the given process name.
        /// </summary>
        public override ObjectInstance CreateInstance(String processName)
        {
            return new SubscribeStepInstance(processName, HXo);
        }
    }

    #endregion

    #region Step Instance

    /// <summary>
    /// Caches the four top-level property instances once they are bound, and performs the
    /// subscriptions when a token runs the step.
    /// </summary>
    class SubscribeStepInstance : DefinitionBase<SubscribeStep>
    {
        public SubscribeStepInstance(String processName, ModelContext kh) : base(processName, kh) { }
        #region Step Properties Definition
        private EventNameProperty eventNameProperty;
        private ExpressionProperty eventConditionProperty;
        private ObjectReferenceProperty processNameProperty;
        private RepeatGroup eventsProperty;

        /// <summary>
        /// Looks each property up by the exact name used in the SubscribeStep constructor, so
        /// renaming a definition there needs the same rename here. The `as` casts leave a field
        /// null if the found item is of another type.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            this.eventNameProperty = propertyGroup.A(p => p.Name == "EventName", RuleOrigin.Cod) as EventNameProperty;
            this.eventConditionProperty = propertyGroup.A(p => p.Name == "EventCondition", RuleOrigin.Cod) as ExpressionProperty;
            this.processNameProperty = propertyGroup.A(p => p.Name == "ProcessName", RuleOrigin.Cod) as ObjectReferenceProperty;
            this.eventsProperty = propertyGroup.A(p => p.Name == "Events", RuleOrigin.Cod) as RepeatGroup;

            base.BindToPropertyInstances();
        }
        #endregion

        #region Properties

        public EventNameProperty GetEventNamePropertyInstance()
        {
            return this.eventNameProperty;
        }
        public ExpressionProperty GetEventConditionPropertyInstance()
        {
            return this.eventConditionProperty;
        }
        public ObjectReferenceProperty GetProcessNamePropertyInstance()
        {
            return this.processNameProperty;
        }
        public RepeatGroup GetEventsPropertyInstance()
        {
            return this.eventsProperty;
        }

        #endregion


        /// <summary>
        /// The top-level set is subscribed once, before any rows. The table source is resolved from
        /// the Events group once and shared by every row. The row count is also read once, before
        /// the loop, so the number of iterations is fixed for this execution.
        /// </summary>
        public override void Execute(TokenRunSpace preemptiveContent)
        {
            this.Subscribe(preemptiveContent, this.GetEventNamePropertyInstance(), this.GetEventConditionPropertyInstance(), this.GetProcessNamePropertyInstance());
            TableSource tableSource = ElementResolver.ResolvePath(preemptiveContent, this.GetEventsPropertyInstance());
            int numberOfListItems = this.GetEventsPropertyInstance().A(preemptiveContent, preemptiveContent.ParentObjectRunSpace2, (ElementRunSpace)null);
            for (int ndx = 0; ndx < numberOfListItems; ndx++)
            {
                // Each row cursor is disposed before the next row is read. Slots 0, 1 and 2
                // correspond to EventsEventName, EventsEventCondition and EventsProcessName, in
                // the order they were added to pd3.
                using (TableCellCursor foreachItemValues = this.GetEventsPropertyInstance().A(ndx, preemptiveContent, preemptiveContent.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.CRg))
                {
                    this.Subscribe(preemptiveContent, foreachItemValues.GetSlot<EventNameProperty>(0), foreachItemValues.GetSlot<ExpressionProperty>(1), foreachItemValues.GetSlot<ObjectReferenceProperty>(2), tableSource, ndx);
                }
            }
            // Reached once every row has been handled, including rows whose event or process did
            // not resolve.
            PrimaryExit.A(preemptiveContent, false);
        }

        /// <summary>
        /// Adapter for the top-level set: wraps each property in a ResolvedSlot and, because no row
        /// is involved, passes TableSource.Empty and index -1.
        /// </summary>
        private void Subscribe(TokenRunSpace token, EventNameProperty eventNamePropertyInstance, ExpressionProperty eventConditionPropertyInstance, ObjectReferenceProperty processNamePropertyInstance)
        {
            this.Subscribe(token, new ResolvedSlot<EventNameProperty>(eventNamePropertyInstance), new ResolvedSlot<ExpressionProperty>(eventConditionPropertyInstance), new ResolvedSlot<ObjectReferenceProperty>(processNamePropertyInstance), TableSource.Empty, -1);
        }

        /// <summary>
        /// Resolves the event and the process for one set, where ndx is -1 for the top-level set
        /// and the row index otherwise. If either one does not resolve, it returns without tracing
        /// or attaching anything. When the condition test passes, the event is attached together
        /// with the condition expression and the token's parent object run space. Otherwise
        /// AttachConditionWithPriority is called with only the event, the table source and the
        /// index.
        /// </summary>
        private void Subscribe(TokenRunSpace token, ResolvedSlot<EventNameProperty> eventNamePropertyInstance, ResolvedSlot<ExpressionProperty> eventConditionPropertyInstance, ResolvedSlot<ObjectReferenceProperty> processNamePropertyInstance, TableSource semanticIntent, int ndx)
        {
            ElementEvent eventName = ElementResolver.ResolveChangeoverMatrixByProperty(token, eventNamePropertyInstance, ndx);
            ProcessFlow processForNamedItem = ElementResolver.ResolveSpecificElementProperty<ProcessFlow, ObjectReferenceProperty>(token, processNamePropertyInstance, ndx, false, false);
            if (eventName == null || processForNamedItem == null) return;
            // The message is formatted only when TraceFlag is set, so the hierarchical names are
            // not built on untraced runs.
            if (token.TraceFlag) token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.auY(), eventName.GetHierarchicalName(), processForNamedItem.HierarchicalName));
            if (eventConditionPropertyInstance.TestCondition(token, token.ParentObjectRunSpace2, ndx))
                processForNamedItem.AttachConditionDetailed(eventName, eventConditionPropertyInstance, token.ParentObjectRunSpace2, semanticIntent, ndx);
            else
                processForNamedItem.AttachConditionWithPriority(eventName, semanticIntent, ndx);
        }

        /// <summary>
        /// Reports a fixed main exit only when the process-name check passes and the repeating
        /// group has zero rows. In every other case, including a DorvetecRuntimeException during the
        /// check, the base routing is returned.
        /// </summary>
        protected internal override StepBase.ExitRouting GetStaticExitRoutingFor(ObjectRunSpace associatedTransferNode)
        {
            try
            {
                // Static routing has no executing token, so the group count below is taken with a
                // null context and the given object run space.
                if (((PropertyInstance)this.GetProcessNamePropertyInstance()).A(associatedTransferNode))
                {
                    if (this.GetEventsPropertyInstance().A((IRunSpaceContext)null, associatedTransferNode, (ElementRunSpace)null) == 0)
                    {
                        return StepBase.ExitRouting.MainExit;
                    }
                }
            }
            catch (DorvetecRuntimeException)
            {
                // Swallow exception.
            }
            return base.GetStaticExitRoutingFor(associatedTransferNode);
        }
    }
    #endregion
}
