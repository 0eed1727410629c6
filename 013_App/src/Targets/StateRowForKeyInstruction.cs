/*
 * Replaces a key value and the table reference below it with a one-based row number, from
 * GetIntervalCountFor on the reference's run space for this state variable and key. When the scope
 * has foreign keys, that index is replaced by its position among the referenced row indices, found
 * by binary search. An absent index gives 0.
 */
using System;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.Model;
using App.ModelHelper;
using AutoCompleteProviders;
using Engine;
using Dorvetec.DorvetecEnums;
using ReferenceResolver = App.Definitions.ReferenceResolver;
using IParameterCounter = App.ModelHelper.IParameterCounter;

namespace Targets
{
	internal class StateRowForKeyInstruction : ExpressionNode, IParameterCounter
	{
		private readonly StateVariable2 state;
		private int parameterCount;

		public StateRowForKeyInstruction( StateVariable2 state, int level )
		{
			this.state = state;
			this.SetPrecedence( 10 * level + 9 );
			// Starts at zero; IncrementParameterCount lowers it by one for each parsed argument,
			// so the usual single key gives -1.
			this.SetStackEffect( 0 );
		}

		public override Handle Execute( ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, ref int stackPointer, ExpressionValue[] valueStack, UnitType unitType, int unitSubType, UnitConversionsSet unitConversions, bool isEquationEvaluation, IRuleReporter errorReporter )
		{
			int sp2 = stackPointer - 1;
			ExpressionValue eb = valueStack[sp2];
			--sp2;
			RowReferenceInfo rowReference = valueStack[sp2].GetTableRef();

			// The state lookup also needs the reference's run space, so a null run space is
			// reported alongside a null reference.
			if( rowReference?.a() == null || rowReference?.GetRunSpace() == null )
			{
				errorReporter.ReportError( ResourceStrings.ki(), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}

			int rowIndex = rowReference.a().GetIntervalCountFor( rowReference.GetRunSpace(), this.state, eb );
			if( rowReference.a().GetScopeContext().HasForeignKeys() )
			{
				RefSetCache references = null;
				int[] array;
				if( rowReference.GetElementRunSpace() != null )
				{
					// TableRows of the bound element run space is preferred over resolving
					// references for the run.
					references = rowReference.GetElementRunSpace().TableRows;
				}
				else
				{
					var run = VariateStreamResolver.ResolveStreamSet( objectRunSpace, runSpaceContext );
					references = ReferenceResolver.Resolve( rowReference.a(), objectRunSpace, runSpaceContext, elementRunSpace, run, DefinitionFlags.CRB, "State RowForKey Instruction" );
				}
				array = references?.GetRowIndices( rowReference.a(), objectRunSpace );
				if( array != null )
				{
					// Example: with indices [2, 5, 9], a raw index of 9 gives position 2 and is
					// pushed as 3, while a raw 4 is not found and is pushed as 0.
					rowIndex = System.Array.BinarySearch<int>( array, rowIndex );
					if( rowIndex < 0 )
					{
						rowIndex = -1;
					}
				}
			}
			valueStack[sp2] = ( ExpressionValue )( rowIndex + 1 );
			stackPointer--;
			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override bool MakesStateReference( StateVariable2 state )
		{
			return this.state == state;
		}

		public override string ToInfixString( Func<string> popFunc, ExpressionNode parentNode )
		{
			return this.JoinQualifiedName( popFunc, () => $"{this.state.Name}.{PropertyNames.RowForKeyName}({popFunc()})" );
		}

		public int ParameterCount => this.parameterCount;

		private void SetParameterCount( int count )
		{
			this.parameterCount = count;
		}

		public int NumberRequiredParameters => 1;

		public string IncrementParameterCount()
		{
			// The stack effect drops with every call, even past the single allowed argument.
			this.SetStackEffect( this.GetStackEffect() - 1 );
			int count = this.ParameterCount;
			this.SetParameterCount( count + 1 );
			return this.ParameterCount > this.NumberRequiredParameters ? ResourceStrings.nE() : null;
		}
	}
}
