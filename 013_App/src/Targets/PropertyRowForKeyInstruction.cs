/*
 * Replaces a key value and the table reference below it with a one-based row number, from the
 * index GetIntervalCount returns for this property and key. When the scope has foreign keys, that
 * raw index is replaced by its position among the row indices of the applicable references, so the
 * number counts only referenced rows. A raw index not found there yields 0.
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
	internal class PropertyRowForKeyInstruction : ExpressionNode, IParameterCounter
	{
		private readonly PropertyDefinition property;
		private int parameterCount;

		public PropertyRowForKeyInstruction( PropertyDefinition property, int level )
		{
			this.property = property;
			// The +9 puts this node above a plain reference node at the same level; level 2 gives
			// 29 against 20.
			this.SetPrecedence( 10 * level + 9 );
			this.SetStackEffect( -1 );
		}

		public override Handle Execute( ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, ref int stackPointer, ExpressionValue[] valueStack, UnitType unitType, int unitSubType, UnitConversionsSet unitConversions, bool isEquationEvaluation, IRuleReporter errorReporter )
		{
			int sp2 = stackPointer - 1;
			ExpressionValue eb = valueStack[sp2];
			sp2--;
			RowReferenceInfo rowReference = valueStack[sp2].GetTableRef();
			if( rowReference?.a() == null )
			{
				errorReporter.ReportError( ResourceStrings.ki(), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}
			int rowIndex = rowReference.a().GetIntervalCount( this.property, eb );
			if( rowReference.a().GetScopeContext().HasForeignKeys() )
			{
				RefSetCache references = null;
				int[] array;
				if( rowReference.GetElementRunSpace() != null )
				{
					// An element-bound reference supplies its own TableRows; otherwise references
					// are resolved for the current run.
					references = rowReference.GetElementRunSpace().TableRows;
				}
				else
				{
					SimulationRun run = VariateStreamResolver.ResolveStreamSet( objectRunSpace, runSpaceContext );
					references = ReferenceResolver.Resolve( rowReference.a(), objectRunSpace, runSpaceContext, elementRunSpace, run, DefinitionFlags.CRB, "RowForKey Instruction" );
				}
				array = references?.GetRowIndices( rowReference.a(), objectRunSpace );
				if( array != null )
				{
					// BinarySearch needs the indices sorted in ascending order; with [3, 7, 12], a
					// raw index of 7 becomes position 1 and is pushed as 2.
					rowIndex = System.Array.BinarySearch<int>( array, rowIndex );
					if( rowIndex < 0 )
					{
						// Any negative search result, meaning not found, becomes -1 so that the
						// pushed number is 0.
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

		public override bool MakesPropertyReference( PropertyDefinition property )
		{
			return this.property == property;
		}

		public override string ToInfixString( Func<string> popFunc, ExpressionNode parentNode )
		{
			return this.JoinQualifiedName( popFunc, () => string.Format(
				"{0}.{1}({2})",
				this.property.Name,
				PropertyNames.RowForKeyName,
				popFunc()
			) );
		}

		public int ParameterCount => this.parameterCount;

		private void SetParameterCount( int count )
		{
			this.parameterCount = count;
		}

		public int NumberRequiredParameters => 1;

		public string IncrementParameterCount()
		{
			int count = this.ParameterCount;
			this.SetParameterCount( count + 1 );
			// Exactly one argument is expected; each extra one returns error text.
			return this.ParameterCount > this.NumberRequiredParameters ? ResourceStrings.nE() : null;
		}
	}
}
