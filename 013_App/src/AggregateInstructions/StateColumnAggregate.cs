/*
 * Turns a table reference on the stack into the value of one state variable, read from the per-row
 * run spaces of that table. The row count comes from FindRowIndex on the reference's run space. A
 * row is picked by rounding up a value from the run's random streams and mapped to a run-space
 * index through a fence from the fence pool. Its state is then read from the RunSpaceManager
 * chosen by GetRunIndex. During equation evaluation a numeric pick is replaced by the mean over
 * every row. Numbers are converted to display units, and the result overwrites the reference slot.
 */
using AddInContexts;
using App.Bindings;
using App.Definitions;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.ModelHelper;
using AutoCompleteProviders;
using Csv;
using Engine;
using Dorvetec.DorvetecEnums;
using Targets;
using Dorvetec;

namespace AggregateInstructions
{
	internal class StateColumnAggregate : FunctionNode
	{
		private readonly StateVariable2 state;

		public StateColumnAggregate( StateVariable2 state, int level ) : base( level )
		{
			this.state = state;
			// Stays zero until the optional argument is parsed; IncrementParameterCount then sets
			// -1, and a second argument yields error text.
			this.SetStackEffect( 0 );
		}

		public override string IncrementParameterCount()
		{
			this.parameterCount++;
			if( this.parameterCount > 1 )
				return ResourceStrings.nE();
			this.SetStackEffect( -1 );
			return null;
		}

		public override bool MakesStateReference( StateVariable2 state )
		{
			return this.state == state;
		}

		public override Handle Execute( ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, ref int stackPointer, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitSubType, UnitConversionsSet unitConversions, bool isEquationEvaluation, IRuleReporter errorReporter )
		{
			ExpressionValue eb = ExpressionValue.AnyValue;
			var obj_start_index = 0;

			if( this.ParameterCount == 1 )
			{
				// The optional argument is popped first so that sp2 addresses the table reference;
				// fractional values are truncated.
				obj_start_index = ( int )( double )valueStack[--stackPointer];
				if( obj_start_index < 0 )
					errorReporter.ReportError( string.Format( ResourceStrings.lN(), obj_start_index ), runSpaceContext, objectRunSpace, contextElement );
			}

			var sp2 = stackPointer - 1;
			var fj = valueStack[sp2].GetTableRef();

			// The reference's run space is needed below for ObjectProcesses, so a null run space
			// is reported like a null reference.
			if( fj == null || fj.a() == null || fj.GetRunSpace() == null )
			{
				errorReporter.ReportError( ResourceStrings.ki(), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}

			var totalObjectCount = fj.a().FindRowIndex( runSpaceContext, elementRunSpace, fj.GetRunSpace() );
			// An empty row set is reported and evaluation stops.
			if( totalObjectCount == 0 )
			{
				// The state is named in the message as the a() Name, a dot and the state name, for
				// example Bins.Level.
				errorReporter.ReportError( string.Format( ResourceStrings.mS(), fj.a().Name + "." + this.state.Name, PropertyNames.RandomValueName, fj.a().Name ), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}

			var object_index_to_get = ( int )System.Math.Ceiling( ( ( ElementRunSpace )objectRunSpace ).GetRunSpaceContext().GetRandomStreams().A( obj_start_index ).A( 0, totalObjectCount, isEquationEvaluation ) );

			// Without ObjectProcesses there is no RunSpaceManager to read from, so this case is
			// reported like a missing reference.
			if( fj.GetRunSpace().ObjectProcesses == null )
			{
				errorReporter.ReportError( ResourceStrings.ki(), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}

			RunSpaceManager objRef = fj.GetRunSpace().ObjectProcesses[fj.a().GetRunIndex()];

			// Passed to the fence pool only when IsPropertyParentUsed is true; otherwise it stays
			// null.
			ElementRunSpace etc_to_use = null;
			if( ( ( ElementRunSpace )objectRunSpace ).GetRunSpaceContext().IsPropertyParentUsed() )
				etc_to_use = elementRunSpace;

			using( RowFence objstatus = ( ( ElementRunSpace )objectRunSpace ).GetRunSpaceContext().GetFencePool().A( runSpaceContext, fj.a(), fj.GetRunSpace(), etc_to_use, ( FenceSpec )( object_index_to_get - 1 ) ) )
			{
				// The fence's Count selects the row run space and state.IntegerValue selects the
				// state slot within it; for example, pick 4 becomes FenceSpec 3.
				var sf = objRef.GetRunSpace( objstatus.Count ).StateRunSpaces[this.state.IntegerValue];
				eb = sf.ExpressionValue;
			}

			//if equation evaluation Then do aggregation
			if( isEquationEvaluation && eb.ResultType == ExpressionResultType.Number )
			{
				var aggregateValue = 0.0d;
				for( var i = 1; i <= totalObjectCount; ++i )
				{
					using( var objstatus = ( ( ElementRunSpace )objectRunSpace ).GetRunSpaceContext().GetFencePool().A( runSpaceContext, fj.a(), fj.GetRunSpace(), etc_to_use, ( FenceSpec )( i - 1 ) ) )
					{
						StateRunSpace sf = objRef.GetRunSpace( objstatus.Count ).StateRunSpaces[this.state.IntegerValue];
						// GetNumber is read from every row and the sum is divided by the count, so
						// values 1, 2 and 6 give 3.
						aggregateValue += sf.ExpressionValue.GetNumber();
					}
				}
				eb = ( ExpressionValue )( aggregateValue / totalObjectCount );
			}

			// Only numbers go through ToDisplayUnits, which converts only when the state's unit
			// type is specified; other result types pass through.
			if( eb.ResultType == ExpressionResultType.Number )
				eb = ( ExpressionValue )this.ToDisplayUnits( eb.GetNumber(), unitType, unitSubType, unitConversions );

			valueStack[sp2] = eb;
			return Handle.Zero;
		}

		/// <summary>
		/// Convert the double to "Unit" if necessary.
		/// </summary>
		private double ToDisplayUnits( double n, Dorvetec.DorvetecEnums.UnitType unitType, int unitSubType, UnitConversionsSet unitConversions )
		{
			// A null state or an Unspecified unit type leaves n in base units.
			if( this.state != null && this.state.GetUnitTypeForParameter( -1 ) != Dorvetec.DorvetecEnums.UnitType.Unspecified )
				n = UnitConverter.ConvertFromBase( unitType, unitSubType, ( IUnitFilterSource )unitConversions, n );

			return n;
		}

		public override string ToInfixString( System.Func<string> popFunc, ExpressionNode parentNode )
		{
			return this.JoinQualifiedName( popFunc, () =>
			{
				this.InfixText = $"{this.state.Name}.{PropertyNames.RandomValueName}";
				if( this.ParameterCount > 0 )
					return $"{this.InfixText}({string.Join( ",", System.Linq.Enumerable.Reverse( SequenceHelper.A( () => { return popFunc(); }, this.ParameterCount ) ) )})";

				return this.InfixText;
			} );
		}
	}
}
