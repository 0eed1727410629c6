/*
 * Sums a numeric column over a range of rows of the table whose reference sits on top of the
 * stack. The foreign expressions give the first and last row, each converted from base units and
 * floored; an optional third expression acts as a per-row filter. Each row in the range is opened
 * as a pooled row scope, and its value is added if the row passes the filter. The total, converted
 * from base units, replaces the table reference.
 */
#pragma warning disable CS0612
#pragma warning disable CS0618
using System;

namespace Targets
{
    #region Namespaces

    using AddInContexts;
	using App.Bindings;
	using App.Definitions;
	using App.Elements;
	using App.Facility;
	using App.ModelHelper;
	using App.Properties;
	using AutoCompleteProviders;
	using Csv;
	using Engine;
	using Dorvetec.DorvetecEnums;
	using System.Collections.Generic;
	using System.Linq;

    #endregion

    internal class TableSumNode : ExpressionNode
	{
        private readonly NumericPropertyDefinition dur;
        /// <summary>
        /// Holds the start row, the end row and an optional filter, in that order; Execute reads
        /// index 2 only when the list has more than two entries.
        /// </summary>
        private readonly List<IExpressionEvaluator> foreignExpressionList;

        public TableSumNode(NumericPropertyDefinition dur, List<IExpressionEvaluator> foreignExpressionList, int childCount)
        {
            this.dur = dur;
            this.foreignExpressionList = foreignExpressionList;

            // With two children, for example, the precedence is 10 * 2 + 9 = 29.
            this.SetPrecedence(10 * childCount + 9);

            this.SetStackEffect(0);
        }

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace tableElementRunSpace, ElementRunSpace globalToken, ref int valueStackRowIndex,
							  ExpressionValue[] valueStack, UnitType resultUnits, int resultUnitSubType, UnitConversionsSet destinationTimeReference, bool internalUse, IRuleReporter errorReporter = null)
		{
            Int32 pushStackRowIndex = valueStackRowIndex - 1;
            RowReferenceInfo objToken = valueStack[pushStackRowIndex].GetTableRef();
            if (objToken?.a() == null)
            {
                errorReporter.ReportError(ResourceStrings.ki(), tokenRunSpace, objectRunSpace, globalToken);
                return Handle.Zero;
            }

            var numRows = objToken.a().A(tokenRunSpace, tableElementRunSpace, objToken.GetRunSpace());

            var startEvaluationRow = Math.Floor(UnitConverter.ConvertFromBase(resultUnits, resultUnitSubType, (IUnitFilterSource)destinationTimeReference, this.foreignExpressionList[0].GetForeignExpressionValue(tokenRunSpace, objectRunSpace, tableElementRunSpace, globalToken, resultUnits, resultUnitSubType, destinationTimeReference, internalUse, errorReporter).GetNumber()));
            // Rows are 1-based, so a bound of 3.7 floors to 3 and is accepted in a 5-row table,
            // while 0 or 6 is reported and leaves the slot untouched.
            if (startEvaluationRow < 1 || startEvaluationRow > numRows)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.mT(), startEvaluationRow.ToString(), this.Description()), tokenRunSpace, objectRunSpace, globalToken);
                return Handle.Zero;
            }

            var endEvaluationRow = Math.Floor(UnitConverter.ConvertFromBase(resultUnits, resultUnitSubType, (IUnitFilterSource)destinationTimeReference, this.foreignExpressionList[1].GetForeignExpressionValue(tokenRunSpace, objectRunSpace, tableElementRunSpace, globalToken, resultUnits, resultUnitSubType, destinationTimeReference, internalUse, errorReporter).GetNumber()));
            if (endEvaluationRow < 1 || endEvaluationRow > numRows)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.ms(), endEvaluationRow.ToString(), this.Description()), tokenRunSpace, objectRunSpace, globalToken);
                return Handle.Zero;
            }

            Double result = 0.0;

            // The bounds may come in either order: a start of 5 and an end of 2 sums rows 2
            // through 5.
            var s = (int)Math.Min(startEvaluationRow, endEvaluationRow);
            var e = (int)Math.Max(startEvaluationRow, endEvaluationRow);
            for (var row = s; row <= e; ++row)
            {
                // The row scope takes the 0-based index row - 1; when tokenRunSpace is null, the
                // object run space takes its place.
                using (var vs = ((ElementRunSpace)objectRunSpace!).GetRunSpaceContext().GetFencePool().A(tokenRunSpace != null ? tokenRunSpace : objectRunSpace, objToken.a(), objToken.GetRunSpace(), tableElementRunSpace, (FenceSpec)(row - 1)))
                {
                    // The filter is evaluated while the row scope is open, and a row counts only
                    // if the filter yields a value above zero.
                    if (this.foreignExpressionList.Count == 2 || this.foreignExpressionList[2].GetForeignExpressionValue(tokenRunSpace, objectRunSpace, tableElementRunSpace, globalToken, resultUnits, resultUnitSubType, destinationTimeReference, internalUse, errorReporter).GetNumber() > 0.0)
                    {
                        NumericProperty foreignElem = (NumericProperty)(object)((objToken!).a().bz().d()[vs.Count]![this.dur.dup]);
                        result += (double)foreignElem.A(tokenRunSpace, objectRunSpace, tableElementRunSpace, null, internalUse);
                    }
                }
            }

            // The raw sum is converted once at the end rather than row by row.
            valueStack[pushStackRowIndex] = (ExpressionValue)UnitConverter.ConvertFromBase(resultUnits, resultUnitSubType, (IUnitFilterSource)destinationTimeReference, result);

            return Handle.Zero;
        }

        /// <summary>
        /// Builds text from the column name and each foreign expression; it is used both in range
        /// errors and as the infix name.
        /// </summary>
        private String Description() { return this.dur.Name + ".Sum(" + String.Join(",", this.foreignExpressionList.Select<IExpressionEvaluator, String>((exp) => exp.ToString())) + ")"; }

        public override String ToInfixString(Func<string> popFunc, ExpressionNode nd) { return this.JoinQualifiedName(popFunc, this.InfixName); }

        public override DisplayMode Classification => DisplayMode.Option0;
        private String InfixName() { return this.Description(); }
	}
}
