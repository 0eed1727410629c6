/*
 * Replaces the top two stack entries, a string argument above a table reference, with a single
 * number: one plus the index that GetColumnIndex on the reference's a() returns for that string.
 * Lookup problems come back as a message and are reported without stopping evaluation.
 */
using AddInContexts;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using AutoCompleteProviders;
using Engine;
using Targets;

namespace AggregateInstructions
{
	internal class KeyLookupInstruction : FunctionNode
	{
		public KeyLookupInstruction( int level ) : base( level )
		{
			this.requiredParameterCount = 1;
			// Two operands go in and one result comes out, so the net stack change is -1.
			this.SetStackEffect( -1 );
		}

		public override Handle Execute( ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, ref int stackPointer, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitSubType, UnitConversionsSet unitConversions, bool isEquationEvaluation, IRuleReporter errorReporter )
		{
			var stringParm = valueStack[stackPointer - 1];
			var fjTable = valueStack[stackPointer - 2].GetTableRef();
			if( fjTable == null || fjTable.a() == null )
			{
				errorReporter.ReportError( ResourceStrings.ki(), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}
			// A null string is looked up as the empty string.
			int index = fjTable.a().GetColumnIndex( stringParm.GetString() ?? string.Empty, out string message );
			if( message != null )
				errorReporter.ReportError( message, runSpaceContext, objectRunSpace, contextElement );
			// The result is one-based, so an index of 0 is pushed as 1. It overwrites the table
			// reference slot, and dropping the pointer by one discards the string.
			valueStack[stackPointer - 2] = ( ExpressionValue )( index + 1 );
			stackPointer = stackPointer - 1;
			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override string ToInfixString( System.Func<string> popFunc, ExpressionNode parentNode )
		{
			return this.JoinQualifiedName( popFunc, () => PropertyNames.ColumnForNameName + "(" + popFunc() + ")" );
		}
	}
}
