/*
 * Turns a table reference on the stack into the value of one property, read from the rows that
 * FindRowIndex counts for the reference's run space. A row is picked by rounding up a value from
 * the run's random streams and mapped to an actual entry through a RowFence taken from the fence
 * pool. Its property is then evaluated in the reference's run space. During equation evaluation a
 * numeric result is replaced by the mean over every row. The result overwrites the reference slot
 * and is converted from base units for numeric properties with a unit type.
 */
using AddInContexts;
using App.Bindings;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.Model;
using App.ModelHelper;
using App.Properties;
using AutoCompleteProviders;
using Csv;
using Engine;
using Dorvetec.DorvetecEnums;
using Targets;
using Dorvetec;

namespace AggregateInstructions
{
	internal class PropertyColumnRowAggregate : FunctionNode
	{
		private readonly PropertyDefinition property;

		public PropertyColumnRowAggregate( PropertyDefinition property, int level ) : base( level )
		{
			this.property = property;
			// Stays zero until the optional argument is parsed, when IncrementParameterCount sets
			// it to -1.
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

		public override Handle Execute( ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, ref int stackPointer, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitSubType, UnitConversionsSet unitConversions, bool isEquationEvaluation, IRuleReporter errorReporter )
		{
			ExpressionValue eb;
			var obj_start_index = 0;

			if( this.ParameterCount == 1 )
			{
				// Popping the optional argument first leaves the table reference on top; the value
				// is truncated toward zero.
				obj_start_index = ( int )( double )valueStack[--stackPointer];
				if( obj_start_index < 0 )
					errorReporter.ReportError( string.Format( ResourceStrings.lN(), obj_start_index ), runSpaceContext, objectRunSpace, contextElement );
			}

			var sp2 = stackPointer - 1;
			var fj = valueStack[sp2].GetTableRef();

			if( fj == null || fj.a() == null )
			{
				errorReporter.ReportError( ResourceStrings.ki(), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}

			var totalObjectCount = fj.a().FindRowIndex( runSpaceContext, elementRunSpace, fj.GetRunSpace() );
			// An empty row set is reported and ends execution of this node.
			if( totalObjectCount == 0 )
			{
				errorReporter.ReportError( string.Format( ResourceStrings.mS(), this.property.Name, PropertyNames.RandomValueName, fj.a().Name ), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}

			var object_index_to_get = ( int )System.Math.Ceiling( ( ( ElementRunSpace )objectRunSpace ).GetRunSpaceContext().GetRandomStreams().A( obj_start_index ).A( 0, totalObjectCount, isEquationEvaluation ) );

			// Passed to the fence pool only when the run's context reports IsPropertyParentUsed;
			// otherwise null is passed.
			ElementRunSpace etc_to_use = null;
			if( ( ( ElementRunSpace )objectRunSpace ).GetRunSpaceContext().IsPropertyParentUsed() )
				etc_to_use = elementRunSpace;

			// The fence maps the zero-based pick (pick 3 becomes FenceSpec 2) to the entry index
			// held in its Count, and it is disposed right after the read.
			using( RowFence objstatus = ( ( ElementRunSpace )objectRunSpace ).GetRunSpaceContext().GetFencePool().A( runSpaceContext, fj.a(), fj.GetRunSpace(), etc_to_use, ( FenceSpec )( object_index_to_get - 1 ) ) )
				eb = ( ExpressionValue )fj.a().GetNameStore().d()[objstatus.Count][this.property.dup].A( runSpaceContext, fj.GetRunSpace(), elementRunSpace, contextElement, isEquationEvaluation );

			//if equation evaluation Then do aggregation
			if( isEquationEvaluation && eb.ResultType == ExpressionResultType.Number )
			{
				var aggregateValue = 0.0d;
				for( var i = 1; i <= totalObjectCount; ++i )
				{
					// Each position from 0 to count-1 gets its own fence, so the mean covers every
					// row in the order the pool maps them.
					using( var objstatus = ( ( ElementRunSpace )objectRunSpace ).GetRunSpaceContext().GetFencePool().A( runSpaceContext, fj.a(), fj.GetRunSpace(), etc_to_use, ( FenceSpec )( i - 1 ) ) )
					{
						PropertyInstance otherreference = fj.a().GetNameStore().d()[objstatus.Count][this.property.dup];
						aggregateValue += ( double )otherreference.A( runSpaceContext, fj.GetRunSpace(), elementRunSpace, contextElement, isEquationEvaluation );
					}
				}
				// Example: three rows holding 10, 20 and 30 give 20.
				eb = ( ExpressionValue )( aggregateValue / totalObjectCount );
			}

			// Conversion only happens for numeric properties whose unit type is set; other values
			// pass through unchanged.
			if( this.property is NumericPropertyDefinition defParm && defParm.GetUnitType() != NumericPropertyDefinition.NumericPropertyUnitType.Unspecified )
				eb = ( ExpressionValue )UnitConverter.ConvertFromBase( unitType, unitSubType, ( IUnitFilterSource )unitConversions, ( double )eb );

			valueStack[sp2] = eb;
			return Handle.Zero;
		}

		public override string ToInfixString( System.Func<string> popFunc, ExpressionNode parentNode )
		{
			return this.JoinQualifiedName( popFunc, () =>
			{
				this.InfixText = $"{this.property.Name}.{PropertyNames.RandomValueName}";
				if( this.ParameterCount > 0 )
					return $"{this.InfixText}({string.Join( ",", System.Linq.Enumerable.Reverse( SequenceHelper.A( () => { return popFunc(); }, this.ParameterCount ) ) )})";

				return this.InfixText;
			} );
		}
	}
}
