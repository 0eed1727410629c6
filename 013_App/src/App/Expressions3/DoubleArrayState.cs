/*
 * Supplies starting values for an array-shaped double state from two sources: a table property,
 * and a repeat-group slot read at a given index.
 */
using App.Elements;
using App.Facility;
using App.Model;
using Engine;
using Dorvetec;

namespace App.Expressions3;

internal class DoubleArrayState : App.Tables.ArrayInitializationBase<double, DoubleStateHandler>
{
    public DoubleArrayState(StateValueProperty property, ElementRunSpace runSpace)
        : base(property, runSpace)
    {
    }

    /// <summary>
    /// Only a numeric result is kept; text, references or any other result type become 0.0, so each
    /// element starts as a number.
    /// </summary>
    protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace)
    {
        ExpressionValue eB = property.GetValue(null, runSpace);
        if (eB.ResultType == ExpressionResultType.Number)
        {
            return eB;
        }

        return 0.0;
    }

    /// <summary>
    /// Same rule as the table path, but the slot is evaluated at index, so each array position can
    /// get its own value.
    /// </summary>
    protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(App.Bindings.ResolvedSlot<PropertyInstance> prop, int index, ObjectRunSpace runSpace)
    {
        ExpressionValue eB = prop.Evaluate(null, runSpace, index);
        if (eB.ResultType == ExpressionResultType.Number)
        {
            return eB;
        }

        return 0.0;
    }
}
