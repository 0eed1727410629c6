#pragma warning disable CS0612
#pragma warning disable CS0618
using System;

namespace Targets
{
    #region Namespaces

    using App.Facility;
    using AddInContexts;
	using App.Bindings;
	using App.Definitions;
	using App.Tables;
	using App.ModelHelper;
	using Dorvetec.DorvetecEnums;
	using AutoCompleteProviders;
	using Engine;
    using App.Elements;

    #endregion
    
    /// <summary>
    /// Returns the current 1-based row of a time-indexed table that is reached through a table
    /// property of an element on the stack.
    /// </summary>
    internal class TableIndexNode : ExpressionNode
	{
        private readonly TableProperty dur;
        public TableIndexNode(TableProperty dur, int childCount)
		{
			this.dur = dur;
			this.SetPrecedence(10*childCount + 9);
			this.SetStackEffect(0);
		}

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace tableElementRunSpace, ElementRunSpace globalToken, ref int valueStackRowIndex,
							  ExpressionValue[] valueStack, UnitType resultUnits, int resultUnitSubType, UnitConversionsSet destinationTimeReference, Boolean internalUse, IRuleReporter errorReporter = null)
		{
            Int32 pushStackRowIndex = valueStackRowIndex - 1;
            Int32 nextRowIndex = pushStackRowIndex;

            ElementRunSpace elem = valueStack[valueStackRowIndex - 1].GetElement();
            if (elem != null)
            {
                // The table is resolved from the element's own property value at this definition's
                // index.
                TableSource tableRefInfo = ((CellReferenceEvaluator)(object)elem.Definition.dVz[this.dur.dup]!).A(tokenRunSpace, objectRunSpace);
                if (tableRefInfo.Table != null)
                {
                    if (!tableRefInfo.Table.TimeIndexed)
                    {
                        errorReporter.ReportError(String.Format(ResourceStrings.Ly(), tableRefInfo.Table.Name, PropertyNames.TimeIndexedRowName), tokenRunSpace, objectRunSpace, globalToken);
                        // The value replaces the element slot in place, keeping the stack aligned.
                        valueStack[nextRowIndex] = new ExpressionValue(0.0);
                        return Handle.Zero;
                    }

                    int recordNumber = tableRefInfo.Table.A(objectRunSpace, tokenRunSpace, tableElementRunSpace, destinationTimeReference);
                    if (((ElementRunSpace)objectRunSpace)?.GetRunSpaceContext()?.IsTimeIndexedZeroOne() == true && tableRefInfo.Table.TimeIndexed && recordNumber == -1)
                    {
                        // This is a hack. It's here because the way that reporting gets done makes it so that a reference to a current row in a time-indexed
                        // table that fails to get evaluated gets deferred until the next calendar event turns the corner, so the row number in this specific
                        // case would be incorrect.  So we quietly return dummy row zero until the time indexed table rows are evaluated.
                        recordNumber = 0;
                    }

                    // The element on the stack is replaced with the 1-based row number.
                    valueStack[nextRowIndex] = (ExpressionValue)(double)(recordNumber + 1);
                }
                else
                {
                    // On these error paths the stack slot keeps the element unchanged.
                    errorReporter.ReportError("Invalid table reference", tokenRunSpace, objectRunSpace, globalToken);
                }
            }
            else
            {
                errorReporter.ReportError(ResourceStrings.My(), tokenRunSpace, objectRunSpace, globalToken);
            }
            return Handle.Zero;
		}

        public override Boolean RequiresRunSpaceToEvaluate() { return true; }

        public override String ToInfixString(Func<string> popFunc, ExpressionNode nd) { return this.JoinQualifiedName(popFunc, this.InfixName); }

        private String InfixName() { return string.Format("{0}.{1}", this.dur.Name, PropertyNames.TimeIndexedRowName); }
    }
}
