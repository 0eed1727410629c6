/*
 * Turns a table reference on the stack into the value of one property, taken from the entries of
 * GetNameStore().d() on the reference's a(). Normally one entry is chosen by rounding up what the
 * run's random streams return for the range 0 to the entry count. During equation evaluation a
 * numeric result is replaced by the mean over all entries. An optional argument is passed to the
 * random streams, and the result overwrites the table reference slot, converted from base units
 * when the numeric property has a unit type.
 */
using AddInContexts;
using App.Bindings;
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
	internal class PropertyColumnAggregate : FunctionNode
	{
		private readonly PropertyDefinition property;

		public PropertyColumnAggregate( PropertyDefinition property, int level ) : base( level )
		{
			this.property = property;
			// With no argument the node only rewrites the reference slot, hence zero; parsing the
			// optional argument lowers this to -1.
			this.SetStackEffect( 0 );
		}

		public override string IncrementParameterCount()
		{
			this.parameterCount++;
			// Only one optional argument is allowed; a second one returns error text instead of
			// null.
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
				// The argument is on top, so popping it leaves the table reference at the new top
				// for sp2; a value such as 2.7 is truncated to 2.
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

			var totalObjectCount = fj.a().GetNameStore().d().Count;
			if( totalObjectCount == 0 )
			{
				errorReporter.ReportError( string.Format( ResourceStrings.mS(), this.property.Name, PropertyNames.RandomValueName, fj.a().Name ), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}

			// Ceiling makes a one-based entry number: a returned 2.3 becomes 3, which is read
			// below at zero-based position 2.
			var object_index_to_get = ( int )System.Math.Ceiling( ( ( ElementRunSpace )objectRunSpace ).GetRunSpaceContext().GetRandomStreams().A( obj_start_index ).A( 0, totalObjectCount, isEquationEvaluation ) );
			eb = ( ExpressionValue )fj.a().GetNameStore().d()[object_index_to_get - 1][this.property.dup].A( runSpaceContext, objectRunSpace, elementRunSpace, contextElement, isEquationEvaluation );

			//if equation evaluation Then do aggregation
			if( isEquationEvaluation && eb.ResultType == ExpressionResultType.Number )
			{
				var aggregateValue = 0.0d;
				// Example: entry values 4, 6 and 8 sum to 18 and give a mean of 6.
				for( var i = 1; i <= totalObjectCount; ++i )
					aggregateValue += ( double )fj.a().GetNameStore().d()[i - 1][this.property.dup].A( runSpaceContext, objectRunSpace, elementRunSpace, contextElement, isEquationEvaluation );

				eb = ( ExpressionValue )( aggregateValue / totalObjectCount );
			}

			if( this.property is NumericPropertyDefinition defParm && defParm.GetUnitType() != NumericPropertyDefinition.NumericPropertyUnitType.Unspecified )
				eb = ( ExpressionValue )UnitConverter.ConvertFromBase( unitType, unitSubType, ( IUnitFilterSource )unitConversions, ( double )eb );

			// stackPointer is not moved here, so the result becomes the top value in place of the
			// reference.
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
