/*
 * Runs four simulation steps: removing table row references from a token or object, detaching a
 * process from events, running a traveling entity's visit process at a transfer node, and holding
 * a token until events fire. Each TypedStep subclass declares its property definitions in its
 * constructor and builds its instance class through CreateInstance. Each instance class binds its
 * property fields by name in BindToPropertyInstances and reads them in Execute, which usually ends
 * by advancing the token through PrimaryExit. The wait step instead acquires a pooled
 * WaitSubscription that holds the token's event triggers, and that object advances the token when
 * the events fire and then returns itself to the pool.
 */
using System;
using System.Collections.Generic;
using GalteZa;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using AddInLoader;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using Constraints;
using Csv;
using Logs;
using Resources;
using StepDefinitions;
using FT = AddInContexts.ResourceStrings;
using Entity2 = StepDefinitions.Entity2;

namespace Containers
{
    /// <summary>
    /// Runtime instance of the UnSetRow step: removes table row references held by the running
    /// token or by a resolved object or element, either all of them or only those for the tables
    /// listed in TableNames.
    /// </summary>
    internal class UnSetRowInstance : DefinitionBase<UnSetRowTable>
    {
        /// <summary>
        /// Filled by BindToPropertyInstances and read on every Execute; each stays null if no
        /// property with the matching name and type is found.
        /// </summary>
        private EnumPropertyItem _tableTypePropertyInstance;
        private RepeatGroup _tableNamesPropertyInstance;
        private EnumPropertyItem _objectTypePropertyInstance;
        private ObjectReferenceProperty _objectOrElementPropertyReference;
        private ExpressionProperty _unSetRowConditionPropertyInstance;

        public UnSetRowInstance(string name, ModelContext context) : base(name, context)
        {
        }

        public EnumPropertyItem TableType
        {
            get { return _tableTypePropertyInstance; }
        }

        public RepeatGroup TableNames
        {
            get { return _tableNamesPropertyInstance; }
        }

        public EnumPropertyItem ObjectType
        {
            get { return _objectTypePropertyInstance; }
        }

        public ObjectReferenceProperty ObjectOrElement
        {
            get { return _objectOrElementPropertyReference; }
        }

        public ExpressionProperty UnSetRowCondition
        {
            get { return _unSetRowConditionPropertyInstance; }
        }

        #region Implementation of StepBase

        /// <summary>
        /// Looks up each property instance in propertyGroup by its exact name and casts it with as,
        /// so a name or type mismatch leaves the field null; the base binding runs after these
        /// lookups.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            _tableTypePropertyInstance = propertyGroup.Find(p => p.Name == "TableType", RuleOrigin.Code) as EnumPropertyItem;
            _tableNamesPropertyInstance = propertyGroup.Find(p => p.Name == "TableNames", RuleOrigin.Code) as RepeatGroup;
            _objectTypePropertyInstance = propertyGroup.Find(p => p.Name == "ObjectType", RuleOrigin.Code) as EnumPropertyItem;
            _objectOrElementPropertyReference = propertyGroup.Find(p => p.Name == "ObjectOrElement", RuleOrigin.Code) as ObjectReferenceProperty;
            _unSetRowConditionPropertyInstance = propertyGroup.Find(p => p.Name == "UnSetRowCondition", RuleOrigin.Code) as ExpressionProperty;

            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Removal is skipped only when GetFlag on UnSetRowCondition is nonzero and the evaluated
        /// value is 0 or less, so a value of -1 sends the token straight to the exit. When GetFlag
        /// returns 0 the condition is not evaluated and removal goes ahead.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            //according to whether the UnSetRowCondition is true or not, do the unset Row or not.
            if (UnSetRowCondition.GetFlag(token, token.ParentObjectRunSpace2) != 0d && (double)UnSetRowCondition.Evaluate(token, token.ParentObjectRunSpace2) <= 0d)
            {
                //If the UnSetRowCondition is false, then only advance the token to the exit.
                PrimaryExit.Advance(token, false);
                // Returning here skips every row removal and every trace message.
                return;
            }

            // The Token object type acts on the running token itself; any other value resolves the
            // target through ElementResolver from the ObjectType and ObjectOrElement properties.
            UnSetRowObjectType objectType = (UnSetRowObjectType)ObjectType.GetEnumValue(token, token.ParentObjectRunSpace2);
            ElementRunSpace element;
            if (objectType == UnSetRowObjectType.Token)
                element = token;
            else
                element = ElementResolver.ResolveElementFromObject<ElementRunSpace>(token, ObjectType, ObjectOrElement, true, false);

            // An object or element that does not resolve is not an error here; the token just
            // moves on to the exit.
            if (element == null)
            {
                PrimaryExit.Advance(token, false);
                return;
            }

            // Remove all table rows held by the token or object
            if ((UnSetRowTableType)TableType.GetEnumValue(token, token.ParentObjectRunSpace2) == UnSetRowTableType.All)
            {
                // The trace message is built before Clear, so it names the element whose rows are
                // about to be removed.
                if (token.TraceFlag)
                {
                    string message = string.Format(objectType == UnSetRowObjectType.Token ? FT.UnSetRowAllTokenTableEmpty() : FT.UnSetRowAllElementTableEmpty(),
                       element.HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                // All mode clears every row reference the element holds and ignores the TableNames
                // rows entirely.
                element.TableRows.Clear();
            }
            else
            {
                // Row count and row cursors are evaluated against the token's parent object run
                // space, with no extra element context.
                int size = TableNames.GetRowCount(token, token.ParentObjectRunSpace2, (ElementRunSpace)null);
                for (int i = 0; i < size; i++)
                {
                    // Each row cursor is disposed by the using block before the next row is read.
                    using (TableCellCursor cursor = TableNames.GetRow(i, token, token.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.Runtime))
                    {
                        // Slot 0 of each TableNames row holds a cell reference that resolves to a
                        // table source; sources that are not owned are skipped silently, without a
                        // trace or an error.
                        TableSource entry = ElementResolver.ResolveConnection(token, (CellReferenceEvaluator)cursor.GetSlot<CellReferenceEvaluator>(0).GetValue(), (ObjectRunSpace)null);
                        if (!entry.IsOwned())
                            continue;

                        // GetPosition's value is shifted up by one. A position of -1 gives index
                        // 0, which is traced as <BeforeFirst>; a position of 4 gives index 5.
                        int index = element.TableRows.GetPosition(entry).Value + 1;
                        // An index of 0 or less only counts as not found when the entry's table is
                        // null or differs from the table the element's row set holds. In that case
                        // the row is traced and skipped, and the entry is not removed.
                        if (index <= 0)
                        {
                            // The object casts force a reference comparison, so only the same
                            // table instance counts as a match.
                            if (entry.Table == null || (object)entry.Table != (object)element.TableRows.GetTable())
                            {
                                if (token.TraceFlag)
                                {
                                    string message = string.Format(objectType == UnSetRowObjectType.Token ? FT.UnSetRowAllTokenTableNotFound() : FT.UnSetRowAllElementTableNotFound(),
                                        element.HierarchicalName, entry.QualifiedName);
                                    token.traceMethod(token, ExperimentPhase.Member0, message);
                                }

                                continue;
                            }
                        }

                        if (token.TraceFlag)
                        {
                            // The message arguments are the element name, the shifted index, and
                            // the table's qualified name.
                            string message = string.Format(objectType == UnSetRowObjectType.Token ? FT.UnSetRowTokenTableEmpty() : FT.UnSetRowElementTableEmpty(),
                            element.HierarchicalName, index == 0 ? "<BeforeFirst>" : index.ToString(), entry.QualifiedName);
                            token.traceMethod(token, ExperimentPhase.Member0, message);
                        }

                        // Remove returns null on success and an error text otherwise; a failure is
                        // reported and the loop goes on to the next TableNames row.
                        string error = element.TableRows.Remove(entry, token, entry.RunSpace, true);
                        if (error != null)
                        {
                            if (token.TraceFlag)
                            {
                                // With tracing on, the element's table references are dumped
                                // before the error is reported, to show the state that made Remove
                                // fail.
                                Table2.TraceReferences(element.TableRows, (objectType == UnSetRowObjectType.Token ? "Token" : "Object/Element") + " (" + element.HierarchicalName + ")", token, ((ElementRunSpace)token).GetRunSpaceContext(), null);
                            }

                            string format = objectType == UnSetRowObjectType.Token ? FT.UnSetRowTokenTableError() : FT.UnSetRowElementTableError();
                            // The report combines the element name, the shifted index, the table
                            // name, and the error text returned by Remove.
                            error = string.Format(format, element.HierarchicalName, index.ToString(), entry.QualifiedName, error);
                            ErrorReporter.Report(token, error);
                        }
                    }
                }
            }

            // Reached after all rows are handled, whichever mode was used.
            PrimaryExit.Advance(token, false);
        }

        #endregion Implementation of StepBase
    }

    /// <summary>
    /// Step definition for UnSubscribe: declares a single event type, event name and process
    /// reference, plus a repeating Events group with the same three fields for further detach
    /// requests.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    internal class UnSubscribeStep : TypedStep<UnSubscribeStep>
    {
        public UnSubscribeStep(ModelContext context) : base("UnSubscribe", context, null)
        {
            SetDescription(FT.UnSubscribeStepDescription());

            EnumPropertyDefinition eventType = new EnumPropertyDefinition("EventType", typeof(UnSubscribeEventType));
            eventType.DisplayName = FT.UnSubscribeEventTypeDisplayName();
            eventType.Description = FT.UnSubscribeEventTypeDescription();
            eventType.CategoryName = FT.CategoryBasicLogic();
            // AllEvents is the default event type;
            // UnSubscribeInstance.LoadOldDefaultValuesForLoadFrom overrides it for models below
            // version 98.
            eventType.DefaultString = UnSubscribeEventType.AllEvents.ToString();

            ElementEventDefinition eventName = new ElementEventDefinition("EventName");
            eventName.DisplayName = FT.UnSubscribeEventNameDisplayName();
            eventName.Description = FT.UnSubscribeEventNameDescription();
            eventName.CategoryName = FT.CategoryBasicLogic();
            eventName.DefaultString = string.Empty;
            // EventName is tied to the eventType definition as its switch property with switch
            // value 1, so its relevance depends on the event type's numeric value.
            eventName.SwitchProperty = (NumericPropertyDefinition)eventType;
            eventName.SetSwitchValue(1d);
            eventName.RequiredValue = false;

            // The process reference accepts ProcessElement targets and allows neither input
            // arguments nor return values.
            ElementReferenceProperty processName = new ElementReferenceProperty("ProcessName", typeof(ProcessElement));
            processName.DisplayName = FT.UnSubscribeProcessNameDisplayName();
            processName.Description = FT.UnSubscribeProcessNameDescription();
            processName.CategoryName = FT.CategoryBasicLogic();
            processName.DefaultString = string.Empty;
            processName.RequiredValue = false;
            processName.AllowProcessInputArguments = false;
            processName.AllowProcessReturnValues = false;

            // The repeating group's children are added further down; their order fixes the slot
            // positions read in UnSubscribeInstance.Execute.
            RepeatingPropertyDefinition events = new RepeatingPropertyDefinition("Events", this);
            events.DisplayName = FT.UnSubscribeEventsDisplayName();
            events.Description = FT.UnSubscribeEventsDescription();
            events.CategoryName = FT.CategoryBasicLogic();
            events.RequiredValue = false;

            EnumPropertyDefinition eventsEventType = new EnumPropertyDefinition("EventsEventType", typeof(UnSubscribeEventType));
            eventsEventType.DisplayName = FT.UnSubscribeEventTypeDisplayName();
            eventsEventType.Description = FT.UnSubscribeEventTypeDescription();
            eventsEventType.CategoryName = FT.CategoryBasicLogic();
            eventsEventType.DefaultString = UnSubscribeEventType.AllEvents.ToString();

            ElementEventDefinition eventsEventName = new ElementEventDefinition("EventsEventName");
            eventsEventName.DisplayName = FT.UnSubscribeEventNameDisplayName();
            eventsEventName.Description = FT.UnSubscribeEventNameDescription();
            eventsEventName.CategoryName = FT.CategoryBasicLogic();
            eventsEventName.DefaultString = string.Empty;
            eventsEventName.SwitchProperty = (NumericPropertyDefinition)eventsEventType;
            eventsEventName.SetSwitchValue(1d);
            eventsEventName.RequiredValue = false;

            ElementReferenceProperty eventsProcessName = new ElementReferenceProperty("EventsProcessName", typeof(ProcessElement));
            eventsProcessName.DisplayName = FT.UnSubscribeProcessNameDisplayName();
            eventsProcessName.Description = FT.UnSubscribeProcessNameDescription();
            eventsProcessName.CategoryName = FT.CategoryBasicLogic();
            eventsProcessName.DefaultString = string.Empty;
            eventsProcessName.RequiredValue = false;
            eventsProcessName.AllowProcessInputArguments = false;
            eventsProcessName.AllowProcessReturnValues = false;

            // Slot order: 0 is the event type, 1 is the event name, 2 is the process name.
            events.ChildDefinitions.Add(eventsEventType);
            events.ChildDefinitions.Add(eventsEventName);
            events.ChildDefinitions.Add(eventsProcessName);

            // Top-level definitions are registered after the repeating group has all of its
            // children.
            GetPropertyDefinitions().Add(eventType);
            GetPropertyDefinitions().Add(eventName);
            GetPropertyDefinitions().Add(processName);
            GetPropertyDefinitions().Add(events);
        }

        /// <summary>
        /// Every instance built from this definition is an UnSubscribeInstance that shares the
        /// step's model context.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new UnSubscribeInstance(name, Model);
        }
    }

    /// <summary>
    /// Detaches a process from events, either from all of them (AllEvents) or from one named event.
    /// </summary>
    internal class UnSubscribeInstance : DefinitionBase<UnSubscribeStep>
    {
        public UnSubscribeInstance(string name, ModelContext context) : base(name, context)
        {
        }

        #region Step Properties

        public EnumPropertyItem EventType { get; private set; }

        public EventNameProperty EventName { get; private set; }

        /// <summary>
        /// Bound to the property named ProcessName.
        /// </summary>
        public ObjectReferenceProperty ProcessName2 { get; private set; }

        public RepeatGroup Events { get; private set; }

        #endregion Step Properties

        #region IStepProcessInstance implementation

        /// <summary>
        /// The names searched here must match the definition names registered by UnSubscribeStep;
        /// ProcessName is stored in ProcessName2.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            EventType = propertyGroup.Find(p => p.Name == "EventType", RuleOrigin.Code) as EnumPropertyItem;
            EventName = propertyGroup.Find(p => p.Name == "EventName", RuleOrigin.Code) as EventNameProperty;
            ProcessName2 = propertyGroup.Find(p => p.Name == "ProcessName", RuleOrigin.Code) as ObjectReferenceProperty;
            Events = propertyGroup.Find(p => p.Name == "Events", RuleOrigin.Code) as RepeatGroup;

            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Handles the top-level properties first with index -1, then each Events row with its own
        /// row index. For example, two Events rows give three detach passes with indices -1, 0 and
        /// 1, and the token advances once at the end.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            this.Execute(token, new ResolvedSlot<EnumPropertyItem>(EventType), new ResolvedSlot<EventNameProperty>(EventName), new ResolvedSlot<ObjectReferenceProperty>(ProcessName2), -1);

            int size = Events.GetRowCount(token, token.ParentObjectRunSpace2, (ElementRunSpace)null);

            for (int i = 0; i < size; i++)
            {
                // Slots 0, 1 and 2 match the child definition order: EventsEventType,
                // EventsEventName and EventsProcessName.
                using (TableCellCursor indices = Events.GetRow(i, token, token.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.Runtime))
                {
                    this.Execute(token,
                        indices.GetSlot<EnumPropertyItem>(0),
                        indices.GetSlot<EventNameProperty>(1),
                        indices.GetSlot<ObjectReferenceProperty>(2),
                        i);
                }
            }

            PrimaryExit.Advance(token, false);
        }

        /// <summary>
        /// Handles one detach request. Both the event type and the process are resolved for the
        /// given index; if the process does not resolve, the request does nothing and raises no
        /// error.
        /// </summary>
        private void Execute(TokenRunSpace token, ResolvedSlot<EnumPropertyItem> eventTypePropertyInstance, ResolvedSlot<EventNameProperty> eventNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> processNamePropertyInstance, int index)
        {
            UnSubscribeEventType eventType = (UnSubscribeEventType)eventTypePropertyInstance.EvaluateEnum(token, token.ParentObjectRunSpace2, index);
            ProcessFlow process = ElementResolver.ResolveSpecificElementProperty<ProcessFlow, ObjectReferenceProperty>(token, processNamePropertyInstance, index, false, false);

            if (process != null)
            {
                // AllEvents detaches every condition and returns, so the event name of that entry is
                // never read.
                if (eventType == UnSubscribeEventType.AllEvents)
                {
                    if (token.TraceFlag)
                    {
                        // Stop all current subscriptions 
                        string message = string.Format(FT.UnsubscribeStopped(), process.HierarchicalName);
                        token.traceMethod(token, ExperimentPhase.Member0, message);
                    }

                    // This return ends only the current request, so the caller's loop still
                    // processes the remaining Events rows.
                    process.DetachAllConditions();
                    return;
                }

                // For any type other than AllEvents, only the named event is detached. If the event
                // does not resolve, nothing happens.
                ElementEvent processEvent = ElementResolver.ResolveChangeoverMatrixByProperty(token, eventNamePropertyInstance, index);
                // An event name that does not resolve leaves the process's conditions unchanged,
                // without a trace.
                if (processEvent != null)
                {
                    if (token.TraceFlag)
                    {
                        string message = string.Format(FT.UnsubscribeResumed(), processEvent.GetHierarchicalName(), process.HierarchicalName);
                        token.traceMethod(token, ExperimentPhase.Member0, message);
                    }
                    // Only the condition for this one resolved event is removed from the process.
                    process.DetachCondition(processEvent);
                }
            }
        }

        /// <summary>
        /// Reports MainExit as the fixed routing when the process reference is constant for the
        /// element and the Events group has no rows. A DorvetecRuntimeException thrown during this
        /// check falls through to the base routing.
        /// </summary>
        protected internal override StepBase.ExitRouting GetStaticExitRoutingFor(ObjectRunSpace element)
        {
            try
            {
                if (((PropertyInstance)ProcessName2).IsConstantFor(element) && Events.GetRowCount(null, element, (ElementRunSpace)null) == 0)
                    return StepBase.ExitRouting.MainExit;
            } catch (DorvetecRuntimeException)
            {
            }

            return base.GetStaticExitRoutingFor(element);
        }

        public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
        {
            // Models saved with a version below 98 load SpecificEvent as the event type instead of the
            // current default, AllEvents.
            if (context.ModelVersion < 98)
            {
                // The enum name is stored as the raw string, as it is for the definition defaults.
                EventType.RawValue = UnSubscribeEventType.SpecificEvent.ToString();
            }

            base.LoadOldDefaultValuesForLoadFrom(context);
        }
        #endregion
    }

    /// <summary>
    /// Definition of the VisitNode step; it declares no properties and sets only a description.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Transporter")]
    internal class VisitNodeStep : TypedStep<VisitNodeStep>
    {
        public VisitNodeStep(ModelContext context) : base("VisitNode", context, null)
        {
            SetDescription(FT.VisitNodeStepDescription());
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new VisitNodeInstance(name, Model);
        }
    }

    internal class VisitNodeInstance : DefinitionBase<VisitNodeStep>
    {
        public VisitNodeInstance(string name, ModelContext context) : base(name, context)
        {
        }

        #region Implementation of StepBase
        /// <summary>
        /// Resolves the traveling entity from the token's associated object and the transfer node
        /// from its parent object; if either is missing, the token advances and nothing else
        /// happens.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            TravelingEntity entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, (EnumPropertyItem)null, false, false);
            TransferNode parentNode = ElementResolver.ResolveElement<TransferNode>(token, ElementResolver.ObjectType.ParentObject, (EnumPropertyItem)null, false, false);

            // Check for valid conditions
            if (entity == null || parentNode == null)
            {
                PrimaryExit.Advance(token, false);
                return;
            }

            // An entity whose outgoing node is not this node triggers an error report, and this
            // method's code does not return after the report.
            if ((object)entity.OutgoingNode != (object)parentNode)
            {
                ErrorReporter.Report(token, string.Format(FT.VisitNodeMoveIllegal(), entity.HierarchicalName, parentNode.HierarchicalName));
            }

            // The entity's visit process runs only when it exists and has routable exits;
            // otherwise the token just advances.
            ProcessFlow process = entity.GetVisitProcess();
            if (process != null && process.HasRoutableExits)
            {
                // The new token is created for the entity at this node and is given the entity's
                // table rows.
                TokenRunSpace runner = process.CreateToken(token, (StepBase)null, entity, parentNode, (Entity2)null, (LotAllocation)null, entity.TableRows);

                // The current token subscribes to the new runner before it is executed.
                token.Subscribe(runner, (EventHandler<ElementEventArgs>)null);

                if (token.TraceFlag)
                {
                    string message = string.Format(FT.VisitNodeEntityHasBeenVisited(), process.HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }

                // The visit process is started before the current token advances out of this step.
                process.ExecuteToken(runner);
            }
            PrimaryExit.Advance(token, false);
        }
        #endregion
    }

    /// <summary>
    /// Definition of the Wait step: a single event name and condition, a repeating Events group of
    /// name and condition pairs, and a TokenWaitAction option whose default is AnyEventOccurs.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Common Steps")]
    internal class WaitStep : TypedStep<WaitStep>
    {
        public WaitStep(ModelContext context) : base("Wait", context, null)
        {
            SetDescription(FT.WaitStepDescription());

            ElementEventDefinition eventName = new ElementEventDefinition("EventName") { DisplayName = FT.WaitEventNameDisplayName(), Description = FT.WaitEventNameDescription(), CategoryName = FT.CategoryBasicLogic(), DefaultString = string.Empty, RequiredValue = false };
            ExpressionPropertyDefinition eventCondition = new ExpressionPropertyDefinition("EventCondition") { DisplayName = FT.WaitEventConditionDisplayName(), Description = FT.WaitEventConditionDescription(), CategoryName = FT.CategoryBasicLogic(), DefaultString = string.Empty, RequiredValue = false };
            RepeatingPropertyDefinition events = new RepeatingPropertyDefinition("Events", this) { DisplayName = FT.WaitEventsDisplayName(), Description = FT.WaitEventsDescription(), CategoryName = FT.CategoryBasicLogic(), RequiredValue = false };
            ElementEventDefinition eventsEventName = new ElementEventDefinition("EventsEventName") { DisplayName = FT.WaitEventNameDisplayName(), Description = FT.WaitEventNameDescription(), CategoryName = FT.CategoryBasicLogic(), DefaultString = string.Empty, RequiredValue = false };
            ExpressionPropertyDefinition eventsEventCondition = new ExpressionPropertyDefinition("EventsEventCondition") { DisplayName = FT.WaitEventConditionDisplayName(), Description = FT.WaitEventConditionDescription(), CategoryName = FT.CategoryBasicLogic(), DefaultString = string.Empty, RequiredValue = false };
            // Child order fixes the slots read by WaitInstance.Execute: slot 0 is the event name
            // and slot 1 is the condition.
            events.ChildDefinitions.Add(eventsEventName);
            events.ChildDefinitions.Add(eventsEventCondition);
            EnumPropertyDefinition tokenWaitAction = new EnumPropertyDefinition("TokenWaitAction", typeof(WaitTokenWaitAction)) { DisplayName = FT.WaitTokenWaitActionDisplayName(), Description = FT.WaitTokenWaitActionDescription(), CategoryName = FT.CategoryAdvancedOptions(), DefaultString = WaitTokenWaitAction.AnyEventOccurs.ToString() };

            GetPropertyDefinitions().Add(eventName);
            GetPropertyDefinitions().Add(eventCondition);
            GetPropertyDefinitions().Add(events);
            GetPropertyDefinitions().Add(tokenWaitAction);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new WaitInstance(name, Model);
        }
    }

    internal class WaitInstance : DefinitionBase<WaitStep>
    {
        public WaitInstance(string name, ModelContext context) : base(name, context)
        {
        }

        public EventNameProperty EventName { get; private set; }

        public ExpressionProperty EventCondition { get; private set; }

        public RepeatGroup Events { get; private set; }

        public EnumPropertyItem TokenWaitAction { get; private set; }

        /// <summary>
        /// The summary is the raw, unevaluated text of the top-level event name.
        /// </summary>
        public override string GetSummary()
        {
            return EventName.RawValue;
        }

        #region Implementation of StepBase

        protected override void BindToPropertyInstances()
        {
            EventName = propertyGroup.Find(p => p.Name == "EventName", RuleOrigin.Code) as EventNameProperty;
            EventCondition = propertyGroup.Find(p => p.Name == "EventCondition", RuleOrigin.Code) as ExpressionProperty;
            Events = propertyGroup.Find(p => p.Name == "Events", RuleOrigin.Code) as RepeatGroup;
            TokenWaitAction = propertyGroup.Find(p => p.Name == "TokenWaitAction", RuleOrigin.Code) as EnumPropertyItem;
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Acquires a pooled WaitSubscription for the token and wait action, subscribes the
        /// top-level event, and then subscribes each Events row. The token does not advance here
        /// when at least one subscription exists; the subscription's event callback advances it
        /// later.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            WaitSubscription waitContext = ((ElementRunSpace)token).GetRunSpaceContext().GetWaitSubscriptionPool().Acquire(token, (WaitTokenWaitAction)TokenWaitAction.GetEnumValue(token, token.ParentObjectRunSpace2));
            waitContext.Start(new ResolvedSlot<EventNameProperty>(EventName), new ResolvedSlot<ExpressionProperty>(EventCondition));
            int size = Events.GetRowCount(token, token.ParentObjectRunSpace2, (ElementRunSpace)null);
            if (size > 0)
            {
                // The Events table path is resolved once, and every row's subscription gets that
                // same source.
                TableSource source = ElementResolver.ResolvePath(token, Events);
                for (int i = 0; i < size; i++)
                {
                    using (TableCellCursor indices = Events.GetRow(i, token, token.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.Runtime))
                    {
                        ResolvedSlot<EventNameProperty> eventNamePropertyInstance = indices.GetSlot<EventNameProperty>(0);
                        ResolvedSlot<ExpressionProperty> eventConditionPropertyInstance = indices.GetSlot<ExpressionProperty>(1);

                        waitContext.SubscribeEvents(eventNamePropertyInstance, eventConditionPropertyInstance, source, i);
                    }
                }
            }

            // No triggers means no event name resolved or the token could skip every event, so the
            // subscription goes back to the pool and the token continues at once.
            if (waitContext.Subscriptions.Count == 0)
            {
                waitContext.Dispose();
                PrimaryExit.Advance(token, false);
                return;
            }

            if (token.TraceFlag)
            {
                // The AllEventsOccur action uses a different trace message; both messages report
                // the number of active subscriptions.
                string message = string.Format(waitContext.WaitAction == WaitTokenWaitAction.AllEventsOccur ? FT.WaitReplaceToken() : FT.WaitSubscribedToken(),
                   waitContext.Subscriptions.Count.ToString());
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
        }

        /// <summary>
        /// For models whose version is below 47, a saved property named ReleaseCondition loads into
        /// EventCondition; all other names use the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
        {
            // ReleaseCondition
            if (context.ModelVersion < 47 && NameComparer.AreEqual(name, "ReleaseCondition"))
            {
                return EventCondition;
            }

            return base.GetPropertyForLoad(name, context);
        }

        /// <summary>
        /// Reports MainExit as the fixed routing when the event name is constant for the element
        /// and there are no Events rows. A DorvetecRuntimeException thrown during this check falls
        /// through to the base routing.
        /// </summary>
        protected internal override StepBase.ExitRouting GetStaticExitRoutingFor(ObjectRunSpace element)
        {
            try
            {
                if (((PropertyInstance)EventName).IsConstantFor(element) && Events.GetRowCount(null, element, (ElementRunSpace)null) == 0)
                    return StepBase.ExitRouting.MainExit;
            } catch (DorvetecRuntimeException)
            {
            }

            return base.GetStaticExitRoutingFor(element);
        }

        #endregion
    }

    /// <summary>
    /// Holds one waiting token's event triggers and its wait action, along with handlers on the
    /// token's agent or traveling entity that end the wait when the token is deferred. Dispose
    /// hands the object back to the wait subscription pool instead of destroying it.
    /// </summary>
    internal class WaitSubscription : IDisposable
    {
        #region Properties
        public TokenRunSpace Owner { get; private set; }

        public WaitTokenWaitAction WaitAction { get; private set; }

        /// <summary>
        /// Set from outside this class and cleared by Release.
        /// </summary>
        internal WaitSubscription Parent { get; set; }

        /// <summary>
        /// Triggers that are still pending; OnEventFired removes each one as it fires.
        /// </summary>
        private readonly List<EventTrigger> _list = new List<EventTrigger>();

        /// <summary>
        /// Read-only view over _list created in the constructor, so its Count follows every add and
        /// remove.
        /// </summary>
        private readonly ReadOnlyList<EventTrigger> _subscriptions;

        public ReadOnlyList<EventTrigger> Subscriptions
        {
            get { return _subscriptions; }
        }
        #endregion

        private Agent2 _agent;
        /// <summary>
        /// The callbacks are stored once so the same delegate instances are passed when handlers
        /// are added and removed.
        /// </summary>
        private readonly EventHandler<EventFiredArgs> _eventFiredCallback;
        private readonly EventHandler _agentCallback;
        private readonly EventHandler _entityCallback;

        public WaitSubscription()
        {
            _subscriptions = ItemSetFactory.Create<EventTrigger>(_list);
            _eventFiredCallback = OnEventFired;
            _agentCallback = OnAgentChanged;
            _entityCallback = OnEntityChanged;
        }

        /// <summary>
        /// Initialize context settings
        /// </summary>
        internal void Initialize(TokenRunSpace token, WaitTokenWaitAction action)
        {
            // When the owner's parent link is an agent with a size binding pending, the owner
            // leaves first and the handler is attached to size index changes; otherwise it goes on
            // the agent's initialized event. A traveling entity parent gets an initialized
            // handler.
            Owner = token;
            WaitAction = action;

            Agent2 agent = Owner.ParentLink as Agent2;
            if (agent != null)
            {
                _agent = agent;
                if (_agent.IsSizeBindingPending())
                {
                    Owner.Leave(null);
                    _agent.AddSizeIndexChangedHandler(_agentCallback);
                }
                else
                {
                    _agent.AddInitializedHandler(_agentCallback);
                }
            }

            TravelingEntity entity = Owner.ParentLink as TravelingEntity;
            if (entity != null)
            {
                entity.AddInitializedHandler(_entityCallback);
            }
        }

        /// <summary>
        /// Subscribes the step's own event with index -1 and an empty table source, since it does
        /// not come from an Events row.
        /// </summary>
        public void Start(ResolvedSlot<EventNameProperty> eventNamePropertyInstance, ResolvedSlot<ExpressionProperty> eventConditionPropertyInstance)
        {
            // Initialize within own step context
            SubscribeEvents(eventNamePropertyInstance, eventConditionPropertyInstance, TableSource.Empty, -1);
        }

        /// <summary>
        /// Adds at most one trigger. Nothing is added when the event does not resolve for this
        /// index or when the owner can skip waiting for it.
        /// </summary>
        public void SubscribeEvents(ResolvedSlot<EventNameProperty> eventNamePropertyInstance, ResolvedSlot<ExpressionProperty> eventConditionPropertyInstance,
            TableSource source, int index)
        {
            ElementEvent processEvent = ElementResolver.ResolveChangeoverMatrixByProperty(Owner, eventNamePropertyInstance, index);
            if (processEvent == null)
                return;

            if (Owner.CanSkipWaitingFor(processEvent))
            {
                return;
            }

            // The trigger carries the condition, table source and row index, and it calls
            // OnEventFired when the event fires.
            EventTrigger subscription = processEvent.Subscribe(Owner, eventConditionPropertyInstance, source, index, _eventFiredCallback, true);
            _list.Add(subscription);

            if (Owner.TraceFlag)
            {
                string message = string.Format(FT.WaitSubscribeToEvent(), processEvent.GetHierarchicalName());
                Owner.traceMethod(Owner, ExperimentPhase.Member0, message);
            }
        }

        /// <summary>
        /// Removes the trigger that fired and restores table rows carried by the event into the
        /// owner. With AllEventsOccur and three triggers, the first two firings only remove their
        /// triggers, and the third empties the list and advances the token.
        /// </summary>
        private void OnEventFired(object sender, EventFiredArgs e)
        {
            _list.Remove(e.Subscriber());
            if (e.ParentRunSpace() != null)
                Owner.TableRows.Restore(e.ParentRunSpace(), e.TableRowReferences(), (FenceSpec)e.Index(), Owner);

            if (WaitAction == WaitTokenWaitAction.AnyEventOccurs || _list.Count == 0)
            {
                if (Owner.TraceFlag)
                {
                    Owner.traceMethod(Owner, ExperimentPhase.Member0, FT.WaitTimeoutEntry());
                }
                // The advance happens before Dispose, because Dispose reaches the pool through
                // Owner and Release sets Owner to null.
                Owner.simulationHost.PrimaryExit.Advance(Owner);

                Dispose();
            }
        }

        /// <summary>
        /// Ends the wait through Dispose when the owner is deferred at the time the agent event
        /// fires.
        /// </summary>
        private void OnAgentChanged(object sender, EventArgs e)
        {
            if (Owner.IsDeferred())
            {
                Dispose();
            }
        }

        /// <summary>
        /// Same rule for the traveling entity: a deferred owner ends the wait.
        /// </summary>
        private void OnEntityChanged(object sender, EventArgs e)
        {
            if (Owner.IsDeferred())
            {
                Dispose();
            }
        }

        /// <summary>
        /// Disables and drops every remaining trigger, then detaches the agent and entity handlers
        /// and disposes the owner through its process if it is deferred. References are cleared
        /// last, because every earlier step reads Owner.
        /// </summary>
        internal void Release()
        {
            // Disable runs while _list is being enumerated, so it must not add to or remove from
            // _list.
            foreach (EventTrigger subscription in _list)
            {
                subscription.Disable();
            }
            _list.Clear();

            if (_agent != null)
            {
                // Which agent handler is removed depends on whether ParentLink is null at release
                // time.
                if (Owner.ParentLink == null)
                {
                    _agent.RemoveSizeIndexChangedHandler(_agentCallback);
                }
                else
                {
                    _agent.RemoveInitializedHandler(_agentCallback);
                }
            }

            TravelingEntity entity = Owner.ParentLink as TravelingEntity;
            if (entity != null)
            {
                entity.RemoveInitializedHandler(_entityCallback);
            }

            if (Owner.IsDeferred())
            {
                Owner.GetProcess().DisposeToken(Owner);
            }

            _agent = null;
            Owner = null;
            Parent = null;
        }

        /// <summary>
        /// Requires Owner to be set, because the pool is found through the owner's run space
        /// context.
        /// </summary>
        public void Dispose()
        {
            ((ElementRunSpace)Owner).GetRunSpaceContext().GetWaitSubscriptionPool().Release(this);
        }
    }
}
