/*
 * Holds one value of type TValue and converts it to and from ExpressionValue through a static
 * helper shared by all instances of the same closed generic type. Initialization and reset both
 * assign the helper's initial value, read in the object run space: the run space itself, or its
 * parent object run space. The ExpressionValue setter converts and then notifies subscribers,
 * while the other setters only assign. Indexed access always throws.
 */
using System;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Model;
using Engine;

namespace App.Tables
{
    #pragma warning disable CS1591
    internal abstract partial class ExpressionResultConverter<TValue, THelper> : StateRunSpace where THelper : IValueComparer<TValue>, new()
    {
        public ExpressionResultConverter(StateValueProperty property, ElementRunSpace element) : base(property, element)
        { }

        protected TValue Value;
        protected ref TValue fFY => ref Value;
        private static THelper helper = new THelper();

        protected static THelper GetHelper() => helper;

        private ObjectRunSpace GetObjectRunSpace() => RunSpace as ObjectRunSpace ?? RunSpace.ParentObjectRunSpace2;

        /// <summary>
        /// The kind is ignored, so every initialization kind, None included, resets the value.
        /// </summary>
        internal override void InitializeStateImpl(StateRunSpace.InitializationKind fullReset)
        {
            ab();
        }
        internal override void ResetState()
        {
            ab();
        }

        /// <summary>
        /// Sets the value to the helper's initial value, with no notification.
        /// </summary>
        protected void ab()
        {
            Value = helper.GetInitialValue(this, GetObjectRunSpace());
        }

        public void SetInitialValue(TValue value)
        {
            Value = value;
        }

        public override void InitializeStatistics()
        { }

        public override void GetReportedStatistics(IStatisticsArchive statistics)
        { }

        protected override void CopyFromCore(StateRunSpace src)
        {
            // Copies the value from another instance of the same closed type without notifying
            // subscribers.
            ExpressionResultConverter<TValue, THelper> Element = src as ExpressionResultConverter<TValue, THelper>;
            Value = Element.Value;
        }

        public override ExpressionValue ExpressionValue
        {
            get { return helper.ToExpressionResult(Value, -1, this); }
            set
            {
                // The helper gets the current value along with the new one, and the assignment
                // comes before the notification so that listeners read the updated value.
                Value = helper.FromExpressionResult(Value, value, -1, this);

                // Notify run space listeners
                NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
            }
        }
        public override void SetExpressionValueWithoutRunSpaceNotifications(ExpressionValue value)
        {
            Value = helper.FromExpressionResult(Value, value, -1, this);
        }

        public override String ToString() => String.Format("{0}: {1}", Name, Value);

        public void AddNotification(TValue value)
        {
            // Assigns only when the helper reports the values as different; no subscribers are
            // notified.
            if (!helper.Equals(value, Value))
                Value = value;
        }

        public override string FormattedValue(IUnitContext Context)
            => helper.FormattedValue(Context, Value, -1, this);

        #region Override functions for not implemented but supported rows

        /// <summary>
        /// This state holds a single value with no rows, so each indexed accessor throws
        /// IndexOutOfRangeException.
        /// </summary>
        public override ExpressionValue GetValueAt(StateRunSpace.ArrayIndex index, int unitIndex) => throw new IndexOutOfRangeException();
        public override void SetValueAt(StateRunSpace.ArrayIndex index, int unitIndex, ExpressionValue value) => throw new IndexOutOfRangeException();
        public override void SetValueWithoutRunSpaceNotificationsAt(StateRunSpace.ArrayIndex index, int unitIndex, ExpressionValue value)
            => throw new IndexOutOfRangeException();
        #endregion

        #region InitialValue support
        public override ExpressionValue InitialValue
        {
            get
            {
                // Computed fresh from the helper on each read, so assignments to Value since the
                // last reset do not change it.
                TValue value = helper.GetInitialValue(this, GetObjectRunSpace());
                return helper.ToExpressionResult(value, -1, this);
            }
        }
        #endregion
    }
}
