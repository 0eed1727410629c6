/*
 * Pushes the engine's Nothing value onto the value stack, which makes the stack one deeper. It
 * displays as the text it was built with, or as "Nothing" when that text is null, and it is
 * classified the same way as the number and string literals.
 */
namespace Targets
{
internal class NullLiteralNode : App.ModelHelper.ExpressionNode
{
    private readonly string _value;
    public NullLiteralNode(string value, int position)
    {
        this._value = value;
        // A literal has no operands, so its precedence is 10 * position with no extra: position 3
        // gives 30, while a function node at the same position gets 39.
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
        // Writes at sp and then moves sp up by one, so valueStack must already have a free slot at
        // sp.
        valueStack[sp++] = Engine.ExpressionValue.NothingValue;   // "Nothing"
        return App.ModelHelper.Handle.Zero;
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode p)
    {
        // A null display text falls back to "Nothing", so the node always gives a non-null infix
        // string.
        return this._value ?? "Nothing";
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
