/*
 * Creates per-element run-space state and keeps a reference to one element in step with that
 * element's observer. RunSpaceFactory picks the state type for each definition.
 * ElementReferenceState sends every change of the reference through SetReference, which moves the
 * change subscription and the added/removed notices from the old element to the new one. When the
 * observed element reports a change, the reference is cleared.
 */
using System;
using App.EnumCache;
using App.Sessions;
using o;
using PooledBuffers;
using Rules;
using Statistics;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using EvaluationContext = App.Model.StateRunSpace;
using ExpressionResult = Engine.ExpressionValue;

namespace App.Sessions
{
    internal class RunSpaceFactory : StateInstanceBase
    {
        public RunSpaceFactory(EntityTypeState master, ParameterContext parent)
            : base(master, parent)
        {
        }

        public override EvaluationContext CreateStateRunSpace(ElementRunSpaceBase definition)
        {
            // Both state types get this factory and the same definition; only UseExtendedState
            // decides between them.
            if (UseExtendedState())
            {
                return new ExtendedElementReferenceState(this, definition);
            }
            return new ElementReferenceState(this, definition);
        }
    }
}
namespace App.EnumCache
{
    internal class ElementReferenceState : ParameterRegistryBase<ElementRunSpaceBase, ElementReferenceDescriptor>
    {
        /// <summary>
        /// Created lazily and kept, so the handler removed from an old observer is the same
        /// instance that was added.
        /// </summary>
        private EventHandler observerChangedHandler;

        public ElementReferenceState(RunSpaceFactory model, ElementRunSpaceBase definition)
            : base(model, definition)
        {
        }

        private EventHandler GetObserverChangedHandler()
        {
            if (observerChangedHandler == null)
            {
                observerChangedHandler = new EventHandler(OnObservedElementChanged);
            }
            return observerChangedHandler;
        }

        internal override void InitializeStateImpl(EvaluationContext.StateInitialization state)
        {
            // Clearing first detaches from any element still held and sends its removal notice
            // before the base initialization runs.
            SetReference((ElementRunSpaceBase)null);
            base.InitializeStateImpl(state);
        }

        private void SetReference(ElementRunSpaceBase value)
        {
            // Reference comparison: assigning the element already held does nothing, so the
            // handler is not added twice and no extra added notice is sent.
            if ((object)StoredValue != (object)value)
            {
                // Order matters: unsubscribe from and notify the old element before storing, then
                // subscribe to and notify the new one. Null observers are skipped.
                global::AgentModel.Agent2 oldObserver = ElementObserverRegistry.GetObserver(StoredValue);
                if (oldObserver != null)
                {
                    oldObserver.RemoveChangedHandler(GetObserverChangedHandler());
                }
                StoredValue?.NotifyReferenceRemoved();
                StoredValue = value;
                global::AgentModel.Agent2 newObserver = ElementObserverRegistry.GetObserver(StoredValue);
                if (newObserver != null)
                {
                    newObserver.AddChangedHandler(GetObserverChangedHandler());
                }
                StoredValue?.NotifyReferenceAdded();
            }
        }

        protected override void CopyFromCore(EvaluationContext source)
        {
            // Copies only the reference and raises no change notification.
            SetReference(((ElementReferenceState)source).StoredValue);
        }

        public ElementRunSpaceBase GetReference()
        {
            return StoredValue;
        }

        public void AssignReference(ElementRunSpaceBase value)
        {
            SetReference(value);
            // Unlike the notification-free setter, this reports a value change after the reference
            // is swapped.
            NotifyChanged(EvaluationContext.ChangeKind.Value, -1);
        }

        public override ExpressionResult ExpressionValue
        {
            get
            {
                return base.ExpressionValue;
            }
            set
            {
                ElementRunSpaceBase value2 = value.ToElement();
                SetReference(value2);
                NotifyChanged(EvaluationContext.ChangeKind.Value, -1);
            }
        }

        public override object TableValue(IUnitStatisticsSource source)
        {
            if (StoredValue == null)
            {
                // An empty reference is shown as "[None]", otherwise the element's name.
                return "[None]";
            }
            return StoredValue.Name;
        }

        public override void SetTableValue(object tableValue, IUnitStatisticsSource source)
        {
        }

        public override void SetExpressionValueWithoutRunSpaceNotifications(ExpressionResult obj)
        {
            // Direct cast with no change notification, though subscriptions still move.
            SetReference((ElementRunSpaceBase)obj);
        }

        public override global::Dorvetec.ExpressionResultType ExpressionType
        {
            get
            {
                return global::Dorvetec.ExpressionResultType.ElementReference;
            }
        }

        private void OnObservedElementChanged(object sender, EventArgs e)
        {
            // Clearing also unsubscribes from this observer and sends the removal notice, but
            // raises no NotifyChanged.
            SetReference((ElementRunSpaceBase)null);
        }
    }
}
