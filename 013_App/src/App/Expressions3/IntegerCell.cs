/*
 * Holds an integer cell value in a StateTag, where a flagged tag stands for infinity: it reads as
 * positive infinity as a double and as Int32.MaxValue as an int. Double writes truncate toward
 * zero. SetIntegerValue and SetDoubleValue notify subscribers, while B writes the same way without
 * notifying them.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Expressions3
{
    internal class IntegerCell : ValueStateBase<StateTag, IntegerValueHandler>
    {

        public IntegerCell(App.Model.StateValueProperty eventData, App.Elements.ElementRunSpace property) : base(eventData, property) { }

        protected override double CoreDoubleValue
        {
            get { return GetDoubleValue(); }
        }
        protected override void SetCoreDoubleValue(double value)
        {
            SetDoubleValue(value);
        }

        
        [SpecialName]
        public int GetIntegerValue()
        {
            // A flagged tag has no usable Index, so the largest int stands in for infinity.
            if (fFY.IsFlagged)
            {
                return Int32.MaxValue;
            }
            return fFY.Index;
        }



        [SpecialName]
        public void SetIntegerValue(int value)
        {
            fFY = new StateTag(value);
            NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
        }



        [SpecialName]
        public double GetDoubleValue()
        {
            if (fFY.IsFlagged)
            {
                return Double.PositiveInfinity;
            }
            return GetIntegerValue();
        }



        [SpecialName]
        public void SetDoubleValue(double value)
        {
            int val = (int)value;
            // Either infinity sets the flag, and any finite value is truncated; for example, 3.7
            // is stored as 3.
            if (val != value && Double.IsInfinity(value))
            {
                fFY = StateTag.Flagged;
                NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
                return;
            }
            SetIntegerValue(val);
        }

        public void UpdateDoubleValue(double value)
        {
            // This compares the value as read back, so a stored 3 updated with 3.2 differs and is
            // written again as 3, which notifies subscribers.
            if (GetDoubleValue() != value) SetDoubleValue(value);
        }


        /// <summary>
        /// Writes the value as SetDoubleValue does, without telling subscribers, as initialization
        /// and a reset from inside a change handler do.
        /// </summary>
        public void B(double value)
        {
            int val = (int)value;
            if (val != value && Double.IsInfinity(value))
            {
                fFY = StateTag.Flagged;
                return;
            }
            fFY = new StateTag(val);
        }

        public double GetValue() => GetDoubleValue();

        public override object TableValue(IUnitContext row)
        {
            return (int)(double)base.TableValue(row); // Unbox, put in int, box.
        }

        public override void SetTableValue(object value, IUnitContext row)
        {
            // The cast unboxes, so the value must be a boxed int; a boxed double throws
            // InvalidCastException.
            base.SetTableValue((int)value, row);
        }
    }
}
