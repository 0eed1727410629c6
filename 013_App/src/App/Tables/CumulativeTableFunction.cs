/*
 * Picks a random 1-based row from a table, weighting each row by a per-row probability that
 * subclasses supply. Execute pops an optional argument and reads the table reference beneath it.
 * It asks RowCount for a buffer size, then has ForEachRow feed probabilities into a running total
 * kept in a rented array. A uniform draw scaled by that total is located in the cumulative table,
 * and the chosen row number overwrites the table reference on the stack. Subclasses provide only
 * the row count, the row iteration and the names used in messages.
 */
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

	internal abstract class CumulativeTableFunction : FunctionNode
	{
        public CumulativeTableFunction(int childCount) : base(childCount)
        {
            // With no argument the function only swaps the table reference for a row number, so
            // the stack depth is unchanged.
            this.SetStackEffect(0);
        }

        public override String IncrementParameterCount()
        {
            ++this.parameterCount;
            // Only one argument is accepted; a second returns an error message, while null means
            // the argument was taken. The stack effect becomes -1 because Execute pops that
            // argument.
            if (this.parameterCount > 1)
            {
                return ResourceStrings.nE();
            }

            this.SetStackEffect(-1);
            return null;
        }
 
		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace tableElementRunSpace, ElementRunSpace globalToken, ref int valueStackRowIndex,
                              ExpressionValue[] valueStack, UnitType resultUnits, int resultUnitSubType, UnitConversionsSet destinationTimeReference, Boolean internalUse, IRuleReporter errorReporter = null)
        {
            Int32 percentile = 0;
            // The optional argument sits above the table reference and is popped first; its
            // integer value is passed to the random-stream lookup used by both draws below.
            if (this.ParameterCount == 1)
            {
                percentile = (int)valueStack[--valueStackRowIndex];
                if (percentile < 0)
                {
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), percentile), tokenRunSpace, objectRunSpace, globalToken);
                }
            }

            // The table reference is not popped; its slot is overwritten with the result.
            Int32 pushStackRowIndex = valueStackRowIndex - 1;
            RowReferenceInfo objToken = valueStack[pushStackRowIndex].GetTableRef();
            if (objToken==null)
            {
                errorReporter.ReportError(ResourceStrings.ki(), tokenRunSpace, objectRunSpace, globalToken);
                return Handle.Zero;
            }

            var rowCount = this.RowCount(objToken, tokenRunSpace, objectRunSpace, tableElementRunSpace, internalUse);
            if (rowCount == 0)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.mS(), this.GetTableName(objToken) + "." + this.GetTableColumnName(), PropertyNames.RandomRowName, this.GetTableName(objToken)), tokenRunSpace, objectRunSpace, globalToken);
            }

            var distributionTable = ((ElementRunSpace)objectRunSpace!).GetRunSpaceContext().RentDoubleArray(rowCount);
            // The rented buffer is cleared so no entry keeps a value from before this call.
            Array.Clear(distributionTable, 0, distributionTable.Length);
            var distributionTableIndex = -1;
            var totalProbability = 0.0;

            // Each call appends the running sum, so probabilities 0.2, 0.5 and 0.3 give a table of
            // 0.2, 0.7 and 1.0, with distributionTableIndex ending at 2.
            void UpdateDistributionTable(double probability)
            {
                if (++distributionTableIndex > 0)
                {
                    totalProbability = probability + distributionTable[distributionTableIndex - 1];
                }
                else
                {
                    totalProbability = probability;
                }

                distributionTable[distributionTableIndex] = totalProbability;
            }

            this.ForEachRow(UpdateDistributionTable, objToken, tokenRunSpace, objectRunSpace, tableElementRunSpace,
                            internalUse);

            var randomRow = 0.0;
            // A zero total, which includes the case where ForEachRow supplied nothing, falls back
            // to a uniform pick over rowCount: a draw of 0.5 over 4 rows gives (int)(2.0 + 1.0) =
            // 3.
            if (totalProbability == 0.0)
            {
                randomRow = (int)((((ElementRunSpace)objectRunSpace!).GetRunSpaceContext().GetRandomStreams().A(percentile).A(0.0, 1.0, internalUse) * rowCount) + 1.0);
            }
            else
            {
                double randomPoint = distributionTable[distributionTableIndex] * ((ElementRunSpace)objectRunSpace!).GetRunSpaceContext().GetRandomStreams().A(percentile).A(0.0, 1.0, internalUse);
                Int32 targetRow = 0;
                // Finds the first entry strictly greater than the scaled point. With the table
                // above and a draw of 0.6, the 0.2 entry is passed and the 0.7 entry stops the
                // loop at targetRow 1, which gives row 2.
                while (targetRow <= distributionTableIndex && distributionTable[targetRow] <= randomPoint)
                {
                    ++targetRow;
                }

                // If the point equals the last total, the loop runs one past the last entry;
                // Math.Min keeps the pick on the last included row.
                randomRow = Math.Min(targetRow, distributionTableIndex) + 1;
            }

            valueStack[pushStackRowIndex] = (ExpressionValue)randomRow;
            ((ElementRunSpace)objectRunSpace!).GetRunSpaceContext().ReturnDoubleArray(distributionTable);

            return Handle.Zero;
        }

        public override Boolean RequiresRunSpaceToEvaluate() { return true; }

        /// <summary>
        /// RowCount sizes the buffer and the uniform fallback, while ForEachRow may call its
        /// callback fewer times than that count; only entries up to distributionTableIndex are
        /// read.
        /// </summary>
        protected abstract int RowCount(RowReferenceInfo ftok, IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, bool internalUse);
        protected abstract void ForEachRow(Action<double> call, RowReferenceInfo ftok, IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace,
                                             ElementRunSpace tableElementRunSpace, bool internalUse);
        protected abstract String GetTableName(RowReferenceInfo ftok);
        protected abstract String GetTableColumnName();
	}
}
