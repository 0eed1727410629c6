/*
 * Pushes the run space of one row of a table. With an index argument, the one-based index is
 * replaced in place by that row. The index is first mapped through the ordered row indices of the
 * applicable references, so it counts only those rows. Without an argument, the table's active row
 * from ResolveReference is pushed onto a new slot. Rows are read from the ObjectProcesses entry at
 * the table's position among its parent's tables.
 */
using AddInContexts;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using App.Tables;
using AutoCompleteProviders;
using Engine;
using ReferenceResolver = App.Definitions.ReferenceResolver;

namespace Targets
{
	internal class TableRowInstruction : ExpressionNode, IParameterCounter
	{
		private readonly Table2 table;
		private readonly string referenceName;
		private int parameterCount;

		public TableRowInstruction( Table2 table, string referenceName, int level )
		{
			this.table = table;
			this.referenceName = referenceName;
			this.SetPrecedence( 10 * level + 9 );
			// The stack effect is +1 for the bare table form; IncrementParameterCount sets it to 0
			// because an index argument's slot is reused.
			this.SetStackEffect( 1 );
		}

		public override Handle Execute( ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, ref int stackPointer, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitSubType, UnitConversionsSet unitConversions, bool isEquationEvaluation, IRuleReporter errorReporter )
		{
			int sp2 = stackPointer - 1;
			// sp3 is the slot written at the end: the index slot when an argument is present,
			// otherwise the first free slot.
			int sp3 = stackPointer;
			int rowId = -1;
			if( this.parameterCount == 1 )
			{
				Table2.TraceResolution( runSpaceContext, elementRunSpace, objectRunSpace.GetRunSpaceContext(), this.table.Name, false, "LoadTableRow Instruction Trace" );

				// Converts the one-based index to zero-based, so 3 becomes 2; fractions are
				// truncated.
				rowId = ( int )valueStack[sp2].GetNumber();
				rowId--;
				sp3--; //overwite index
				//optimize by using known reference
				if( !objectRunSpace.GetRunSpaceContext().IsTableStateRowIgnored() )
				{
					RefSetCache row_search_references = null;
					if( this.referenceName != null ) //Graphical reference object
					{
						// A graphical reference searches the context element's TableRows first.
						row_search_references = contextElement != null ? contextElement.TableRows : null;

						// A null run context counts as allowing the associated-object search.
						if( objectRunSpace.GetRunSpaceContext()?.IsAssociatedObjectSearched() ?? true )
						{
							var flag = row_search_references != null ? row_search_references.ContainsTable( this.table, objectRunSpace, DefinitionFlags.CRB ) : false;

							if( !flag )
							{
								// Falls back to the element tracked by a transfer-node context
								// when the context's own rows do not contain this table.
								var associated_obj = ( contextElement as TransferNode )?.IsTracked()?.A();
								if( associated_obj != null && associated_obj.TableRows.ContainsTable( this.table, objectRunSpace, DefinitionFlags.CRB ) )
									row_search_references = associated_obj.TableRows;
							}
						}
					}
					else
						row_search_references = ReferenceResolver.Resolve( this.table, objectRunSpace, runSpaceContext, elementRunSpace, objectRunSpace.GetRunSpaceContext(), DefinitionFlags.CRB, "LoadTableRow Instruction Get Best References" );
					if( row_search_references != null )
					{
						int[] orderedEntities = row_search_references.GetRowIndices( this.table, objectRunSpace );
						if( orderedEntities != null )
						{
							// Position maps to row: index 3 over [4, 9, 15, 20] reads row 15.
							// Index 5 is out of range and is reported with 5 and length 4 unless
							// past-row indexing is allowed, which leaves rowId at 4.
							if( rowId >= 0 && rowId < orderedEntities.Length )
								rowId = orderedEntities[rowId];
							else if( objectRunSpace.GetRunSpaceContext()?.IsPastRowIndexingAllowed() != true )
								errorReporter.ReportError( string.Format( ResourceStrings.aHg(), rowId + 1, this.table.Name, orderedEntities.Length ), runSpaceContext, objectRunSpace, contextElement );
						}
					}
				}
			}
			else
			{
				RowLookup activeRows = this.table.ResolveReference( runSpaceContext, objectRunSpace, elementRunSpace, contextElement, this.referenceName != null, objectRunSpace.GetRunSpaceContext(), errorReporter, "LoadTableRow Instruction Get Active Row" );
				if( activeRows.IsMissing )
					errorReporter.ReportError( string.Format( ResourceStrings.aHH(), this.table.Name, string.Empty, Table2.GetTraceText( runSpaceContext, elementRunSpace, objectRunSpace.GetRunSpaceContext() ) ), runSpaceContext, objectRunSpace, contextElement );
				// The index is taken even when the row is missing, after the error has been
				// reported.
				rowId = activeRows.index;

				// The bare form adds a slot, while the indexed form reuses the argument's slot.
				stackPointer = stackPointer + 1;//make room for value being returned
			}
			if( objectRunSpace.ObjectProcesses == null )
			{
				errorReporter.ReportError( ResourceStrings.ki(), runSpaceContext, objectRunSpace, contextElement );
				return Handle.Zero;
			}

			// The table's index in its parent's GetTables list selects the ObjectProcesses entry.
			var table_column_states = objectRunSpace.ObjectProcesses[this.table.Parent.GetTables().IndexOf( this.table )];
			ElementRunSpace rowInstance = table_column_states.GetRunSpace( rowId );
			valueStack[sp3] = new ExpressionValue( rowInstance );
			return Handle.Zero;
		}

		public override bool MakesTableReference( Table2 table )
		{
			return this.table == table;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override EvalCursor Scope => EvalCursor.FromSourceNode( this.table.GetScopeContext().GetStateDefinition() );

		public override string ToInfixString( System.Func<string> popFunc, ExpressionNode parentNode )
		{
			// Renders Ref.Table[i] or Table[i] with an index, and Ref.Table or Table without one.
			if( this.parameterCount == 1 )
			{
				if( this.referenceName != null )
					return $"{this.referenceName}.{this.table.Name}[{popFunc()}]";
				return $"{this.table.Name}[{popFunc()}]";
			}
			if( this.referenceName != null )
				return $"{this.referenceName}.{this.table.Name}";
			return this.table.Name;
		}

		public string IncrementParameterCount()
		{
			this.parameterCount++;
			this.SetStackEffect( 0 );
			// A second argument returns error text; the stack effect stays 0.
			return this.parameterCount > 1 ? ResourceStrings.nE() : null;
		}

		public int ParameterCount => this.parameterCount;

		public int NumberRequiredParameters => 0;
	}
}
