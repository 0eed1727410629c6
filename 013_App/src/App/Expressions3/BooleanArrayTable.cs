/*
 * Supplies the starting element values for a boolean array state. A table value or repeat-group
 * entry is passed on only when it evaluates to a number; anything else becomes 0.0, which
 * BooleanValueHandler.FromExpressionResult maps to false.
 */
namespace App.Expressions3
{
    using App.Bindings;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.Tables;
    using Engine;
    using Dorvetec;

    internal class BooleanArrayTable
        : ArrayInitializationBase<bool, BooleanValueHandler>
    {
        public BooleanArrayTable(StateValueProperty property, ElementRunSpace runSpace)
            : base(property, runSpace)
        {
        }

        protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace)
        {
            ExpressionValue value = (ExpressionValue)property.F(null, runSpace);
            // A non-numeric table value falls back to 0.0 instead of failing, so that element
            // starts as false.
            return (value.ResultType == ExpressionResultType.Number)
                ? value
                : (ExpressionValue)0.0
                ;
        }

        protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ResolvedSlot<PropertyInstance> prop, int index, ObjectRunSpace runSpace)
        {
            PropertyInstance.PropertyValue alternative = prop.Evaluate(null, runSpace, index);
            // A numeric result is cast and returned as is; any other result type also falls back
            // to 0.0.
            if (alternative.fbH.ResultType == ExpressionResultType.Number)
            {
                return (ExpressionValue)alternative;
            }
            return (ExpressionValue)0.0;
        }
    }
}
