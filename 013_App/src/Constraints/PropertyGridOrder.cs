/*
 * Links event definitions to run-time events and manages the triggers that react to them.
 * EventDefinitionBinding resolves its definition to the matching ElementEvent in a run space by
 * the definition's index. EventTrigger holds one subscription: Fire checks an optional condition,
 * counts the firing, disables single-fire triggers and then calls the handler with an
 * EventFiredArgs. EventTriggerPool recycles triggers through a singly linked free list threaded
 * through each trigger's next field. Acquire pops a trigger or allocates one and initializes it,
 * and Release resets it and pushes it back.
 */
using System;
using App.Bindings;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Storage;
using App.Support;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
////////////////////////////////////////////////////////////////////////////////
namespace Constraints
{
    /// <summary>
    /// Pairs an event definition with an EventBindingList category. SetDefinition repoints it without creating a
    /// new binding.
    /// </summary>
    internal class EventDefinitionBinding
    {
        /// <summary>
        /// Public and replaceable through SetDefinition. ResolveTrigger reads the index on each
        /// call, so repointing changes which run-space event is resolved.
        /// </summary>
        public EventDefinition definition;
        public EventBindingList bindingContext;
        //////////////////////////////////////////////////////////////////////////////////
        public EventDefinitionBinding(EventDefinition gridObject, EventBindingList category)
        {
            definition = gridObject;
            bindingContext = category;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public ElementEvent ResolveTrigger(ElementRunSpace runSpace)
        {
            // Looks up the event by the definition's index in the run space's EventRunSpaces, so
            // the index must be in range for that run space.
            return runSpace.EventRunSpaces[definition.index];
        }
        //////////////////////////////////////////////////////////////////////////////////
        internal void SetDefinition(EventDefinition value)
        {
            definition = value;
        }
    }
    //////////////////////////////////////////////////////////////////////////
    internal class EventTrigger
    {
        private IRunSpaceContext runSpace;
        private ElementEvent trigger;
        private TableSource tableSource;
        private EventHandler<EventFiredArgs> handler;
        /// <summary>
        /// Optional condition. When HasValue() is false, every call to Fire on an enabled trigger
        /// reaches the handler.
        /// </summary>
        private ResolvedSlot<ExpressionProperty> condition;
        private ObjectRunSpace conditionRunSpace;
        /// <summary>
        /// Number of firings that passed the condition check; it returns to 0 only through Reset.
        /// </summary>
        private int firedCount;
        /// <summary>
        /// When set, the first firing that passes the condition disables the trigger.
        /// </summary>
        private bool singleFire;
        private bool enabled;
        /// <summary>
        /// Link used by EventTriggerPool's free list.
        /// </summary>
        private EventTrigger next;
        /// <summary>
        /// Holds -1 until Initialize runs, and again after Reset.
        /// </summary>
        private int index;

        /////////////////////////////////////////////////////////////////////////////////
        public EventTrigger()
        {
            index = -1;
        }
        //////////////////////////////////////////////////////////////////////////
        internal void Initialize(IRunSpaceContext runSpace, ElementEvent trigger, ResolvedSlot<ExpressionProperty> eventConditionPropertyInstance, ObjectRunSpace conditionRunSpace, TableSource tableSource, int index, EventHandler<EventFiredArgs> handler, bool singleFire)
        {
            this.SetRunSpace(runSpace);
            this.SetTrigger(trigger);
            condition = eventConditionPropertyInstance;
            this.conditionRunSpace = conditionRunSpace;
            this.SetTableSource(tableSource);
            this.SetIndex(index);
            this.handler = handler;
            this.SetSingleFire(singleFire);
            // Each acquired trigger starts enabled. Reset leaves enabled and singleFire alone, so
            // Initialize sets both every time.
            this.SetEnabled(true);
        }
        //////////////////////////////////////////////////////////////////////////
        public IRunSpaceContext GetRunSpace()
        {
            return runSpace;
        }
        //////////////////////////////////////////////////////////////////////////
        private void SetRunSpace(IRunSpaceContext value)
        {
            runSpace = value;
        }
        //////////////////////////////////////////////////////////////////////////
        public ElementEvent GetTrigger()
        {
            return trigger;
        }
        //////////////////////////////////////////////////////////////////////////
        private void SetTrigger(ElementEvent value)
        {
            trigger = value;
        }
        //////////////////////////////////////////////////////////////////////////
        public TableSource GetMode()
        {
            return tableSource;
        }

        public TableSource GetTableSource() => GetMode();
        //////////////////////////////////////////////////////////////////////////
        private void SetTableSource(TableSource value)
        {
            tableSource = value;
        }
        //////////////////////////////////////////////////////////////////////////
        public int GetIndex()
        {
            return index;
        }

        public int GetFence() => GetIndex();
        //////////////////////////////////////////////////////////////////////////
        private void SetIndex(int value)
        {
            index = value;
        }
        //////////////////////////////////////////////////////////////////////////
        internal void Fire(ObjectRunSpace associatedRunSpace, ObjectRunSpace contextRunSpace, Table2 table, ObjectRunSpace parentRunSpace, int position)
        {
            // A trigger that is disabled, by Disable or after a single-fire firing, ignores calls.
            if (!this.IsEnabled())
                return;

            // The firing is suppressed only when TestCondition is true and the condition evaluates
            // to 0 or less. So 1.5 fires, 0 does not, and a false TestCondition lets the firing
            // through.
            if (condition.HasValue())
            {   TokenRunSpace token = this.GetRunSpace() as TokenRunSpace;
                // A token run space evaluates the condition directly; any other run space goes
                // through a pooled proxy.
                if (token != null)
                {   if (condition.TestCondition(token, conditionRunSpace, this.GetIndex()) && (double)condition.Evaluate(token, conditionRunSpace, this.GetIndex()) <= 0.0)
                        return;
                }
                else
                {   using (ElementRunSpaceProxy proxy = this.GetTrigger().GetRunSpace().GetRunSpaceContext().GetRunSpacePool().A(associatedRunSpace ?? this.GetRunSpace().AssociatedObjectRunSpace, contextRunSpace ?? this.GetRunSpace().ContextElementRunSpace, this.GetRunSpace().ParentObjectRunSpace, this.GetRunSpace().GetTableRowReferences()))
                    {
                        // The proxy uses the associated and context run spaces passed in, falling
                        // back to the trigger run space's own ones when they are null, and it is
                        // disposed when the using block ends.
                        if (condition.TestCondition(proxy, conditionRunSpace, this.GetIndex()) && (double)condition.Evaluate(proxy, conditionRunSpace, this.GetIndex()) <= 0.0)
                            return;
                    }
                }
            }
            // The counter rises before the handler runs, so the handler already sees its own
            // firing counted.
            int count = this.GetCounter();
            this.SetCounter(count + 1);
            // IsFired returns the single-fire flag. Disabling happens before the handler is
            // called, so a Fire reentered from the handler returns at once.
            if (this.IsFired())
                this.SetEnabled(false);
            // The delegate is copied to a local before the null check and the call.
            EventHandler<EventFiredArgs> eventHandler = handler;
            if (eventHandler == null)
                return;
            // The trigger is passed as the sender. The args carry the run spaces exactly as Fire
            // received them, not the fallbacks used for the condition.
            eventHandler(this.GetTrigger(), new EventFiredArgs(this.GetTrigger(), this, associatedRunSpace, contextRunSpace, table, parentRunSpace, position));
        }
        //////////////////////////////////////////////////////////////////////////
        public int GetCounter()
        {
            return firedCount;
        }
        //////////////////////////////////////////////////////////////////////////
        private void SetCounter(int value)
        {
            firedCount = value;
        }
        //////////////////////////////////////////////////////////////////////////
        public bool IsFired()
        {
            return singleFire;
        }
        //////////////////////////////////////////////////////////////////////////
        private void SetSingleFire(bool value)
        {
            singleFire = value;
        }
        //////////////////////////////////////////////////////////////////////////
        public bool IsEnabled()
        {
            return enabled;
        }
        //////////////////////////////////////////////////////////////////////////
        private void SetEnabled(bool value)
        {
            enabled = value;
        }
        //////////////////////////////////////////////////////////////////////////
        public EventTrigger GetNext()
        {
            return next;
        }
        //////////////////////////////////////////////////////////////////////////
        public void SetNext(EventTrigger withValue)
        {
            next = withValue;
        }
        //////////////////////////////////////////////////////////////////////////
        public void Disable()
        {
            // Only clears enabled: the trigger keeps its other state and is not returned to the
            // pool until Release.
            this.SetEnabled(false);
        }
        //////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// call for pooling
        /// </summary>
        internal void Reset()
        {
            // Drops the references to the run space, trigger, condition and handler, so a pooled
            // trigger holds none of them. enabled and singleFire are left for Initialize to set.
            this.SetRunSpace(null);
            this.SetTrigger(null);
            condition = ResolvedSlot<ExpressionProperty>.Empty;
            conditionRunSpace = null;
            this.SetTableSource(TableSource.Empty);
            this.SetIndex(-1);
            handler = null;
            this.SetCounter(0);
            this.SetNext(null);
        }
        //////////////////////////////////////////////////////////////////////////////////
    }
    //////////////////////////////////////////////////////////////////////////
    internal class EventTriggerPool
    {
        /// <summary>
        /// Head of the free list; null when the pool is empty.
        /// </summary>
        private EventTrigger pooled;
        //////////////////////////////////////////////////////////////////////////
        public EventTriggerPool()
        {
        }
        //////////////////////////////////////////////////////////////////////////////////
        public EventTrigger Acquire(IRunSpaceContext runSpace, ElementEvent trigger, ResolvedSlot<ExpressionProperty> eventConditionPropertyInstance, ObjectRunSpace conditionRunSpace, TableSource tableSource, int index, EventHandler<EventFiredArgs> handler, bool singleFire)
        {
            EventTrigger en;
            // An empty pool allocates a new trigger. Otherwise the head is popped and its link
            // cleared, so the reused trigger carries no stale next.
            if (pooled == null)
            {
                en = new EventTrigger();
            }
            else
            {
                en = pooled;
                pooled = en.GetNext();
                en.SetNext(null);
            }

            // New and reused triggers both go through Initialize, so callers get the same starting
            // state either way.
            en.Initialize(runSpace, trigger, eventConditionPropertyInstance, conditionRunSpace, tableSource, index, handler, singleFire);
            return en;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public void Release(EventTrigger withValue)
        {
            // Reset has to come before linking because it sets next to null; the trigger is then
            // pushed onto the head. Each trigger must be released at most once per Acquire and not
            // used afterwards, because it may be handed out again.
            withValue.Reset();
            withValue.SetNext(pooled);
            pooled = withValue;
        }
        //////////////////////////////////////////////////////////////////////////////////
    }
}
