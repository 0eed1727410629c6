using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using AddInContexts;
using Parsing;
using App.Model;
using App.Tables;
using App.Expressions3;
using App.Facility;
using Dorvetec;
using ValueProviders;

namespace App.Definitions
{
	/// <summary>
	/// The values of a table's state columns, row by row: the stored (initial) value of each cell,
	/// and the current value a run has given it. A run starts from the stored values and drops its
	/// own when it ends.
	/// </summary>
	internal class ChildCollection
	{
		internal ChildCollection(Table2 table)
		{
			owner = table;
		}

		/// <summary>The table whose state values these are.</summary>
		public Table2 GetTable()
		{
			return owner;
		}

		/// <summary>
		/// The element each of the table's rows runs as (a run space per row): made once, from the
		/// definition that holds the table's state columns as its states.
		/// </summary>
		public TableStateElement GetRowElement()
		{
			if (rowElement == null)
			{
				rowElement = (TableStateElement)owner.GetScopeContext().GetStateDefinition().CreateInstance(owner.Name);
			}
			return rowElement;
		}

		/// <summary>
		/// The stored value of a cell; null for a row or column that has none.
		/// </summary>
		public object A(int row, StateVariable2 state)
		{
			lock (lockObject)
			{
				return Cell(storedValues, row, state);
			}
		}

		/// <summary>
		/// The current value of a cell: the run's value while a run has one, else the stored value.
		/// </summary>
		public object a(int row, StateVariable2 state)
		{
			lock (lockObject)
			{
				List<object> values;
				if (runValues != null && runValues.TryGetValue(state, out values) && row >= 0 && row < values.Count)
				{
					return values[row];
				}
				return Cell(storedValues, row, state);
			}
		}

		public object GetValue(int row, StateVariable2 state)
		{
			return A(row, state);
		}

		public object GetTargetValue(int row, StateVariable2 state)
		{
			return a(row, state);
		}

		/// <summary>The error a table cell shows for its state value: none, as state values are not checked.</summary>
		internal string A(TableRow row, string columnName) => null;

		/// <summary>A state column was added: it starts with no values.</summary>
		public void A(StateVariable2 state, int index)
		{
			lock (lockObject)
			{
				if (!storedValues.ContainsKey(state))
				{
					storedValues.Add(state, new List<object>());
				}
			}
		}

		/// <summary>
		/// The table was renamed: the row element, made under the table's name, is made anew
		/// under the new one when next asked for.
		/// </summary>
		public void A(Table2 table)
		{
			rowElement = null;
		}

		/// <summary>
		/// A state column was renamed: its values stay (they are kept by column); the row element,
		/// whose states carry the columns' names, is made anew when next asked for.
		/// </summary>
		public void A(StateVariable2 state, string oldName)
		{
			rowElement = null;
		}

		/// <summary>A state column was removed: its values go with it.</summary>
		public void A(StateVariable2 state)
		{
			lock (lockObject)
			{
				storedValues.Remove(state);
				runValues?.Remove(state);
			}
		}

		public void a(StateVariable2 state)
		{
			A(state);
		}

		/// <summary>
		/// Moves count rows from fromIndex to toIndex in every column. Returns true when any column
		/// held values, so the rows' indexes must be refreshed.
		/// </summary>
		public bool MoveRowValues(int fromIndex, int toIndex, int count)
		{
			bool moved = false;
			lock (lockObject)
			{
				moved |= MoveRows(storedValues, fromIndex, toIndex, count);
				if (runValues != null)
				{
					moved |= MoveRows(runValues, fromIndex, toIndex, count);
				}
			}
			return moved;
		}

		/// <summary>A row was inserted into the table: every column gets an empty value at its index.</summary>
		public void A(TableRow row)
		{
			lock (lockObject)
			{
				InsertRow(storedValues, row.Index);
				if (runValues != null)
				{
					InsertRow(runValues, row.Index);
				}
			}
		}

		/// <summary>A row was removed from the table: its value goes from every column.</summary>
		public void a(TableRow row)
		{
			lock (lockObject)
			{
				RemoveRow(storedValues, row.Index);
				if (runValues != null)
				{
					RemoveRow(runValues, row.Index);
				}
			}
		}

		/// <summary>The table's rows were cleared: every column keeps no values.</summary>
		public void ClearRows()
		{
			lock (lockObject)
			{
				foreach (List<object> values in storedValues.Values)
				{
					values.Clear();
				}
				if (runValues != null)
				{
					foreach (List<object> values in runValues.Values)
					{
						values.Clear();
					}
				}
			}
		}

		/// <summary>The table's repeat group was reset (its rows cleared), as Table2.OnReset tells it.</summary>
		public void c() => ClearRows();

		/// <summary>A run starts: the current values start as copies of the stored ones.</summary>
		public void StartRun()
		{
			lock (lockObject)
			{
				runValues = new Dictionary<StateVariable2, List<object>>();
				foreach (KeyValuePair<StateVariable2, List<object>> column in storedValues)
				{
					runValues.Add(column.Key, new List<object>(column.Value));
				}
			}
		}

		/// <summary>The run has ended: its values are dropped.</summary>
		public void EndRun()
		{
			lock (lockObject)
			{
				runValues = null;
			}
		}

		/// <summary>
		/// A run ends with its values kept: the values the run's rows hold in each column keep
		/// accepts become the stored values, row by row, so the next run starts from them. Key
		/// columns keep the row index they refer to; number and string columns their value.
		/// </summary>
		public void A(RunSpaceManager runSpaces, Func<StateVariable2, bool> keep)
		{
			lock (lockObject)
			{
				CopyRunSpaceValues(runSpaces, storedValues, keep);
			}
		}

		/// <summary>
		/// The run's state values are harvested (as the runner does each time the run's state
		/// changes, in whatever mode it runs): the values the run's rows hold become the current
		/// values the table shows, row by row, in every column. A planning run's values are the
		/// plan values: they start (see StartRun) when no Reset Plan started them, as Run Plan resets
		/// without applying the tables' role.
		/// </summary>
		public void A(RunSpaceManager runSpaces, AddInRegistry.ExperimentRunner.RunMode runMode)
		{
			lock (lockObject)
			{
				if (runValues == null && runMode == AddInRegistry.ExperimentRunner.RunMode.OperationalPlanningMode)
				{
					StartRun();
				}
				if (runValues != null)
				{
					CopyRunSpaceValues(runSpaces, runValues, state => true);
				}
			}
		}

		/// <summary>
		/// Writes the values the run's rows hold in each column keep accepts into the columns
		/// given, row by row. Key columns give the row index they refer to; date-and-time columns
		/// their date (as tables see it, not the run's hours); number and string columns their value.
		/// </summary>
		private static void CopyRunSpaceValues(RunSpaceManager runSpaces, Dictionary<StateVariable2, List<object>> columns, Func<StateVariable2, bool> keep)
		{
			foreach (StateVariable2 state in new List<StateVariable2>(columns.Keys))
			{
				if (!keep(state))
				{
					continue;
				}
				List<object> values = columns[state];
				for (int i = 0; i < runSpaces.GetCount(); i++)
				{
					StateRunSpace cell = runSpaces.GetRunSpace(i).StateRunSpaces[state.IntegerValue];
					object value;
					if (cell is KeyStateElement key)
					{
						value = key.GetIntegerValue();
					}
					else if (state.DataType == Dorvetec.DorvetecEnums.NumericDataType.DateTime)
					{
						value = cell.TableValue(null);
					}
					else if (cell.ExpressionType == ExpressionResultType.Number)
					{
						value = cell.ExpressionValue.GetNumber();
					}
					else if (cell.ExpressionType == ExpressionResultType.String)
					{
						value = cell.ExpressionValue.GetString();
					}
					else
					{
						continue;
					}
					while (values.Count <= i)
					{
						values.Add(null);
					}
					values[i] = value;
				}
			}
		}

		/// <summary>The element a row's stored state values are saved under (beside its TargetResults).</summary>
		internal const string CSh = "StateValues";

		private const string StateValueElementName = "StateValue";

		/// <summary>
		/// Reads a row's stored state values: a StateValue element per column, its State attribute
		/// naming the column and its text the value. Columns the table does not have are skipped.
		/// </summary>
		public bool A(XmlReader reader, LoadContext context, Table2 table, int row)
		{
			return reader.ReadToMatchingElementWithAttributes(CSh, (XmlHelper.ElementReadAction)null, delegate (XmlReader inner)
			{
				if (inner.NodeType != XmlNodeType.Element || inner.Name != StateValueElementName)
				{
					return false;
				}
				string name = inner.GetAttribute("State");
				string value = inner.ReadElementContentAsString();
				lock (lockObject)
				{
					StateVariable2 state = storedValues.Keys.FirstOrDefault(x => x.Name == name);
					if (state != null)
					{
						List<object> values = storedValues[state];
						while (values.Count <= row)
						{
							values.Add(null);
						}
						values[row] = value;
					}
				}
				return true;
			});
		}

		/// <summary>Holds the values while rows are read, so a run does not see a row half read; disposing lets go.</summary>
		public IDisposable HoldValues()
		{
			return new LockScope(lockObject);
		}

		/// <summary>As HoldValues: the scope a row's element is read in.</summary>
		public IDisposable F() => HoldValues();

		private sealed class LockScope : IDisposable
		{
			private object lockTaken;

			public LockScope(object lockObject)
			{
				Monitor.Enter(lockObject);
				lockTaken = lockObject;
			}

			public void Dispose()
			{
				if (lockTaken == null)
				{
					return;
				}
				Monitor.Exit(lockTaken);
				lockTaken = null;
			}
		}

		/// <summary>A planning run starts with the tables imported in the given role: its values start from the stored ones (see StartRun).</summary>
		public void ApplyRole(Table2.ColumnRole role) => StartRun();

		/// <summary>The planning run's values are let go again (see EndRun).</summary>
		public void ReleaseRole(Table2.ColumnRole role) => EndRun();

		/// <summary>The table's rows with their state values, as the add-in interface shows them.</summary>
		public GalteZa.ITableStateValueRows GetStateValueRows() => new StateValueRows(this);

		private sealed class StateValueRows : GalteZa.ITableStateValueRows
		{
			private readonly ChildCollection values;

			public StateValueRows(ChildCollection values)
			{
				this.values = values;
			}

			public int Count => values.owner.GetNameStore().GetRows().Count;

			public GalteZa.ITableStateValueRow this[int index] => new StateValueRow(values, index);

			public IEnumerator<GalteZa.ITableStateValueRow> GetEnumerator()
			{
				for (int i = 0; i < Count; i++)
				{
					yield return this[i];
				}
			}

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		}

		private sealed class StateValueRow : GalteZa.ITableStateValueRow, GalteZa.ITableStateValues
		{
			private readonly ChildCollection values;
			private readonly int row;

			public StateValueRow(ChildCollection values, int row)
			{
				this.values = values;
				this.row = row;
			}

			public GalteZa.ITableStateValues StateValues => this;

			private List<StateVariable2> Columns()
			{
				lock (values.lockObject)
				{
					return values.storedValues.Keys.ToList();
				}
			}

			public int Count => Columns().Count;

			public GalteZa.ITableStateValue this[int index] => new StateValue(values, row, Columns()[index]);

			public GalteZa.ITableStateValue this[string name]
			{
				get
				{
					StateVariable2 state = Columns().FirstOrDefault(x => x.Name == name);
					return state == null ? null : new StateValue(values, row, state);
				}
			}

			public IEnumerator<GalteZa.ITableStateValue> GetEnumerator()
			{
				return Columns().Select(state => (GalteZa.ITableStateValue)new StateValue(values, row, state)).GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		}

		/// <summary>A cell: its stored value (as the interactive run starts from it) and the plan run's current one.</summary>
		private sealed class StateValue : GalteZa.ITableStateValue
		{
			private readonly ChildCollection values;
			private readonly int row;
			private readonly StateVariable2 state;

			public StateValue(ChildCollection values, int row, StateVariable2 state)
			{
				this.values = values;
				this.row = row;
				this.state = state;
			}

			public object InteractiveValue => values.A(row, state);

			public object PlanValue => values.a(row, state);
		}

		private static object Cell(Dictionary<StateVariable2, List<object>> columns, int row, StateVariable2 state)
		{
			List<object> values;
			if (state != null && columns.TryGetValue(state, out values) && row >= 0 && row < values.Count)
			{
				return values[row];
			}
			return null;
		}

		private static void InsertRow(Dictionary<StateVariable2, List<object>> columns, int index)
		{
			foreach (List<object> values in columns.Values)
			{
				// Columns shorter than the index hold no values for rows from there on.
				if (index >= 0 && index <= values.Count)
				{
					values.Insert(index, null);
				}
			}
		}

		private static void RemoveRow(Dictionary<StateVariable2, List<object>> columns, int index)
		{
			foreach (List<object> values in columns.Values)
			{
				if (index >= 0 && index < values.Count)
				{
					values.RemoveAt(index);
				}
			}
		}

		private static bool MoveRows(Dictionary<StateVariable2, List<object>> columns, int fromIndex, int toIndex, int count)
		{
			bool moved = false;
			foreach (List<object> values in columns.Values)
			{
				if (fromIndex < 0 || count <= 0 || fromIndex >= values.Count)
				{
					continue;
				}
				int taken = Math.Min(count, values.Count - fromIndex);
				List<object> block = values.GetRange(fromIndex, taken);
				values.RemoveRange(fromIndex, taken);
				int target = Math.Max(0, Math.Min(toIndex, values.Count));
				values.InsertRange(target, block);
				moved = true;
			}
			return moved;
		}

		private readonly Table2 owner;

		private readonly object lockObject = new object();

		private readonly Dictionary<StateVariable2, List<object>> storedValues = new Dictionary<StateVariable2, List<object>>();

		private Dictionary<StateVariable2, List<object>> runValues;

		private TableStateElement rowElement;
	}
}
