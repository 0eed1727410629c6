/*
 * Keeps one element reference as table state and ties it to the agent that the reference resolves
 * to. Every change goes through SetReference, which moves the size-index-changed subscription from
 * the old agent to the new one and sends removal and addition notices to the old and new elements.
 * A size-index change on the referenced agent then clears the reference. Assigning through
 * AssignReference or the ExpressionValue setter notifies subscribers afterwards, while copying and
 * the no-notification setter do not.
 */
using System;

namespace AgentStatistics
{
    internal class DelayState : App.Tables.ExpressionResultConverter<App.Elements.ElementRunSpace, ElementReferenceFormatter>
    {
        private EventHandler sizeIndexChangedHandler;
        public DelayState(App.Elements.ElementTable property, App.Elements.ElementRunSpace runSpace) : base(property, runSpace)
        {
        }

        /// <summary>
        /// Creates the handler delegate on first use and returns that same instance afterwards, so
        /// attaching and detaching in SetReference both pass one object.
        /// </summary>
        private System.EventHandler GetSizeIndexChangedHandler()
        {
                    if (this.sizeIndexChangedHandler == null)
                    {
                        this.sizeIndexChangedHandler = new System.EventHandler(this.OnAgentSizeIndexChanged);
                    }
                    return this.sizeIndexChangedHandler;
        }

        internal override void InitializeStateImpl(App.Model.StateRunSpace.InitializationKind kind)
        {
            // Clearing first detaches the agent handler and sends the old element its removal
            // notice before the base class reinitializes.
            this.SetReference(null);
            base.InitializeStateImpl(kind);
        }

        private void SetReference(App.Elements.ElementRunSpace element)
        {
            // Returns early when the element is unchanged, so a repeated assignment neither
            // registers the handler twice nor sends extra notices; the old agent is resolved
            // before Value is overwritten because the resolver works from the current Value.
            if (this.Value != element)
            {
                global::AgentModel.Agent2 oldAgent = ElementReferenceResolver.ResolveReference(this.Value);
                if (oldAgent != null)
                {
                    oldAgent.RemoveSizeIndexChangedHandler(this.GetSizeIndexChangedHandler());
                }
                this.Value?.NotifyReferenceRemoved();
                this.Value = element;
                global::AgentModel.Agent2 newAgent = ElementReferenceResolver.ResolveReference(this.Value);
                if (newAgent != null)
                {
                    newAgent.AddSizeIndexChangedHandler(this.GetSizeIndexChangedHandler());
                }
                this.Value?.NotifyReferenceAdded();
            }
        }

        protected override void CopyFromCore(App.Model.StateRunSpace source)
        {
            // Copies through SetReference so the handler and notices follow the copied element;
            // subscribers are not notified on this path.
            this.SetReference(((DelayState)source).Value);
        }

        public App.Elements.ElementRunSpace GetReference()
        {
            return this.Value;
        }

        public void AssignReference(App.Elements.ElementRunSpace element)
        {
            this.SetReference(element);
            // Subscribers hear of the change only after the handler and element notices are
            // updated.
            this.NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
        }

        public override Engine.ExpressionValue ExpressionValue
        {
            get
            {
                return base.ExpressionValue;
            }
            set
            {
                App.Elements.ElementRunSpace element = (App.Elements.ElementRunSpace)value.GetElement();
                this.SetReference(element);
                this.NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
            }
        }

        public override object TableValue(App.Expressions3.IUnitContext context)
        {
            if (this.Value == null)
            {
                // A missing reference shows as the literal text [None] instead of an empty cell.
                return "[None]";
            }
            return this.Value.Name;
        }

        /// <summary>
        /// The value is ignored, so editing the table cannot change the reference.
        /// </summary>
        public override void SetTableValue(object value, App.Expressions3.IUnitContext context)
        {
        }

        public override void SetExpressionValueWithoutRunSpaceNotifications(Engine.ExpressionValue value)
        {
            this.SetReference((App.Elements.ElementRunSpace)value);
        }

        public override Dorvetec.ExpressionResultType ExpressionType
        {
            get
            {
                return Dorvetec.ExpressionResultType.ElementReference;
            }
        }

        /// <summary>
        /// Any size-index change on the referenced agent drops the reference, which also detaches
        /// this handler through SetReference.
        /// </summary>
        private void OnAgentSizeIndexChanged(object sender, System.EventArgs e)
        {
            this.SetReference(null);
        }
    }
}
