/*
 * Applies one lookup table to the number on top of the value stack and replaces that number in
 * place with the table's interpolated result, so the stack depth stays the same. The node also
 * reports whether it uses a given lookup table, and it displays as the table name with its
 * argument in brackets.
 */
namespace App.Tables
{
#region Table Lookup Instructions
internal class LookupTableNode : Targets.FunctionNode
{
    private readonly AutoCompleteProviders.UserFunctionTable _search;
    public LookupTableNode(int stackPointer, AutoCompleteProviders.UserFunctionTable search) : base(stackPointer)
    {
        this._search = search;
        // The one argument is consumed and replaced by the result, which is why the stack effect
        // is 0.
        this.requiredParameterCount = 1;
        this.SetStackEffect(0);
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
        int top = sp - 1;
        // The top value is read as a double, passed through the table's Interpolate, and the
        // result overwrites the same slot.
        valueStack[top] = (Engine.ExpressionValue)_search.Interpolate((double)valueStack[top]);
        return App.ModelHelper.Handle.Zero;
    }

    public override bool MakesLookupTableReference(AutoCompleteProviders.UserFunctionTable lookupTable)
    {
        // Returns true only when the given table is this node's own table instance.
        return this._search == lookupTable;
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode p)
    {
        string arg1 = this._search.Name;
        // For a table named "Speeds" with the popped argument "x", the result is "Speeds[x]".
        return string.Format("{0}[{1}]", arg1, popFunc());
    }
}
#endregion
}   // namespace App.Tables
