namespace App.Expressions3
{
    using System;
    using Nullable = System.Nullable<double>;
    using App.Bindings;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.Tables;
    using Engine;
    using Dorvetec;

    /// <summary>
    /// Array state of numeric dates. Non-numeric initial values become NaN, so they give no value.
    /// </summary>
    internal class NullableDoubleArrayTable
        : ArrayInitializationBase<Nullable, NullableDoubleHandler>
    {
        public NullableDoubleArrayTable(StateValueProperty property, ElementRunSpace runSpace)
            : base(property, runSpace)
        {
        }

        protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace)
        {
            ExpressionValue value = (ExpressionValue)property.F(null, runSpace);
            // The fallback is NaN, so a non-numeric cell yields no value.
            return (value.ResultType == ExpressionResultType.Number)
                ? value
                : (ExpressionValue)double.NaN
                ;
        }

        protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ResolvedSlot<PropertyInstance> prop, int index, ObjectRunSpace runSpace)
        {
            // Non-numeric repeat-group results also fall back to NaN.
            ExpressionValue alternative = (ExpressionValue)prop.Evaluate(null, runSpace, index);
            if (alternative.ResultType == ExpressionResultType.Number)
            {
                return alternative;
            }
            return (ExpressionValue)double.NaN;
        }
    }
}
