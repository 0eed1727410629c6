/*
 * Holds a constant double and pushes it onto the value stack every time it runs, which makes the
 * stack one deeper. It displays as the symbol it was given; with no symbol it displays the value
 * written in invariant culture. GetValue lets callers read the constant without running the node.
 */
namespace Targets
{
internal class NumberLiteralNode : App.ModelHelper.ExpressionNode
{
    private readonly double _value;
    private readonly string _symbol;
    public NumberLiteralNode(double value, string symbol, int position)
    {
        this._value = value;
        this._symbol = symbol;
        // Literals have no operands, so the precedence is 10 * position: position 2 gives 20.
        this.SetPrecedence(10 * position);   // No operands
        this.SetStackEffect(1);   // Pushes one operand on the stack
    }

    public override App.ModelHelper.Handle Execute(
        App.Facility.ObjectRunSpace objectRunSpace,
        AutoCompleteProviders.IRunSpaceContext engineOptions,
        App.Elements.ElementRunSpace contextElementInstance,
        App.Elements.ElementRunSpace originalContextElementInstance,
        ref int sp,
        Engine.ExpressionValue[] valueStack, // A reusable, mutable value stack.
        Dorvetec.DorvetecEnums.UnitType modelLengthUnitType,
        int modelLengthUnitTypeAxis,
        AutoCompleteProviders.UnitConversionsSet modelLengthUnitTypeCoordSys,
        bool expressionIsInSystemDefinedState,
        App.Bindings.IRuleReporter errorReporter)
    {
        // Post-increment puts the constant at the old sp and leaves sp pointing at the next free
        // slot.
        valueStack[sp++] = (Engine.ExpressionValue)_value;
        return App.ModelHelper.Handle.Zero;
    }

    /// <summary>
    /// Access to the const value.
    /// </summary>
    public double GetValue()
    {
        return _value;
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode p)
    {
        // Invariant culture writes 2.5 as "2.5" even when the current culture uses a decimal
        // comma, so the text can be parsed back the same way anywhere. The original symbol is used
        // whenever one was kept.
        return _symbol ?? _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public override App.ModelHelper.DisplayMode Classification
    {
        get
        {
            return App.ModelHelper.DisplayMode.Option0;
        }
    }
}
}   // namespace Targets
