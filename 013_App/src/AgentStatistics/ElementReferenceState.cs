/*
 * Keeps one element reference per array slot of a state variable and keeps each slot linked to the
 * agent that owns the referenced element. Every write passes through SetValue. When a slot's
 * element changes, SetValue detaches the handler from the old element's agent, tells the old
 * element its reference was removed, stores the new element, attaches a handler to the new
 * element's agent and tells the new element it was referenced. When an attached agent raises its
 * size/index changed event, the handler clears that slot to null. Initialization, copying and
 * positional writes all go through SetValue, so these notifications stay paired.
 */
using System;
using System.Collections.Generic;
using Dorvetec;
using AgentModel;
using App.Bindings;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Tables;
using AutoCompleteProviders;
using Csv;
using Engine;

namespace AgentStatistics
{
    /// <summary>
    /// Converts slot values to and from expression values and display text, and compares slots by
    /// identity. Every slot starts as null.
    /// </summary>
    internal class ElementReferenceFormatter : IValueComparer<ElementRunSpace>, IEqualityComparer<ElementRunSpace>
    {
        /// <summary>
        /// The current value, the index and the state are ignored, so the result depends only on
        /// the element that value holds.
        /// </summary>
        public ElementRunSpace FromExpressionResult(ElementRunSpace current, ExpressionValue value, int index, StateRunSpace state)
        {
            return value.GetElement();
        }

        public ExpressionValue ToExpressionResult(ElementRunSpace value, int index, StateRunSpace state)
        {
            return (ExpressionValue)value;
        }

        public string FormattedValue(IUnitContext context, ElementRunSpace value, int index, StateRunSpace state)
        {
            // An empty slot is shown as the literal "[None]" rather than an empty name.
            if (value == null)
            {
                return "[None]";
            }
            return value.Name;
        }

        public ElementRunSpace GetInitialValue(StateRunSpace state, ObjectRunSpace runSpace)
        {
            return null;
        }

        /// <summary>
        /// Both operands are cast to object so that == compares references and bypasses any
        /// operator defined on ElementRunSpace.
        /// </summary>
        public bool Equals(ElementRunSpace first, ElementRunSpace second)
        {
            return (object)first == (object)second;
        }

        public int GetHashCode(ElementRunSpace value)
        {
            return value.GetHashCode();
        }
    }

    /// <summary>
    /// Finds the agent for an element by walking up ParentObjectRunSpace2 until it meets an Agent2.
    /// It returns null when the input is null or the chain ends without an agent. For example, an
    /// element whose parent is an Agent2 returns that parent.
    /// </summary>
    internal static class ElementReferenceResolver
    {
        public static Agent2 ResolveReference(ElementRunSpace runSpace)
        {
            if (runSpace == null)
            {
                return null;
            }
            var agent = runSpace as Agent2;
            if (agent != null)
            {
                return agent;
            }
            return ResolveReference(runSpace.ParentObjectRunSpace2);
        }
    }

    internal class ElementReferenceState : ArrayInitializationBase<ElementRunSpace, ElementReferenceFormatter>
    {
        /// <summary>
        /// Maps a slot index to the handler attached for it. Removal builds a new EventHandler from
        /// the same handler instance, and delegates with the same target and method compare equal,
        /// so the stored instance is what lets SetValue detach the subscription it made.
        /// </summary>
        private readonly Dictionary<int, ReferenceChangeHandler> handlers = new Dictionary<int, ReferenceChangeHandler>();
        public ElementReferenceState(ElementTable table, ElementRunSpace runSpace) : base(table, runSpace) { }

        /// <summary>
        /// The property is evaluated against the run space. Any result that is not an element
        /// reference is turned into a null element, so a non-element initial value leaves the slot
        /// empty.
        /// </summary>
        protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace)
        {
            ExpressionValue value = (ExpressionValue)property.F(null, runSpace);
            if (value.ResultType == ExpressionResultType.ElementReference)
            {
                return value;
            }
            return new ExpressionValue((ElementRunSpace)null);
        }

        /// <summary>
        /// Applies the same rule to the repeat-group row at index: only element-reference results
        /// survive.
        /// </summary>
        protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ResolvedSlot<PropertyInstance> prop, int index, ObjectRunSpace runSpace)
        {
            ExpressionValue value = (ExpressionValue)prop.Evaluate((IRunSpaceContext)null, runSpace, index);
            if (value.ResultType == ExpressionResultType.ElementReference)
            {
                return value;
            }
            return new ExpressionValue((ElementRunSpace)null);
        }

        internal override void InitializeStateImpl(StateRunSpace.InitializationKind kind)
        {
            // Each slot is cleared through SetValue before the base reinitializes. This detaches
            // the agent handlers and fires NotifyReferenceRemoved for the old elements, which a
            // plain reset of the array would skip.
            if (fFW != null)
            {
                for (int index = 0; index < fFW.GetCount(); index++)
                {
                    SetValue(index, null);
                }
            }
            base.InitializeStateImpl(kind);
        }

        protected override void SetValue(int index, ElementRunSpace value)
        {
            if (fFW == null)
            {
                return;
            }
            // An identity check makes a write of the element already stored a no-op, so no
            // removed/added notification pair fires for it.
            if ((object)fFW.GetValue((long)index) != (object)value)
            {
                // The previous agent must be resolved before the slot is overwritten, because
                // afterwards the old element can no longer be reached.
                var previousAgent = ElementReferenceResolver.ResolveReference(fFW.GetValue((long)index));
                if (previousAgent != null)
                {
                    ReferenceChangeHandler handler = null;
                    if (handlers.TryGetValue(index, out handler))
                    {
                        previousAgent.RemoveSizeIndexChangedHandler(new EventHandler(handler.OnReferenceChanged));
                        // The entry is set to null rather than removed, so the key stays in the
                        // dictionary until a later write attaches a new handler.
                        handlers[index] = null;
                    }
                }
                // The old element is told it lost this reference before the new element is stored.
                fFW.GetValue((long)index)?.NotifyReferenceRemoved();
                fFW.SetValue((long)index, value);
                var newAgent = ElementReferenceResolver.ResolveReference(fFW.GetValue((long)index));
                if (newAgent != null)
                {
                    // Each handler remembers its slot and owner, so an event from the agent clears
                    // exactly this slot.
                    var newHandler = new ReferenceChangeHandler(index, this);
                    newAgent.AddSizeIndexChangedHandler(new EventHandler(newHandler.OnReferenceChanged));
                    handlers[index] = newHandler;
                }
                fFW.GetValue((long)index)?.NotifyReferenceAdded();
            }
        }

        protected override void CopyFromCore(StateRunSpace source)
        {
            var other = source as ElementReferenceState;
            if (other.fFW != null)
            {
                // When the sizes match, the slots are overwritten in place, and SetValue skips
                // every slot that already holds the same element.
                if (fFW != null && fFW.GetCount() == other.fFW.GetCount())
                {
                    for (int index = 0; index < fFW.GetCount(); index++)
                    {
                        SetValue(index, other.fFW.GetValue((long)index));
                    }
                    return;
                }
                // When the sizes differ, the current slots are cleared first so that their
                // handlers and reference counts are released before the array is replaced.
                if (fFW != null)
                {
                    for (int index = 0; index < fFW.GetCount(); index++)
                    {
                        SetValue(index, null);
                    }
                }
                // A fresh array sized to the source's count is created, then filled through
                // SetValue so that the new references are registered.
                fFW = new BlockArray<ElementRunSpace>(other.fFW.GetCount(), 8192L);
                for (int index = 0; index < fFW.GetCount(); index++)
                {
                    SetValue(index, other.fFW.GetValue((long)index));
                }
            }
        }

        public override void SetValueAt(StateRunSpace.ArrayIndex arrayIndex, int position, ExpressionValue value)
        {
            // Position -1 means the whole slot is assigned. The element is stored through SetValue
            // and the base implementation still runs afterwards.
            if (position == -1)
            {
                SetValue(arrayIndex.Index, value.GetElement());
            }
            base.SetValueAt(arrayIndex, position, value);
        }

        public override void SetValueWithoutRunSpaceNotificationsAt(StateRunSpace.ArrayIndex arrayIndex, int position, ExpressionValue value)
        {
            // The local reference bookkeeping happens here even though the base call suppresses
            // run-space notifications.
            if (position == -1)
            {
                SetValue(arrayIndex.Index, value.GetElement());
            }
            base.SetValueWithoutRunSpaceNotificationsAt(arrayIndex, position, value);
        }

        public override ExpressionResultType ExpressionType
        {
            get
            {
                return ExpressionResultType.ElementReference;
            }
        }

        /// <summary>
        /// Binds one slot index to its owning state, so an agent event can clear that slot.
        /// </summary>
        private class ReferenceChangeHandler
        {
            private readonly int index;
            private readonly ElementReferenceState owner;
            public ReferenceChangeHandler(int index, ElementReferenceState owner)
            {
                this.index = index;
                this.owner = owner;
            }

            public void OnReferenceChanged(object sender, EventArgs e)
            {
                // Clearing through SetValue also detaches this handler from the agent and tells
                // the element its reference was removed.
                owner.SetValue(index, null);
            }
        }
    }
}
