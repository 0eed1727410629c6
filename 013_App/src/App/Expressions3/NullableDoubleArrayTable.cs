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
    /// Array state of numeric dates. Non-numeric initial values become 0 rather than NaN.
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
            // The fallback is 0, not NaN, so a non-numeric cell yields the base date instead of no
            // value.
            return (value.ResultType == ExpressionResultType.Number)
                ? value
                : (ExpressionValue)0.0
                ;
        }

        protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ResolvedSlot<PropertyInstance> prop, int index, ObjectRunSpace runSpace)
        {
            // Non-numeric repeat-group results also fall back to 0.
            ExpressionValue alternative = (ExpressionValue)prop.Evaluate(null, runSpace, index);
            if (alternative.ResultType == ExpressionResultType.Number)
            {
                return alternative;
            }
            return (ExpressionValue)0.0;
        }
    }
}
