/*
 * Holds a constant string and pushes it onto the value stack each time it runs, which makes the
 * stack one deeper. For display it wraps the text in double quotes and doubles any quotes inside
 * it. GetText gives the raw, unescaped value.
 */
namespace Targets
{
internal class StringLiteralNode : App.ModelHelper.ExpressionNode
{
    private readonly string _value;
    public StringLiteralNode(string value, int position)
    {
        // No operands, so the precedence is 10 * position, the same rule as the other literals.
        this.SetPrecedence(10 * position);   // No operands
        this._value = value;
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
        // A new ExpressionValue is made on each run from the stored string and placed at sp, and
        // then sp moves up.
        valueStack[sp++] = new Engine.ExpressionValue(this._value);
        return App.ModelHelper.Handle.Zero;
    }

    /// <summary>
    /// Access to the const value.
    /// </summary>
    public string GetText()
    {
        return _value;
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode p)
    {
        // Quotes inside the text are doubled, so the text say "hi" becomes "say ""hi""" when
        // wrapped. A null value throws here.
        return string.Format("\"{0}\"", _value.Replace("\"", "\"\""));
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
