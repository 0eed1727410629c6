/*
 * Base class for an expression instruction that indexes a named row set with zero, one or two
 * bracketed indexes; the trace text calls the row set a table or repeat group. While parsing,
 * IncrementParameterCount runs once per index. It fixes ParameterCount and lowers the stack
 * effect. At run time, Execute pops the indexes and reads the row-set run space left below them on
 * the value stack. It then overwrites that slot with the result of one of three abstract hooks.
 * Subclasses supply the name, scope object, row and column counts and the hooks, and Scope and
 * ToInfixString branch on the same parameter count.
 */
using System;
using System.Linq;
using AddInContexts;
using App.Bindings;
using App.Facility;
using App.ModelHelper;
using App.Tables;
using AutoCompleteProviders;
using Csv;
using Engine;
using Targets;

namespace App.Elements
{
	internal abstract class RowSetReferenceInstruction : FunctionNode
	{
		protected abstract object ScopeObject { get; }

		protected abstract string RowSetName { get; }

		protected abstract int RowCount(IRunSpaceContext runSpaceContext, ElementRunSpace callerRunSpace, ObjectRunSpace rowSetRunSpace);

		protected abstract int ColumnCount();

		protected abstract ExpressionValue DoRowSetReferenceOrImplicitRowReference(ObjectRunSpace rowSetRunSpace, ElementRunSpace targetRunSpace);

		protected abstract ExpressionValue DoExplicitRowReference(ObjectRunSpace rowSetRunSpace, ElementRunSpace targetRunSpace, int rowIndex, int rowCount);

		protected abstract ExpressionValue DoExplicitRowAndColumnReference(ObjectRunSpace rowSetRunSpace, ElementRunSpace targetRunSpace, int rowIndex, int rowCount, int columnIndex, IRunSpaceContext runSpaceContext, ObjectRunSpace objectRunSpace, ElementRunSpace callerRunSpace, bool evaluateFully, IRuleReporter errorReporter);

		protected RowSetReferenceInstruction(int level) : base(level)
		{
			// Starts at zero and grows with each index added, up to two.
			requiredParameterCount = 0;
		}

		public override string IncrementParameterCount()
		{
			parameterCount++;
			// A third index returns a resource string; the method returns null while the count is
			// at most two.
			if (parameterCount > 2)
			{
				return ResourceStrings.nE();
			}
			// Each index is popped at run time, so the stack effect drops by one per new index;
			// after two indexes it is two lower than before the first.
			if (parameterCount > requiredParameterCount)
			{
				requiredParameterCount = parameterCount;
				int stackEffect = GetStackEffect();
				SetStackEffect(stackEffect - 1);
			}
			return null;
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace callerRunSpace, ElementRunSpace targetRunSpace, ref int stackPointer, ExpressionValue[] valueStack, global::Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, UnitConversionsSet unitConversions, bool evaluateFully, IRuleReporter errorReporter)
		{
			if (ParameterCount == 0)
			{
				// With no index, the row-set run space is on top of the stack and its slot is
				// replaced in place, so the stack pointer does not move.
				int index = stackPointer - 1;
				ObjectRunSpace rowSetRunSpace = valueStack[index].GetElement() as ObjectRunSpace;
				valueStack[index] = DoRowSetReferenceOrImplicitRowReference(rowSetRunSpace, targetRunSpace);
			}
			else
			{
				if (ParameterCount == 1)
				{
					int rowIndex = 0;
					// The row index was pushed after the row set, so it comes off first and leaves
					// the row set at stackPointer - 1.
					ExpressionValue rowValue = valueStack[--stackPointer];
					if (rowValue.ResultType == global::Dorvetec.ExpressionResultType.Number)
					{
						// The cast truncates toward zero, so 2.9 gives row 2. A non-numeric value
						// is reported and leaves the index at 0.
						rowIndex = (int)(double)rowValue;
					}
					else
					{
						errorReporter.ReportError(string.Format(ResourceStrings.mr(), rowValue.ToString(), global::Dorvetec.ExpressionResultType.Number, rowValue.ResultType), runSpaceContext, objectRunSpace, targetRunSpace);
					}
					int index = stackPointer - 1;
					ObjectRunSpace rowSetRunSpace = valueStack[index].GetElement() as ObjectRunSpace;
					// The trace names the row index before the row count is read.
					Table2.TraceResolution(runSpaceContext, callerRunSpace, ((ElementRunSpace)objectRunSpace)?.GetRunSpaceContext(), RowSetName, false, $"Row index {rowIndex} for table/repeat group '{RowSetName}'");
					int rowCount = RowCount(runSpaceContext, callerRunSpace, rowSetRunSpace);
					// No range check is made on this path; the raw index and the row count go to
					// the hook together.
					valueStack[index] = DoExplicitRowReference(rowSetRunSpace, targetRunSpace, rowIndex, rowCount);
				}
				else
				{
					if (ParameterCount == 2)
					{
						int columnIndex = 0;
						// Indexes come off in reverse order of pushing: the column first, then the
						// row.
						ExpressionValue columnValue = valueStack[--stackPointer];
						if (columnValue.ResultType == global::Dorvetec.ExpressionResultType.Number)
						{
							columnIndex = (int)(double)columnValue;
						}
						else
						{
							errorReporter.ReportError(string.Format(ResourceStrings.mQ(), columnValue.ToString(), global::Dorvetec.ExpressionResultType.Number, columnValue.ResultType), runSpaceContext, objectRunSpace, targetRunSpace);
						}
						int rowIndex = 0;
						ExpressionValue rowValue = valueStack[--stackPointer];
						if (rowValue.ResultType == global::Dorvetec.ExpressionResultType.Number)
						{
							rowIndex = (int)(double)rowValue;
						}
						else
						{
							errorReporter.ReportError(string.Format(ResourceStrings.mr(), rowValue.ToString(), global::Dorvetec.ExpressionResultType.Number, rowValue.ResultType), runSpaceContext, objectRunSpace, targetRunSpace);
						}
						int index = stackPointer - 1;
						ObjectRunSpace rowSetRunSpace = valueStack[index].GetElement() as ObjectRunSpace;
						Table2.TraceResolution(runSpaceContext, callerRunSpace, ((ElementRunSpace)objectRunSpace)?.GetRunSpaceContext(), RowSetName, false, $"Row index {rowIndex} for table/repeat group '{RowSetName}'");
						int rowCount = RowCount(runSpaceContext, callerRunSpace, rowSetRunSpace);
						// Indexes are one-based, so with 5 rows, 1 to 5 pass and 0 or 6 are
						// reported. The hook below is still called after either report.
						if (rowIndex < 1 || rowIndex > rowCount)
						{
							errorReporter.ReportError(ResourceStrings.aHb(), runSpaceContext, objectRunSpace, targetRunSpace);
						}
						// Same one-based rule for columns, checked against ColumnCount, which is
						// called again to fill the message.
						if (columnIndex < 1 || columnIndex > ColumnCount())
						{
							errorReporter.ReportError(string.Format(ResourceStrings.mq(), columnIndex, RowSetName, ColumnCount()), runSpaceContext, objectRunSpace, targetRunSpace);
						}
						valueStack[index] = DoExplicitRowAndColumnReference(rowSetRunSpace, targetRunSpace, rowIndex, rowCount, columnIndex, runSpaceContext, objectRunSpace, callerRunSpace, evaluateFully, errorReporter);
					}
				}
			}
			return Handle.Zero;
		}

		public override EvalCursor Scope
		{
			get
			{
				EvalCursor cursor;
				// With no index the cursor is built from the scope object, with one index the
				// object goes through FromObjectWithKind, and with two the cursor is empty. Any
				// other count throws.
				switch (ParameterCount)
				{
					case 0:
						cursor = EvalCursor.FromObject(ScopeObject);
						break;
					case 1:
						cursor = EvalCursor.FromObjectWithKind(ScopeObject);
						break;
					case 2:
						cursor = EvalCursor.Empty();
						break;
					default:
						throw new ExpressionException("Invalid number of parameters");
				}
				return cursor;
			}
		}

		/// <summary>
		/// Text placed before RowSetName in infix form; it is empty unless a subclass overrides it.
		/// </summary>
		protected virtual string InfixPrefix
		{
			get
			{
				return string.Empty;
			}
		}

		public override string ToInfixString(Func<string> popFunc, ExpressionNode instruction)
		{
			return JoinQualifiedName(popFunc, () =>
			{
				if (ParameterCount > 0)
				{
					// Index texts are reversed before being joined with commas, so a
					// row-and-column reference reads like Name[2,3].
					return string.Format("{0}{1}[{2}]", InfixPrefix, RowSetName, string.Join(",", Enumerable.Reverse<string>(SequenceHelper.A<string>(() => popFunc(), ParameterCount))));
				}
				// Without indexes the name stands alone, with the prefix in front when one is set.
				if (InfixPrefix == string.Empty)
				{
					return RowSetName;
				}
				return string.Format("{0}{1}", InfixPrefix, RowSetName);
			});
		}
	}
}
