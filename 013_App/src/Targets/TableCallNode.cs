/*
 * Reads one cell of a table property, using three values on the value stack: an object or row
 * reference at top - 2 and two numeric indices at top - 1 and top. Execute resolves the object and
 * gets the table source from it. It reads the cell and converts the result from base units when
 * the cell has a unit. It writes the result into the lowest of the three slots and lowers sp by
 * two. The node counts parsed parameters against a fixed two, reports references to its table, and
 * displays as the prefix followed by the table name and the two indices in brackets.
 */
namespace Targets
{
internal class TableCallNode : App.ModelHelper.ExpressionNode, App.ModelHelper.IParameterCounter
{
    private readonly App.Tables.TableProperty _table;
    private int _parameterCount;
    public TableCallNode(App.Tables.TableProperty table, int position)
    {
        this._table = table;
        // The + 9 gives it the same function-style precedence as FunctionNode: position 4 gives
        // 49.
        this.SetPrecedence(10 * position + 9);
        // Three inputs go in and one result comes out, so the net stack effect is -2.
        this.SetStackEffect(-2);
    }
    public override App.ModelHelper.Handle Execute(
        App.Facility.ObjectRunSpace objectRunSpace,
        AutoCompleteProviders.IRunSpaceContext engineOptions,
        App.Elements.ElementRunSpace contextElementInstance,
        App.Elements.ElementRunSpace originalContextElementInstance,
        ref int sp,
        Engine.ExpressionValue[] valueStack,
        Dorvetec.DorvetecEnums.UnitType modelLengthUnitType,
        int modelLengthUnitTypeAxis,
        AutoCompleteProviders.UnitConversionsSet modelLengthUnitTypeCoordSys,
        bool expressionIsInSystemDefinedState,
        App.Bindings.IRuleReporter errorReporter)
    {
        int top = sp - 1;
        // The using block disposes the resolver on every path, including the two error returns.
        using (App.Bindings.ElementResolver resolver = valueStack[top - 2].ResolveRow(engineOptions, objectRunSpace, contextElementInstance, this._table.dup, errorReporter))
        {
            // The deeper number becomes the first index passed to ReadCell and the top number the
            // second. Both are cast to int before use.
            int arg4 = (int)valueStack[top - 1].GetNumber();
            int arg2 = (int)valueStack[top].GetNumber();
            if (resolver.A() != null)
            {
                // The table source is evaluated against the run space that resolver.a() returns,
                // or against objectRunSpace when that is null.
                App.Definitions.TableSource tableSource = ((App.Tables.CellReferenceEvaluator)resolver.A()[this._table.dup]).A(engineOptions, resolver.a() ?? objectRunSpace);
                if (tableSource.IsOwned())
                {
                    Engine.InvokeContext.InvokeState state = new Engine.InvokeContext()
                    {
                        table = tableSource.Table,
                        runSpace = tableSource.RunSpace,
                        repeatGroup = tableSource.DataTable != null ? tableSource.DataTable.Bv() as App.Properties.RepeatingPropertyDefinition : null
                    }.ReadCell(engineOptions, objectRunSpace, contextElementInstance, originalContextElementInstance, expressionIsInSystemDefinedState, errorReporter, arg4, arg2);
                    Engine.ExpressionValue result;
                    // Conversion happens only when the cell has a non-zero unit type and the
                    // value's result type is 0. The value is converted from base units into the
                    // model length unit for the given axis, using the object run space's unit
                    // conversions, or null when there is no run space.
                    if ((int)state.GetUnitType() != 0 && (int)state.GetValue().ResultType == 0)
                    {
                        Engine.InvokeContext.InvokeState converted = state;
                        converted.SetValue((Engine.ExpressionValue)Csv.UnitConverter.ConvertFromBase(modelLengthUnitType, modelLengthUnitTypeAxis, objectRunSpace != null ? ((App.Elements.ElementRunSpace)objectRunSpace).GetRunSpaceContext().GetUnitConversions() : null, (double)state.GetValue()));
                        state = converted;
                    }
                    result = state.GetValue();
                    // With two required parameters the target slot is sp - 3, which is top - 2,
                    // the slot of the object reference. For example, with sp = 5 the slots 2, 3
                    // and 4 hold the inputs, the result goes into slot 2 and sp becomes 3.
                    valueStack[sp - (this.NumberRequiredParameters + 1)] = result;
                    sp = sp - this.NumberRequiredParameters;
                    return App.ModelHelper.Handle.Zero;
                }
                // Both error paths report and return without changing sp, so all three inputs stay
                // on the stack.
                errorReporter.ReportError("Invalid table reference", engineOptions, objectRunSpace, originalContextElementInstance);
            }
            else
            {
                errorReporter.ReportError(AddInContexts.ResourceStrings.My(), engineOptions, objectRunSpace, originalContextElementInstance);
            }
            return App.ModelHelper.Handle.Zero;
        }
    }

    public override bool MakesPropertyReference(App.Model.PropertyDefinition property)
    {
        // True only when the given property is this node's own table property.
        return this._table == property;
    }

    public override bool MakesPropertyReference(string name, System.Type type)
    {
        // Besides matching the name through the comparer, the runtime type must be exactly the
        // given type, so a subclass type does not match.
        return this._table != null && (Csv.NameComparer.a(name, this._table.Name) && this._table.GetType() == type);
    }

    public override bool RequiresRunSpaceToEvaluate()
    {
        return true;
    }

    public int ParameterCount
    {
        get { return _parameterCount; }
    }
    public int NumberRequiredParameters
    {
        get { return 2; }
    }
    /// <summary>
    /// The count keeps rising on every call; the third call and every later one return the error
    /// text instead of null.
    /// </summary>
    public string IncrementParameterCount()
    {
        this._parameterCount++;
        if (this._parameterCount > this.NumberRequiredParameters) return AddInContexts.ResourceStrings.nE();
        return null;
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode postExpression)
    {
        // JoinQualifiedName calls the name function before the prefix function, so the two index
        // arguments, which were pushed last, are popped before the object prefix.
        return this.JoinQualifiedName(popFunc, () => { return string.Format("{0}[{1}]", this._table.Name, string.Join(",", System.Linq.Enumerable.Reverse<string>(Csv.SequenceHelper.A<string>(() => popFunc(), this.ParameterCount)))); });
    }
}
}   // namespace Targets
