namespace Targets
{
internal class ParentObjectNode : App.ModelHelper.ExpressionNode
{
    private readonly string _symbol;
    private readonly AgentStatistics.ModelContext _obj;

    public ParentObjectNode(string symbol, AgentStatistics.ModelContext obj, int position)
    {
        this._symbol = symbol;
        this._obj = obj;
        this.SetPrecedence(10 * position);   // No operands
        this.SetStackEffect(1);   // Pushes one operand on the stack
    }

    public override App.ModelHelper.Handle Execute(
        App.Facility.ObjectRunSpace objectRunSpace,
        AutoCompleteProviders.IRunSpaceContext engineOptions,
        App.Elements.ElementRunSpace contextElementInstance, // Either the 'elementrunspace' or a state sub run space of an element.
        App.Elements.ElementRunSpace originalContextElementInstance, // Either the 'elementrunspace' or a state sub run space of an element.
        ref int sp,
        Engine.ExpressionValue[] valueStack, // A reusable, mutable value stack.
        Dorvetec.DorvetecEnums.UnitType modelLengthUnitType,
        int modelLengthUnitTypeAxis,
        AutoCompleteProviders.UnitConversionsSet modelLengthUnitTypeCoordSys,
        bool expressionIsInSystemDefinedState,
        App.Bindings.IRuleReporter errorReporter)
    {
        // Pushes the run space the expression executes under, not the definition in _obj. _obj is
        // used only to supply the Scope.
        valueStack[sp++] = new Engine.ExpressionValue((App.Elements.ElementRunSpace)objectRunSpace);
        return App.ModelHelper.Handle.Zero;
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode p)
    {
        // Falls back to "ParentObject" when no symbol was captured.
        return this._symbol ?? "ParentObject";
    }

    public override Engine.EvalCursor Scope
    {
        get
        {
            // Scope comes from the parent definition fixed at parse time, so member lookup after
            // this node is resolved against it.
            return Engine.EvalCursor.FromSourceNode((App.Elements.ElementDefinitionBase)App.Facility.FacilityModel.Get(this._obj));
        }
    }

    public override App.ModelHelper.DisplayMode Classification
    {
        get
        {
            return App.ModelHelper.DisplayMode.Option1;
        }
    }
}
}   // namespace Targets
