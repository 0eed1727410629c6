/*
 * Turns the table row reference on top of the value stack into a number that is written back into
 * the same slot, so the stack depth and sp do not change. Each of the two instructions reads a
 * RowReferenceInfo from the top slot. If the reference or its object run space is missing, it
 * reports an error and returns without writing, so the reference stays on the stack.
 * DynamicMemberNode takes its value from one of several run spaces, tried in a fixed order.
 * ObjectCallNode evaluates the reference's repeating property. Both display as a dotted name
 * ending in the available row count name.
 */
namespace App.Tables
{
internal class DynamicMemberNode : Targets.FunctionNode
{
    public DynamicMemberNode(int position) : base(position)
    {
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
        App.Bindings.IRuleReporter errorReporter
        )
    {
        // sp points one past the last pushed value, so top is the slot that holds the row
        // reference, and the result is written back into that same slot.
        int top = sp - 1;
        AddInContexts.RowReferenceInfo varWithRun = valueStack[top].GetTableRef();

        // Do we have a thing and a val reference
        if (varWithRun == null || varWithRun.a() == null)
        {
            // The error paths return without touching valueStack, so the unresolved reference is
            // left in place.
            errorReporter.ReportError(AddInContexts.ResourceStrings.ki(), engineOptions, objectRunSpace, originalContextElementInstance);
            return App.ModelHelper.Handle.Zero;
        }

        App.Facility.ObjectRunSpace osp = varWithRun.GetRunSpace();
        if (osp == null)
        {
            errorReporter.ReportError(AddInContexts.ResourceStrings.kI(), engineOptions, objectRunSpace, originalContextElementInstance);
            return App.ModelHelper.Handle.Zero;
        }

        // The resolved run decides the branch below: the element run space is searched only when
        // no run is found or when the run says the associated object was searched.
        AddInRegistry.SimulationRun ctxOfVar = App.ModelHelper.VariateStreamResolver.ResolveStreamSet(objectRunSpace, engineOptions);

        if (varWithRun.GetElementRunSpace() != null)
        {
            if (ctxOfVar == null || ctxOfVar.IsAssociatedObjectSearched())
            {
                // See if its a var of the output object
                if (varWithRun.GetElementRunSpace()?.TableRows.A(varWithRun.a(), objectRunSpace, App.Definitions.DefinitionFlags.CRB) ?? false)
                {
                    // It's a variable in the out object
                    valueStack[top] = (Engine.ExpressionValue)(double)varWithRun.GetElementRunSpace().TableRows.a(varWithRun.a(), osp);
                    return App.ModelHelper.Handle.Zero;
                }
                else
                {
                    // See if its a state of the out object
                    AgentModel.BreakpointRunSpace kga = (varWithRun.GetElementRunSpace() as App.Containers.TransferNode)?.IsTracked()?.A();
                    if (kga != null && kga.TableRows.A(varWithRun.a(), objectRunSpace, App.Definitions.DefinitionFlags.CRB))
                    {
                        // It is
                        valueStack[top] = (Engine.ExpressionValue)(double)kga.TableRows.a(varWithRun.a(), osp);
                        return App.ModelHelper.Handle.Zero;
                    }
                    // Or static var, otherwise
                    valueStack[top] = (Engine.ExpressionValue)(double)varWithRun.a().D(osp);
                }
                return App.ModelHelper.Handle.Zero;
            }
        }

        // This point is reached when there is no element run space, or when a run was found that
        // does not report a search. An element run space that is present replaces the context
        // element for the final evaluation.
        if (varWithRun.GetElementRunSpace() != null) contextElementInstance = varWithRun.GetElementRunSpace();
        valueStack[top] = (Engine.ExpressionValue)(double)varWithRun.a().A(engineOptions, contextElementInstance, osp);
        return App.ModelHelper.Handle.Zero;
    }

    public override bool RequiresRunSpaceToEvaluate()
    {
        return true;
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode postExpression)
    {
        // JoinQualifiedName puts the popped operand text in front: "Queue" gives "Queue." followed
        // by the available row count name, and an empty prefix gives the name alone.
        return this.JoinQualifiedName(popFunc, () => Engine.PropertyNames.AvailableRowCountName);
    }
}

internal class ObjectCallNode : Targets.FunctionNode
{
    public ObjectCallNode(int position) : base(position)
    {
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
        // Uses the same layout as DynamicMemberNode: the reference is at sp - 1, and the result
        // replaces it without changing sp.
        int last = sp - 1;
        AddInContexts.RowReferenceInfo varWithRun = valueStack[last].GetTableRef();

        // Do we have a thing and a val reference
        if (varWithRun == null || varWithRun.GetRepeatingProperty() == null)
        {
            errorReporter.ReportError(AddInContexts.ResourceStrings.kh(), engineOptions, objectRunSpace, originalContextElementInstance);
            return App.ModelHelper.Handle.Zero;
        }

        App.Facility.ObjectRunSpace osp = varWithRun.GetRunSpace();
        if (osp == null)
        {
            errorReporter.ReportError(AddInContexts.ResourceStrings.kH(), engineOptions, objectRunSpace, originalContextElementInstance);
            return App.ModelHelper.Handle.Zero;
        }

        // The repeating property is evaluated against the reference's own run space osp, not
        // against the run space that is executing the expression.
        valueStack[last] = (Engine.ExpressionValue)varWithRun.GetRepeatingProperty().EvaluateNumber(engineOptions, osp);
        return App.ModelHelper.Handle.Zero;
    }

    public override bool RequiresRunSpaceToEvaluate()
    {
        return true;
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode postExpression)
    {
        return this.JoinQualifiedName(popFunc, () => Engine.PropertyNames.AvailableRowCountName);
    }
}
}   // namespace App.Tables
