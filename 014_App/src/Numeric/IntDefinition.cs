namespace Numeric
{
    /// <summary>
    /// Cell whose value lives in a NumberState: an integer, or a flagged state that reads as
    /// int.MaxValue or positive infinity.
    /// </summary>
    public class NumericCell : CellBase<NumberState, CellProperties>
    {
        public NumericCell(Harvesting.ModelItem y, global::App.Elements.ElementRunSpace z) : base(y, z)
        {
        }
        protected override double CoreDoubleValue
        {
            get
            {
                return GetDoubleValue();
            }
        }
        protected override void SetCoreDoubleValue(double y)
        {
            SetDoubleValue(y);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetIntegerValue()
        {
            // When the BVa flag is set, the integer view reports int.MaxValue, and GetDoubleValue
            // reports positive infinity instead.
            if (DOB.BVa)
            {
                return int.MaxValue;
            }
            return DOB.BVA;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetIntegerValue(int y)
        {
            // The whole state is replaced with a new one built from the integer before A is
            // called.
            DOB = new NumberState(y);
            A(global::App.Model.StateRunSpace.ChangeKind.DnX, -1);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetDoubleValue()
        {
            if (DOB.BVa)
            {
                return double.PositiveInfinity;
            }
            return GetIntegerValue();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetDoubleValue(double y)
        {
            // The cast truncates toward zero: 3.7 becomes 3 and -2.9 becomes -2.
            int num = (int)y;
            // Only infinite input reaches the Buz state. Every finite value is truncated and
            // stored as an integer.
            if (num != (double)y && double.IsInfinity(y))
            {
                DOB = NumberState.Buz;
                A(global::App.Model.StateRunSpace.ChangeKind.DnX, -1);
            }
            else
            {
                SetIntegerValue(num);
            }
        }
        public void SetDoubleValueIfChanged(double y)
        {
            // If the current value is 5 and 5.0 is passed, nothing is written and A is not called.
            if (GetDoubleValue() != y)
            {
                SetDoubleValue(y);
            }
        }
        public override object TableValue(Statistics.IStatisticsSettings y)
        {
            // The base value must be a boxed double, or the unboxing cast throws. It is truncated
            // to int, so 4.9 is returned as 4.
            return (int)(double)base.TableValue(y);
        }
        public override void SetTableValue(object y, Statistics.IStatisticsSettings z)
        {
            // The caller must pass a boxed int. It is handed to the base still boxed as an int.
            base.SetTableValue((object)(int)y, z);
        }
    }
    
    internal class ArrayInitializer : SequenceProperties.tb<NumberState, CellProperties>
    {
        public ArrayInitializer(Harvesting.ModelItem y, global::App.Elements.ElementRunSpace z)
            : base(y, z)
        {
        }
        protected override Licensing.ExpressionNumber GetTableValueForArrayInitialization(Bindings2.ErrorDetail y, Elements.Destination z)
        {
            var ac = (Licensing.ExpressionNumber)y.F(null, z);
            // The evaluated number is kept only when its alc part is zero. Otherwise the
            // initializer yields 0.0.
            if ((int)ac.alc == 0)
            {
                return ac;
            }
            return (Licensing.ExpressionNumber)0.0;
        }
        protected override Licensing.ExpressionNumber GetRepeatGroupValueForArrayInitialization(Factories.ip<Bindings2.ErrorDetail> prop, int y, Elements.Destination z)
        {
            // Same rule as the table case, but evaluated for repeat index y.
            var ac = (Licensing.ExpressionNumber)prop.A((ObjectRuntime.IObjectRunContext)null, z, y);
            if ((int)ac.alc == 0)
            {
                return ac;
            }
            return (Licensing.ExpressionNumber)0.0;
        }
    }
}
