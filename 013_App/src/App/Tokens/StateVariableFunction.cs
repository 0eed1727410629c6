/*
 * Supplies the per-row weights for CumulativeTableFunction's weighted random row pick, taking them
 * from a state variable held by each row of a table. RowCount and ForEachRow both ask the table
 * for its record count. ForEachRow then opens a pooled row scope for each record, reads the state
 * value at the variable's IntegerValue from the table's run-space manager, and passes numeric
 * values on as weights. The infix form appends the random-row name, and any argument, to the
 * variable name.
 */
#pragma warning disable CS0612
#pragma warning disable CS0618
using System;
using IRunSpaceContext = AutoCompleteProviders.IRunSpaceContext;

namespace App.Tokens
{
    #region Namespaces

    using AddInContexts;
	using App.Definitions;
	using App.Elements;
	using App.Expressions3;
	using App.Facility;
	using App.Model;
	using App.ModelHelper;
	using App.Tables;
	using Csv;
	using Engine;
	using Dorvetec.DorvetecEnums;
	using System.Linq;

    #endregion

    internal class StateVariableFunction : CumulativeTableFunction
	{
        private readonly StateVariable2 dur;

        public StateVariableFunction(StateVariable2 dur, int childCount) : base(childCount)
        {
            this.dur = dur;
        }

        protected override String GetTableName(RowReferenceInfo ftok) { return ftok.a().Name; }
        protected override String GetTableColumnName() { return this.dur.Name; }

        protected override int RowCount(RowReferenceInfo ftok, IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, bool internalUse)
        {
            return ftok.a().A(tokenRunSpace, tableElementRunSpace, ftok.GetRunSpace());
        }

        protected override void ForEachRow(Action<double> call, RowReferenceInfo ftok, IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace,
                                               ElementRunSpace tableElementRunSpace, bool internalUse)
        {
            var ktRecordCount = ftok.a().A(tokenRunSpace, tableElementRunSpace, ftok.GetRunSpace());
            // The run-space manager for this table is found by the table's position in its
            // parent's table list.
            RunSpaceManager tableTuple = ftok.GetRunSpace().ObjectProcesses[ftok.a().Parent.GetTables().IndexOf(ftok.a())];

            ElementRunSpace tableNestedElementRunSpace = null;
            // The nested element run space reaches the row scope only when the context reports
            // that property parents are in use; otherwise null is passed.
            if (((ElementRunSpace)objectRunSpace!).GetRunSpaceContext().IsPropertyParentUsed())
            {
                tableNestedElementRunSpace = tableElementRunSpace;
            }
            // Record numbers are 0-based, but clients are using 1-based numbers
            for (var recordNumber = 1; recordNumber <= ktRecordCount; recordNumber++)
            {
                // The using block closes each row scope before the next record's scope is opened.
                using (var vs = ((ElementRunSpace)objectRunSpace!).GetRunSpaceContext().GetFencePool().A(tokenRunSpace, ftok.a(), ftok.GetRunSpace(), tableNestedElementRunSpace, (FenceSpec)(recordNumber - 1)))
                {
                    // Rows whose state value is not a number are skipped, so the running total gets
                    // no entry for them. Chosen row numbers then count only the rows that were
                    // included.
                    var probability = tableTuple.GetRunSpace(vs.Count).StateRunSpaces[this.dur.IntegerValue].ExpressionValue;
                    if (probability.ResultType == Dorvetec.ExpressionResultType.Number)
                    {
                        call(probability.GetNumber());
                    }
                }
            }
        }

        /// <summary>
        /// Matches only the same state variable instance, compared by reference.
        /// </summary>
        public override Boolean MakesStateReference(StateVariable2 state) { return (object)this.dur == (object)state; }

        public override String ToInfixString(Func<string> popFunc, ExpressionNode nd)
        {
            return this.JoinQualifiedName(popFunc, () =>
            {
                this.InfixText = string.Format("{0}.{1}", this.dur.Name, PropertyNames.RandomRowName);
                // Also stores the base text in InfixText as a side effect. The popped arguments
                // are reversed so they print in source order, joined by commas.
                return this.ParameterCount > 0 ? string.Format("{0}({1})", this.InfixText, string.Join(",", Enumerable.Reverse(SequenceHelper.A(popFunc, this.ParameterCount)))) : this.InfixText;
            });
        }
    }
}
