using Harvesting;
using App.Modeling;
using System;
using System.Linq;
using EvaluationResult = App.Elements.ElementRunSpace;
using ModelValue = App.Model.StateRunSpace;

namespace CollectionWrappers
{
    /// <summary>
    /// State variable which references objects in the Dorvetec facility. State value will be updated if the Dorvetec facility changed
    /// </summary>
    internal class ReferenceElementRunSpace : SequenceProperties.ExpressionBase<EvaluationResult, ReferenceElementState>
    {
        /// <summary>
        /// Create a new instance initialized to the default value
        /// </summary>
        public ReferenceElementRunSpace(ModelRunSpaceManager y, EvaluationResult z) : base(y, z) { }

        private EventHandler referenceChangedHandler;
        EventHandler GetReferenceChangedHandler()
        {
            if (referenceChangedHandler == null)
                referenceChangedHandler = new EventHandler(this.OnReferencedItemsChanged);
            return referenceChangedHandler;
        }

        internal override void InitializeStateImpl(ModelValue.ExpressionState y)
        {
            // Clearing the reference first releases and notifies any previously referenced element
            // before base initialization runs.
            UpdateReference((EvaluationResult)null);
            base.InitializeStateImpl(y);
        }

        void UpdateReference(EvaluationResult y)
        {
            // Setting the same element again does nothing, so each added notification and
            // subscription is matched by exactly one removal.
            if (!ReferenceEquals(DOB, y))
            {
                // Release the old element first: unsubscribe from its collection and notify
                // removal before DOB is overwritten. A null on either side skips that half.
                var oe = ObservableRegistry.A(DOB);
                oe?.c(GetReferenceChangedHandler());
                DOB?.NotifyReferenceRemoved();
                DOB = y;
                oe = ObservableRegistry.A(DOB);
                oe?.C(GetReferenceChangedHandler());
                DOB?.NotifyReferenceAdded();
            }
        }

        /// <summary>
        /// Copy all data from the given state. This will overwrite all run-time values
        /// </summary>
        /// <param name="y">The state used when copying all data</param>
        protected override void CopyFromCore(ModelValue y)
        {
            // This goes through UpdateReference so both the old and new elements are notified and
            // the subscription moves. The cast throws if y is not a ReferenceElementRunSpace.
            UpdateReference(((ReferenceElementRunSpace)(object)y).DOB);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public EvaluationResult GetReference()
        {
            return DOB;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="y">New value</param>
        public void SetReference(EvaluationResult y)
        {
            UpdateReference(y);
            // The change notification is raised only after the reference is swapped.
            // SetExpressionValueWithoutRunSpaceNotifications skips this step.
            base.A(ModelValue.ChangeKind.DnX, -1);
        }

        /// <summary>
        /// Gets or sets the expression value.
        /// </summary>
        /// <value>The expression value.</value>
        public override Licensing.ExpressionNumber ExpressionValue
        {
            get { return base.ExpressionValue; }
            set
            {
                var y = value.g();
                UpdateReference(y);
                base.A(ModelValue.ChangeKind.DnX, -1);
            }
        }

        public override object TableValue(Statistics.IStatisticsSettings y)
        {
            if (DOB == null)
            {
                return "[None]";
            }
            return DOB.Name;
        }

        public override void SetTableValue(object value, Statistics.IStatisticsSettings location)
        {
            // Can't take the value and put it back
        }

        public override void SetExpressionValueWithoutRunSpaceNotifications(Licensing.ExpressionNumber y)
        {
            UpdateReference((EvaluationResult)y);
        }

        public override Dorvetec.ExpressionResultType ExpressionType => Dorvetec.ExpressionResultType.ElementReference;

        /// <summary>
        /// Any change to the referenced element's collection drops the reference, whatever the
        /// event arguments say.
        /// </summary>
        void OnReferencedItemsChanged(object o, EventArgs y)
        {
            UpdateReference((EvaluationResult)null);
        }
    }
}
