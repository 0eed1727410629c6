/*
 * Replaces the object on top of the value stack with a number taken from one of that object's
 * table properties, so the stack depth stays the same. The object's definition supplies the table
 * source. An owned source with a table gives that table's FindRowIndex result, while one with only
 * a data table gives the repeating property's evaluated number. In every other case the node
 * reports an error and leaves the object in the slot. It displays as the prefix, the table name
 * and the available row count name.
 */
namespace Targets
{
/// <summary>
/// Evaluates a table property of the object on top of the value stack.
/// </summary>
internal class TableValueNode : App.ModelHelper.ExpressionNode
{
    private readonly App.Tables.TableProperty _table;
    public TableValueNode(App.Tables.TableProperty table, int position)
    {
        this._table = table;
        this.SetPrecedence(10 * position + 9);
        this.SetStackEffect(0);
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
        App.Elements.ElementRunSpace instance = valueStack[top].GetElement();
        // The result overwrites the object's own slot, which is why the stack effect is 0.
        int target = top;
        if (instance != null)
        {
            // Now that we have the instance of the object, we have to get the instance of the table from that relative object instance.
            App.Definitions.TableSource tableSource = ((App.Tables.CellReferenceEvaluator)instance.Definition.propertyGroup[this._table.dup]).A(engineOptions, objectRunSpace);
            // Only an owned table source is evaluated; any other source is reported as an invalid
            // table reference.
            if (tableSource.IsOwned())
            {
                // When both are present, the table wins over the data table.
                if (tableSource.Table != null)
                {
                    // The instance is used only to find the table source; the row lookup itself
                    // runs against contextElementInstance and objectRunSpace.
                    valueStack[target] = (Engine.ExpressionValue)(double)tableSource.Table.FindRowIndex(engineOptions, contextElementInstance, objectRunSpace);
                }
                else if (tableSource.DataTable != null)
                {
                    valueStack[target] = (Engine.ExpressionValue)((App.Properties.RepeatingPropertyDefinition)tableSource.DataTable.Bv()).EvaluateNumber(engineOptions, objectRunSpace);
                }
                else
                {
                    errorReporter.ReportError("Invalid table reference", engineOptions, objectRunSpace, originalContextElementInstance);
                }
            }
            else
            {
                errorReporter.ReportError("Invalid table reference", engineOptions, objectRunSpace, originalContextElementInstance);
            }
        }
        else
        {
            // With no element on top of the stack the error is reported and the slot keeps its
            // original value.
            errorReporter.ReportError(AddInContexts.ResourceStrings.My(), engineOptions, objectRunSpace, originalContextElementInstance);
        }
        return App.ModelHelper.Handle.Zero;
    }

    public override bool RequiresRunSpaceToEvaluate()
    {
        return true;
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode postExpression)
    {
        // The prefix "Obj" with a table named "Rates" gives "Obj.Rates." followed by the available
        // row count name; an empty prefix drops the leading part.
        return this.JoinQualifiedName(popFunc, this.FormatRowCountName);
    }

    private string FormatRowCountName()
    {
        return string.Format("{0}.{1}", this._table.Name, Engine.PropertyNames.AvailableRowCountName);
    }
}
}   // namespace Targets
