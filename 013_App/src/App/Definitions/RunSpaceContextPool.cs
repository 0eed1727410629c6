/*
 * Recycles ElementRunContext objects through a free list, and adapts a TableSource to the runtime
 * table and row interfaces used by executing code. RunSpaceContextPool links returned contexts
 * through their own next-in-pool pointer, so Rent pops the head and Return pushes onto it.
 * ElementRunContext.Dispose calls Return through the run's pool. TableRuntimeData turns row
 * requests into calls on the source's Table2. A caller-relative row index is first mapped to an
 * absolute one through ReferenceResolver, and each row's property readers and states are wrapped
 * in a TableRuntimeDataRow.
 */
using System;
using AddInRegistry;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Tables;
using App.Tokens;
using Engine;
using GalteZa;

namespace App.Definitions
{
	/// <summary>
	/// The free contexts form a singly linked chain whose head is freeContexts, so the pool
	/// allocates no list. Rent and Return read and write that head without any locking.
	/// </summary>
	internal class RunSpaceContextPool
	{
		public RunSpaceContextPool(SimulationRun simModel)
		{
			run = simModel;
		}

		/// <summary>
		/// Pops the head of the free chain, or builds a new context for the run when the chain is
		/// empty. It then initializes the context with the given run spaces and row target.
		/// Example: with chain C1 -&gt; C2, Rent returns C1 and leaves freeContexts at C2.
		/// </summary>
		public ElementRunContext Rent(ObjectRunSpace argObjectRunSpace, ElementRunSpace argElementRunSpace, ObjectRunSpace argParentObjectRunSpace, Table2 argTable, ObjectRunSpace argTargetObjectRunSpace, int argTableResultRowIndex)
		{
            ElementRunContext oCtx;
            if (freeContexts == null)
            {
                oCtx = new ElementRunContext(run);
            }
            else
            {
                oCtx = freeContexts;
                freeContexts = oCtx.GetNextInPool();
                // Unlinking keeps the rented context from still pointing into the free chain.
                oCtx.SetNextInPool(null);
            }

            // Initialize runs for both new and reused contexts, so a reused one never carries the
            // previous renter's run spaces or row target.
            oCtx.Initialize(argObjectRunSpace, argElementRunSpace, argParentObjectRunSpace, argTable, argTargetObjectRunSpace, argTableResultRowIndex);

            return oCtx;
        }

        /// <summary>
        /// Same as Rent under a second name.
        /// </summary>
        public ElementRunContext A(ObjectRunSpace argObjectRunSpace, ElementRunSpace argElementRunSpace, ObjectRunSpace argParentObjectRunSpace, Table2 argTable, ObjectRunSpace argTargetObjectRunSpace, int argTableResultRowIndex) => Rent(argObjectRunSpace, argElementRunSpace, argParentObjectRunSpace, argTable, argTargetObjectRunSpace, argTableResultRowIndex);

        /// <summary>
        /// Pushes the context back on the free chain after dropping its run space references. Its
        /// row reference cache is kept and only cleared by the next Initialize. A context must be
        /// returned once per rental: a second Return makes it point to itself, and later rents
        /// would then hand it out more than once.
        /// </summary>
        public void Return(ElementRunContext argTableExecutionContext)
        {
            argTableExecutionContext.ClearReferences();

            // Add context to free context pool
            argTableExecutionContext.SetNextInPool(freeContexts);
            freeContexts = argTableExecutionContext;
		}

		private readonly SimulationRun run;

		/// <summary>
		/// Head of the free chain; null when no returned context is waiting.
		/// </summary>
		private ElementRunContext freeContexts;
	}

	/// <summary>
	/// Runtime view of one table source. Row indexes given by callers are relative to the rows the
	/// calling context can reach, and are mapped onto the table's own row numbers before use.
	/// </summary>
	internal class TableRuntimeData : GalteZa.ITableRuntimeData
	{
		public TableRuntimeData(TableSource argTableProperties)
		{
			source = argTableProperties;
			// RunSpace has already been walked up by the TableSource constructor to the run space
			// related to the table's owner.
			objectRunSpace = argTableProperties.RunSpace;
		}

		public ITable Table
		{
			get
			{
				return source.Table;
			}
		}

		/// <summary>
		/// Three guards run before anything changes. Input-scope tables reject changes; a key value
		/// is refused when the scope context's Ba() is false; an unresolved key is refused when
		/// Ba() is true. The method then resolves the referent element run space for the caller's
		/// component object and asks the table to add the row. Finally it reads back the row's
		/// property readers from the name store and its states from the row element.
		/// </summary>
		private ITableRuntimeDataRow AddRowCore(IExecutionContext context, ExpressionValue argKeyValue)
		{
			if (source.Table.GetScopeContext().IsInput())
				throw new InvalidOperationException("Cannot modify row collection at runtime for a data table.");
			if (! argKeyValue.IsUnresolved() && ! source.Table.GetScopeContext().Ba())
				throw new InvalidOperationException("Cannot provide a key value for a table that does not have a key column.");
			if (argKeyValue.IsUnresolved() && source.Table.GetScopeContext().Ba())
				throw new InvalidOperationException("Cannot add a row without a key value for a table that has a key column.");

			TokenRunSpace argContextForQueryingTableReference = (context as ExecutionContextBase)?.GetComponentObject();

			ReferenceResolver.ResolveWithOwner(this.source.Table, this.source.RunSpace, argContextForQueryingTableReference, null, this.source.RunSpace.GetRunSpaceContext(), out ElementRunSpace argReferentElementRunSpace, DefinitionFlags.Runtime, "AddRowCore");

			var rowIndex = source.Table.AddRow(argContextForQueryingTableReference, argReferentElementRunSpace, source, argKeyValue);

            RowCollection eqs = source.Table.GetNameStore().d();
            IPropertyReaders props = null;
            // A row index at or past the collection count leaves props null instead of throwing.
            if (rowIndex < eqs.Count) props = eqs[rowIndex];
            var states = source.Table.GetRowElement(source.RunSpace, rowIndex);

            // States are also null when GetRowElement finds no row element.
            return new TableRuntimeDataRow(props, states?.GetElementData().States);
		}

		/// <summary>
		/// Adds a row without a key, which AddRowCore rejects when Ba() is true.
		/// </summary>
		public ITableRuntimeDataRow AddRow(IExecutionContext context)
		{
			return AddRowCore(context, ExpressionValue.NothingValue);
		}

		/// <summary>
		/// Accepts int, double or string keys; an int is widened to double, so 3 becomes the
		/// numeric value 3.0. Any other type, null included, keeps NothingValue, the same value
		/// AddRow(context) passes.
		/// </summary>
		public ITableRuntimeDataRow AddRow(IExecutionContext context, object aa)
		{
			ExpressionValue convertedValue = ExpressionValue.NothingValue;
			if (aa is int i)
			{
				convertedValue = (double)i;
			}
			else if (aa is double d)
			{
				convertedValue = d;
			}
			else if (aa is string s)
			{
				convertedValue = s;
			}
			return AddRowCore(context, convertedValue);
		}

		public int GetCount(IExecutionContext aa)
		{
			// Only a null context or an ExecutionContextBase is understood; any other context type
			// sees zero rows. The count uses the caller's component object, or null for a null
			// context.
			if (aa == null || aa is ExecutionContextBase)
			{
				return this.source.Table.FindRowIndex((aa as ExecutionContextBase)?.GetComponentObject(), null, this.objectRunSpace);
			}
			return 0;
		}
		/// <summary>
		/// Maps a position within the context's reachable rows to the table's absolute row index.
		/// Example: with resolved indices [4, 7, 9], index 1 returns 7 and index 3 throws. When
		/// nothing resolves, or the context is of another type, the index comes back unchanged.
		/// </summary>
		private int GetAbsoluteIndexFromRelativeIndex(int index, IExecutionContext context)
		{
			if (context == null || context is ExecutionContextBase)
			{
                int[] rowIndices = ReferenceResolver.Resolve(this.source.Table, this.source.RunSpace, (context as ExecutionContextBase)?.GetComponentObject(), null, this.source.RunSpace.GetRunSpaceContext(), DefinitionFlags.Runtime, "GetAbsoluteIndexFromRelativeIndex")?.GetRowIndices(this.source.Table, this.source.RunSpace);
				if (rowIndices != null)
				{
					if (index < rowIndices.Length)
					{
						index = rowIndices[index];
					}
					else
					{
						throw new IndexOutOfRangeException();
					}
				}
			}
			return index;
		}
		public ITableRuntimeDataRow GetRow(int index, IExecutionContext context)
		{
			// Bounds come from GetCount, so a context of any other type, whose count is zero,
			// throws here.
			if (index < 0 || index >= GetCount(context))
			{
				throw new IndexOutOfRangeException();
			}
			if (context == null || context is ExecutionContextBase)
			{
				index = GetAbsoluteIndexFromRelativeIndex(index, context);
                RowCollection eqs = this.source.Table.GetNameStore().d();
                IPropertyReaders props = null;
                if (index < eqs.Count) props = eqs[index];
                var states = this.source.Table.GetRowElement(this.source.RunSpace, index);

                return new TableRuntimeDataRow(props, states?.GetElementData().States);
			}
			return null;
		}

		/// <summary>
		/// Input-scope tables are rejected. For an ExecutionContextBase, each resolved row index is
		/// passed to SetCurrentRow, from last to first. When nothing resolves, or for any other
		/// context including null, ClearRow is called on the source run space instead.
		/// </summary>
		public void RemoveAllRows(IExecutionContext context)
		{
			if (this.source.Table.GetScopeContext().IsInput())
				throw new InvalidOperationException("Cannot modify row collection at runtime for a data table.");

			if (context is ExecutionContextBase)
			{
				int[] rows = ReferenceResolver.Resolve(this.source.Table, this.source.RunSpace, (context as ExecutionContextBase)?.GetComponentObject(), null, this.source.RunSpace.GetRunSpaceContext(), DefinitionFlags.Runtime, "RemoveAllRows")?.GetRowIndices(this.source.Table, this.source.RunSpace);
				if (rows != null)
				{
					for (int i = rows.Length - 1; i >= 0; i--)
					{
						this.source.Table.SetCurrentRow(this.source.RunSpace, rows[i]);
					}
				}
				else
				{
					this.source.Table.ClearRow(this.source.RunSpace);
				}
			}
			else
			{
				this.source.Table.ClearRow(this.source.RunSpace);
			}
		}

		/// <summary>
		/// Checks the relative index against GetCount, converts it to an absolute index, then hands
		/// it to SetCurrentRow. Example: with reachable rows [4, 7, 9], RemoveRow(2) acts on row 9.
		/// </summary>
		public void RemoveRow(int aa, IExecutionContext ab)
		{
			if (this.source.Table.GetScopeContext().IsInput())
				throw new InvalidOperationException("Cannot modify row collection at runtime for a data table.");

			if (aa < 0 || aa >= GetCount(ab))
			{
				throw new IndexOutOfRangeException();
			}
			aa = GetAbsoluteIndexFromRelativeIndex(aa, ab);

			this.source.Table.SetCurrentRow(this.source.RunSpace, aa);
		}

		private readonly TableSource source;
		private readonly ObjectRunSpace objectRunSpace;
	}

	/// <summary>
	/// Read-only pair of a row's property readers and states; either may be null when AddRowCore or
	/// GetRow found none.
	/// </summary>
	internal class TableRuntimeDataRow : GalteZa.ITableRuntimeDataRow
	{
		public TableRuntimeDataRow(IPropertyReaders props, IStates states)
		{
			properties = props;
			this.states = states;
		}

		public IPropertyReaders Properties => properties;

		public IStates States => states;

		private readonly IPropertyReaders properties;
		private readonly IStates states;
	}
}
