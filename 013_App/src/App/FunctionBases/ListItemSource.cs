/*
 * Supplies the lists behind expression items. Each of three sources turns a run space into an
 * enumerable of expression values and also answers first, last and count queries without building
 * that enumerable. Alongside them, an extension builds a SQLite temp-store factory from release
 * options, and a writer buffers cell values in 200-row blocks, handing each finished block to a
 * temp store through a row callback.
 */
namespace App.FunctionBases
{
	using App.Collections;
	using App.Elements;
	using App.Facility;
	using App.Tokens;
	using Constraints;
	using Engine;
	using Dorvetec;
	using System;
	using System.Collections.Generic;


	/// <summary>
	/// Adapts any per-run-space list to an expression item: getItems fetches the list and getItem
	/// converts each element, so these two delegates decide the content.
	/// </summary>
	internal sealed class ListItemSource<T0> : IExpressionItem
	where T0 : class
	{
		private readonly Func<ElementRunSpace, bool> isValid;
		private readonly Func<ElementRunSpace, IReadOnlyList<T0>> getItems;
		private readonly Func<T0, ExpressionValue> getItem;
		private readonly string name;
		private readonly ExpressionResultType resultHint;
		private readonly ElementIconIndex iconIndex;

		public ListItemSource(string name, ExpressionResultType resultHint, ElementIconIndex iconIndex, Func<ElementRunSpace, bool> isValid, Func<ElementRunSpace, IReadOnlyList<T0>> getItems, Func<T0, ExpressionValue> getItem)
		{
			this.isValid = isValid;
			this.getItems = getItems;
			this.getItem = getItem;
			this.name = name;
			this.resultHint = resultHint;
			this.iconIndex = iconIndex;
		}

		/// <summary>
		/// Falls back to the Activity icon when none is given.
		/// </summary>
		public ListItemSource(string name, ExpressionResultType resultHint, Func<ElementRunSpace, bool> isValid, Func<ElementRunSpace, IReadOnlyList<T0>> getItems, Func<T0, ExpressionValue> getItem) : this(name, resultHint, ElementIconIndex.Activity, isValid, getItems, getItem)
		{
		}

		public string Name => this.name;

		public ExpressionResultType ExpressionResultTypeHint => this.resultHint;

		public ElementIconIndex ElementIconIndex => this.iconIndex;

		/// <summary>
		/// Because this is an iterator, getItems does not run on the call but on the first
		/// MoveNext, and it runs again for each fresh enumeration.
		/// </summary>
		public IEnumerable<ExpressionValue> GetItems(ElementRunSpace scenario)
		{
			var enumerator = this.getItems(scenario)?.GetEnumerator();
			// A null list from getItems gives an empty sequence rather than an exception.
			if (enumerator == null)
			{
				yield break;
			}

			using (enumerator)
			{
				while (enumerator.MoveNext())
				{
					ExpressionValue item = this.getItem(enumerator.Current);
					yield return item;
				}
			}
		}

		public bool IsValid(ElementRunSpace scenario)
		{
			return this.isValid(scenario);
		}

		public ExpressionValue GetFirstItem(ElementRunSpace scenario)
		{
			IReadOnlyList<T0> items = this.getItems(scenario);
			// An empty or null list gives NothingValue, so callers need not check the count first.
			if (items == null || items.Count <= 0)
			{
				return ExpressionValue.NothingValue;
			}

			return this.getItem(items[0]);
		}

		public ExpressionValue GetLastItem(ElementRunSpace scenario)
		{
			IReadOnlyList<T0> items = this.getItems(scenario);
			if (items == null || items.Count <= 0)
			{
				return ExpressionValue.NothingValue;
			}

			// For a list of 5 items this reads index 4.
			return this.getItem(items[items.Count - 1]);
		}

		public int GetItemCount(ElementRunSpace scenario)
		{
			return this.getItems(scenario)?.Count ?? 0;
		}
	}


	/// <summary>
	/// Exposes a LinkedQueue of run spaces as element references. The result hint is fixed, and
	/// every item is reported as valid.
	/// </summary>
	internal sealed class CollectionItemSource<T0> : IExpressionItem
	where T0 : ElementRunSpace
	{
		private readonly Func<ElementRunSpace, LinkedQueue<T0>> getQueue;
		private readonly string name;
		private readonly ExpressionResultType resultHint;
		private readonly ElementIconIndex iconIndex;

		public CollectionItemSource(string name, ElementIconIndex iconIndex, Func<ElementRunSpace, LinkedQueue<T0>> getRefCollection)
		{
			this.getQueue = getRefCollection;
			this.name = name;
			this.resultHint = ExpressionResultType.ElementReference;
			this.iconIndex = iconIndex;
		}

		public string Name => this.name;

		public ExpressionResultType ExpressionResultTypeHint => this.resultHint;

		public ElementIconIndex ElementIconIndex => this.iconIndex;

		public bool IsValid(ElementRunSpace scenario)
		{
			return true;
		}

		public IEnumerable<ExpressionValue> GetItems(ElementRunSpace scenario)
		{
			// A null delegate and a null queue both give an empty sequence.
			LinkedQueue<T0> collection = this.getQueue?.Invoke(scenario);
			if (collection == null)
			{
				yield break;
			}

			// Count() is called again on every pass, so the loop follows the queue's size as it
			// stands at each step.
			for (int i = 0; i < collection.Count(); ++i)
			{
				T0 element = collection.GetAt(i).E();
				yield return (ExpressionValue)(ElementRunSpace)element;
			}
		}

		public ExpressionValue GetFirstItem(ElementRunSpace scenario)
		{
			LinkedQueue<T0> refCollection = this.getQueue?.Invoke(scenario);
			var first = refCollection?.First();
			// A null node from First() counts the same as a null element: both give NothingValue.
			T0 obj = first != null ? first.E() : default(T0);
			if ((object)obj == null)
			{
				return ExpressionValue.NothingValue;
			}

			return (ExpressionValue)(ElementRunSpace)obj;
		}

		public ExpressionValue GetLastItem(ElementRunSpace scenario)
		{
			LinkedQueue<T0> refCollection = this.getQueue?.Invoke(scenario);
			var last = refCollection?.Last();
			T0 obj = last != null ? last.E() : default(T0);
			if ((object)obj == null)
			{
				return ExpressionValue.NothingValue;
			}

			return (ExpressionValue)(ElementRunSpace)obj;
		}

		public int GetItemCount(ElementRunSpace scenario)
		{
			LinkedQueue<T0> refCollection = this.getQueue?.Invoke(scenario);
			if (refCollection == null)
			{
				return 0;
			}

			return refCollection.Count();
		}
	}


	/// <summary>
	/// Lists the tokens of a process. Every query casts the run space to ProcessFlow, so passing
	/// any other type throws InvalidCastException.
	/// </summary>
	internal sealed class TokensInProcessSource : IExpressionItem
	{
		private readonly string name = "Tokens In Process";
		private readonly ExpressionResultType resultHint = ExpressionResultType.ElementReference;
		private readonly ElementIconIndex iconIndex = ElementIconIndex.Token;

		public string Name => this.name;

		public ExpressionResultType ExpressionResultTypeHint => this.resultHint;

		public ElementIconIndex ElementIconIndex => this.iconIndex;

		public bool IsValid(ElementRunSpace scenario)
		{
			return true;
		}

		/// <summary>
		/// Tokens with no simulationHost are skipped here, while GetItemCount returns TokenCount
		/// unchanged.
		/// </summary>
		public IEnumerable<ExpressionValue> GetItems(ElementRunSpace scenario)
		{
			ProcessFlow process = (ProcessFlow)(object)scenario;
			var enumerator = process.GetNameWithDisplay();
			try
			{
				while (enumerator.MoveNext())
				{
					TokenRunSpace current = enumerator.Current;
					if (current.simulationHost == null)
					{
						continue;
					}

					yield return (ExpressionValue)(ElementRunSpace)current;
				}
			}
			finally
			{
				// Disposing in finally releases the enumerator even when the caller stops the
				// sequence early.
				enumerator.Dispose();
			}
		}

		public ExpressionValue GetFirstItem(ElementRunSpace scenario)
		{
			TokenRunSpace value = ((ProcessFlow)(object)scenario).HeadToken;
			if (value == null)
			{
				return ExpressionValue.NothingValue;
			}

			return (ExpressionValue)(ElementRunSpace)value;
		}

		public ExpressionValue GetLastItem(ElementRunSpace scenario)
		{
			// The last item comes from IsReportable, while the first comes from HeadToken.
			TokenRunSpace value = ((ProcessFlow)(object)scenario).IsReportable;
			if (value == null)
			{
				return ExpressionValue.NothingValue;
			}

			return (ExpressionValue)(ElementRunSpace)value;
		}

		public int GetItemCount(ElementRunSpace scenario)
		{
			return ((ProcessFlow)(object)scenario).TokenCount;
		}
	}
}

namespace Constraints
{
    using AgentStatistics;
    using App.FunctionBases;
    using System;
    using System.Threading;


    internal static class KhExtensions
	{
		public static ITempDbStoreFactory ToItem(this ModelContext instance)
		{
			// Passes a key and a factory lambda to A. The lambda reads the maximum count, name and
			// enabled flag from ReleaseOptions and builds a new ReleaseOptions for each read.
			return instance.A<ITempDbStoreFactory>(ModelContext.ModelKeys.dQy, (ModelContext context) =>
			{
				int? maxCount = ReleaseOptions.Create(context).GetMaxCount();
				// With no maximum count configured, the current managed thread id is used as the
				// count.
				int count = maxCount.HasValue ? maxCount.GetValueOrDefault() : Thread.CurrentThread.ManagedThreadId;
				string name = ReleaseOptions.Create(context).GetName();
				bool? enabled = ReleaseOptions.Create(context).GetEnabled();
				return new SqliteStoreFactory(count, name, enabled);
			});
		}
	}


	/// <summary>
	/// Collects cell values for one table and writes them to the store one block of rows at a time.
	/// Dispose must be called, or the last block is never written.
	/// </summary>
	internal class BufferedRowWriter : IDisposable
	{
		private const int RowsPerBlock = 200;

		private readonly ITempDbStore store;

		private readonly string tableId;

		private readonly ColumnDefinition[] columns;

		private int firstRow;

		/// <summary>
		/// Row-major block holding RowsPerBlock rows, each Columns.Length wide.
		/// </summary>
		private object[] buffer;

		/// <summary>
		/// Minus one means nothing has been written to the current block, so Flush does nothing.
		/// </summary>
		private int lastRow = -1;

		public BufferedRowWriter(ITempDbStore service, string connectionId, ColumnDefinition[] metadata)
		{
			this.store = service;
			this.tableId = connectionId;
			this.columns = metadata;
			this.buffer = new object[RowsPerBlock * this.Columns.Length];
		}

		private ITempDbStore Store => this.store;

		private string TableId => this.tableId;

		private ColumnDefinition[] Columns => this.columns;

		private void Flush()
		{
			if (this.lastRow == -1)
			{
				return;
			}

			// The store pulls rows from TryGetRow, starting at firstRow.
			this.Store.AddOrUpdateRows(this.TableId, this.Columns, this.firstRow, new RowVisitor(this.TryGetRow));
		}

		public void SetValue(int row, int column, object value)
		{
			// A row outside the current block writes that block out and starts a new one. Rows
			// that move back and forth between blocks write the same block more than once.
			if (row < this.firstRow || row >= this.firstRow + RowsPerBlock)
			{
				this.Flush();
				// Integer division rounds down to the block start: with row 450, firstRow becomes
				// 400.
				this.firstRow = row / RowsPerBlock * RowsPerBlock;
				this.lastRow = -1;
				Array.Clear(this.buffer, 0, this.buffer.Length);
			}

			// With 3 columns, row 450 and column 1 give (450-400)*3+1 = 151.
			int index = (row - this.firstRow) * this.Columns.Length + column;
			this.buffer[index] = value;
			// Writes may arrive out of order within a block, so lastRow keeps the highest row
			// seen.
			this.lastRow = Math.Max(this.lastRow, row);
		}

		public void Dispose()
		{
			this.Flush();
		}

		/// <summary>
		/// Returns false beyond lastRow. Rows inside that range that were never set come back as
		/// nulls, because the buffer is cleared when a new block starts.
		/// </summary>
		private bool TryGetRow(int row, object[] values)
		{
			if (row > this.lastRow)
			{
				return false;
			}

			Array.Copy(this.buffer, (row - this.firstRow) * this.Columns.Length, values, 0, this.Columns.Length);
			return true;
		}
	}

	/// <summary>
	/// A column's name and the CLR type of its values: the column App.Batching.ColumnDefinition
	/// describes (as the SQLite table helper takes it), under the names the table cache reads.
	/// </summary>
	internal class ColumnDefinition : App.Batching.ColumnDefinition
	{
		public ColumnDefinition(string name, Type dataType)
			: base(name, dataType)
		{
		}

		/// <summary>
		/// Each read calls the base GetName and GetColumnType again rather than using stored
		/// copies.
		/// </summary>
		public string Name => this.GetName();

		public Type DataType => this.GetColumnType();
	}
}
