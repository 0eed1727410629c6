#pragma warning disable CS0612
#pragma warning disable CS0618
using System;

namespace App.Tables
{
    #region Namespaces

    using AddInContexts;
	using App.Bindings;
	using App.Elements;
	using App.Facility;
	using App.ModelHelper;
	using AutoCompleteProviders;
	using Engine;
	using Dorvetec.DorvetecEnums;
	using Targets;

    #endregion

    /// <summary>
    /// Returns the 1-based current row of a time-indexed table.
    /// </summary>
    internal class TimeIndexFunction : FunctionNode
	{
        public TimeIndexFunction(int childCount) : base(childCount) {}

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace tableElementRunSpace, ElementRunSpace globalToken, ref int valueStackRowIndex,
							  ExpressionValue[] valueStack, UnitType resultUnits, int resultUnitSubType, UnitConversionsSet destinationTimeReference, bool internalUse, IRuleReporter errorReporter = null)
		{
			Int32 pushStackRowIndex = valueStackRowIndex - 1;

            RowReferenceInfo objectReference = valueStack[pushStackRowIndex].GetTableRef();
            if (objectReference?.a() == null)
            {
                errorReporter.ReportError(ResourceStrings.ki(), tokenRunSpace, objectRunSpace, globalToken);
                return Handle.Zero;
            }
            if (!objectReference.a().TimeIndexed)
            {
                errorReporter.ReportError(String.Format(ResourceStrings.Ly(), objectReference.a().Name, PropertyNames.TimeIndexedRowName), tokenRunSpace, objectRunSpace, globalToken);
                // The value replaces the table reference in place, keeping the stack aligned.
                valueStack[pushStackRowIndex] = new ExpressionValue(0.0);
                return Handle.Zero;
            }


            int recordNumber = objectReference.a().A(objectRunSpace, tokenRunSpace, tableElementRunSpace, destinationTimeReference);
            // A row of -1 becomes 0 only in the zero-one mode; without that mode, -1 is pushed as
            // row 0 after the +1.
            if (((ElementRunSpace)objectRunSpace)?.GetRunSpaceContext()?.IsTimeIndexedZeroOne() == true && objectReference.a().TimeIndexed && recordNumber == -1)
            {
                // This is a hack. It's here because the way that reporting gets done makes it so that a reference to a current row in a time-indexed
                // table that fails to get evaluated gets deferred until the next calendar event turns the corner, so the row number in this specific
                // case would be incorrect.  So we quietly return dummy row zero until the time indexed table rows are evaluated.
                recordNumber = 0;
            }

            // The engine row is 0-based, and the pushed value is 1-based.
            valueStack[pushStackRowIndex] = (ExpressionValue)(double)(recordNumber + 1);

            return Handle.Zero;
		}

        public override Boolean RequiresRunSpaceToEvaluate() { return true; }

        public override String ToInfixString(Func<string> popFunc, ExpressionNode nd) { return this.JoinQualifiedName(popFunc, () => PropertyNames.TimeIndexedRowName); }
	}
}
