namespace App.Expressions3
{
    using System;
    using App.Bindings;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.Tables;
    using Engine;
    using Dorvetec;

    /// <summary>
    /// Array state of optional dates. Non-numeric initial values become NaN, so they
    /// give no date.
    /// </summary>
    internal class NullableDateTimeArrayTable
        : ArrayInitializationBase<DateTime?, NullableDateTimeHandler>
    {
        public NullableDateTimeArrayTable(StateValueProperty property, ElementRunSpace runSpace)
            : base(property, runSpace)
        {
        }

        protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace)
        {
            ExpressionValue value = (ExpressionValue)property.F(null, runSpace);
            // The fallback is NaN, so a non-numeric table cell produces no date.
            return (value.ResultType == ExpressionResultType.Number)
                ? value
                : (ExpressionValue)double.NaN
                ;
        }

        protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ResolvedSlot<PropertyInstance> prop, int index, ObjectRunSpace runSpace)
        {
            ExpressionValue alternative = (ExpressionValue)prop.Evaluate(null, runSpace, index);
            // Non-numeric repeat-group results also fall back to NaN.
            if (alternative.ResultType == ExpressionResultType.Number)
            {
                return alternative;
            }
            return (ExpressionValue)double.NaN;
        }
    }
}
