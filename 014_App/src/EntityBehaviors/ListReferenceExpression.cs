/*
 * Tracks a list reference and ties one cached handler to the observable list that the reference's
 * B() resolves to. Every change of reference goes through SetListReference, which calls c with the
 * handler on the old list and C on the new one. When the watched list raises its event, the
 * reference is replaced with ListReference2.BSi, as it also is on state initialization.
 */
using System;
using App.Validation;
using CollectionWrappers;
using Curves;
using Harvesting;
using Licensing;
using SequenceProperties;
using Dorvetec;
using Statistics;
using ListReference2 = App.Expressions2.ListReference2;
using ModelValue = App.Model.StateRunSpace;

namespace EntityBehaviors
{
    internal class ListReferenceExpression : ExpressionBase<ListReference2, ListReferenceOwner>
    {
        /// <summary>
        /// Created once so the same delegate instance reaches both c and C across swaps.
        /// </summary>
        private EventHandler listChangedHandler;

        public ListReferenceExpression(ExpressionHost y, global::App.Elements.ElementRunSpace z)
            : base(y, z)
        {
        }

        private EventHandler GetListChangedHandler()
        {
            if (listChangedHandler == null)
            {
                listChangedHandler = OnListChanged;
            }
            return listChangedHandler;
        }

        internal override void InitializeStateImpl(ModelValue.ExpressionState y)
        {
            SetListReference(ListReference2.BSi);
            base.InitializeStateImpl(y);
        }

        private void SetListReference(ListReference2 y)
        {
            // When old and new B() are the same object, neither list is touched.
            bool ad = !ReferenceEquals(DOB.B(), y.B());
            if (ad)
            {
                // The registry may return null, in which case no call is made.
                ObservableList z = ObservableRegistry.A(DOB.B());
                if (z != null)
                {
                    z.c(GetListChangedHandler());
                }
            }
            DOB = y;
            if (ad)
            {
                ObservableList ac = ObservableRegistry.A(DOB.B());
                if (ac != null)
                {
                    ac.C(GetListChangedHandler());
                }
            }
        }

        public override ExpressionNumber ExpressionValue
        {
            get
            {
                return base.ExpressionValue;
            }
            set
            {
                ListReference2 y = value.h();
                SetListReference(y);
                // The change is reported only after DOB and the handler are updated.
                A(ModelValue.ChangeKind.DnX, -1);
            }
        }

        public override object TableValue(IStatisticsSettings y)
        {
            if (DOB.c())
            {
                return "[None]";
            }
            return DOB.e();
        }

        /// <summary>
        /// Table edits are ignored; the value changes only through ExpressionValue or
        /// OnListChanged.
        /// </summary>
        public override void SetTableValue(object y, IStatisticsSettings z)
        {
        }

        public override ExpressionResultType ExpressionType
        {
            get
            {
                return ExpressionResultType.ListReference;
            }
        }

        private void OnListChanged(object o, EventArgs y)
        {
            // The same path as initialization: c is called on the old list's handler if BSi's B()
            // differs.
            SetListReference(ListReference2.BSi);
        }
    }
}
