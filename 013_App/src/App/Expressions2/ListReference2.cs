using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Properties;
using App.Facility;
using App.Tables;
using App.Elements;
using App.Model;
using App.Bindings;
using App.Definitions;
using App.Expressions3;
using Engine;
using Resources;
using AutoCompleteProviders;
using AgentStatistics;
using AgentModel;
using Csv;

namespace App.Expressions2
{
	/// <summary>Data structure identifying a list: either a global list or a model table column that can be used as a list (e.g. lookup function).</summary>
	/// <remarks>A list that refers to a null (i.e. default) list definition should be referring to a table column (in which case the table column information must be non-null).</remarks>
	internal struct ListReference2 : IEquatable<ListReference2>
	{
		/// <summary>Initializes an instance of <see cref="ListReference2"/> for a global list.</summary>
		/// <param name="listDefinition">Metadata defining the list.</param>
		/// <param name="context">Context from which the list is referenced.</param>
		public ListReference2(ListDefinition listDefinition, ObjectRunSpace context)
		{
			this.listDefinition = listDefinition;
			this.context = context;
			this.columnInfo = null;
		}
		/// <summary>Initializes an instance of <see cref="ListReference2"/> for a table column in a model table.</summary>
		/// <param name="table">Model table containing the column.</param>
		/// <param name="property">Information identifying a table column in a model table.</param>
		/// <param name="context">Context from which the list is referenced.</param>
		/// <param name="rowIndices">Indices of the rows making up the list.</param>
		public ListReference2(Table2 table, PropertyDefinition property, ObjectRunSpace context, int[] rowIndices)
		{
			this.listDefinition = null;
			this.context = context;
			this.columnInfo = new TableColumnInfo(table, context, property, rowIndices);
		}
		/// <summary>Initializes an instance of <see cref="ListReference2"/> for a state-variable-table column in a model table.</summary>
		/// <param name="table">Model table containing the column.</param>
		/// <param name="state">Information identifying a state column in a model table.</param>
		/// <param name="context">Context from which the list is referenced.</param>
		/// <param name="rowIndices">Indices of the rows making up the list.</param>
		public ListReference2(Table2 table, StateVariable2 state, ObjectRunSpace context, int[] rowIndices)
		{
			this.listDefinition = null;
			this.context = context;
			this.columnInfo = new TableColumnInfo(table, context, state, rowIndices);
		}

		/// <summary>Static instance of <see cref="ListReference2"/> to serve as an empty or null list reference.</summary>
		public static readonly ListReference2 Empty = new ListReference2((ListDefinition)null, (ObjectRunSpace)null);

		/// <summary>If the list refers to a global list this is a reference to the existing global list metadata, otherwise it is null.</summary>
		private readonly ListDefinition listDefinition;

		/// <summary>If the list refers to a table column this is a reference to the existing table column information, otherwise it is null.</summary>
		private readonly TableColumnInfo columnInfo;

		/// <summary>Context required to help disambiguate/interpret what the list refers to when it's a table column.</summary>
		private readonly ObjectRunSpace context;


		/// <summary>Gets the global list definition, or null if the list is a table column.</summary>
		public readonly ListDefinition List() { return this.listDefinition; }

		/// <summary>Gets the table column information that describes the table column list.</summary>
		private readonly TableColumnInfo ColumnInfo { get { return this.columnInfo; } }

		/// <summary>Gets the current context to define/identify where the list operation is being referenced from.</summary>
		public readonly ObjectRunSpace Scope() { return this.context; }

		/// <summary>Gets the name of the list.</summary>
		public string Name()
		{
			return this.List()?.InstanceName ?? this.ColumnInfo?.GetName();
		}

		/// <summary>Gets the display name of the list.</summary>
		public string DisplayName()
		{
			return this.List()?.DisplayName ?? this.ColumnInfo?.GetDisplayName();
		}

		/// <summary>Gets a value indicating whether the list is null.</summary>
		/// <remarks>A default table column list refers to an unassigned list.</remarks>
		public bool IsUnbound()
		{
			// A table-column reference with no table counts as unbound too, so Empty (null list,
			// null column info) is unbound.
			return this.List() == null && (this.ColumnInfo == null || this.ColumnInfo.A() == null);
		}

		public bool IsUnspecified() => this.IsUnbound();

		public bool c() => this.IsUnbound();

		public string GetName() => this.Name();

		public string b() => this.Name();

		/// <summary>Gets the list documentation, or a null reference if there is no documentation.</summary>
		public string Description()
		{
			return this.List()?.Description ?? this.ColumnInfo?.GetDescription();
		}

		/// <summary>Gets the list type.</summary>
		public Dorvetec.ListType? ListType()
		{
			var list = this.List();
			if (list == null)
				return ColumnInfo?.GetProperty()?.TableColumnListType ?? ColumnInfo?.GetState()?.TableColumnListType;
			else
				return list.ListType;
		}

		/// <summary>Gets the fully qualified list type name.</summary>
		public string TypeName()
		{
			// An unbound reference gives the bare suffix "List" because its type is empty.
			return (this.ListType()?.ToString() ?? string.Empty) + "List";
		}

		/// <summary>
		/// It is only safe to call this for global lists.  For other column types, the elements will
		/// just be default values (e.g. null, casted as a null ExpressionElement).
		/// </summary>
		public RowEnumerable<T> EnumerateRows<T>(IRunSpaceContext runSpaceContext, ObjectRunSpace scope) where T: ObjectNameProperty
		{
			if (this.List() == null)
				ErrorReporter.Report(runSpaceContext, "Table columns as lists are not supported here.");

			return new RowEnumerable<T>(this.List()?.bW().fdk);
		}

		public ColumnEnumerable EnumerateColumns(IRunSpaceContext runSpaceContext, ObjectRunSpace scope)
		{
			// For a global list the list rows drive the enumeration and the column info is
			// ignored; for a column reference the rows are null and the column info is used.
			return new ColumnEnumerable(this.List()?.bW().fdk, this.ColumnInfo, runSpaceContext, this.Scope());
		}

		public int CountRows(IRunSpaceContext runSpaceContext, ObjectRunSpace scope)
		{
			if (this.List() == null)
			{
				// Explicit row indices take precedence; without them the count comes from the
				// table.
				if (this.ColumnInfo.GetRowIndices() != null)
					return this.ColumnInfo.GetRowIndices().Length;
				return this.ColumnInfo.A().FindRowIndex(runSpaceContext, (ElementRunSpace)null, this.Scope());
			}
			else
				return this.List().bW().fdk.Count;
		}

		public bool TryFindKey(out RowRef key)
		{
			key = new RowRef((string)null, -1);
			// A key is only looked for when the list has at least one explicit row index.
			if ((this.ColumnInfo?.GetRowIndices()?.Length ?? 0) > 0)
			{
				if (this.ColumnInfo?.A() != null)
				{
					foreach (ForeignKeyProperty foreignKey in this.ColumnInfo.A().GetScopeContext().GetForeignKeys())
					{
						// The foreign key value in the first listed row names the candidate parent
						// row.
						var keyRow = (this.ColumnInfo.A().GetNameStore().d()[this.ColumnInfo.GetRowIndices()[0]][foreignKey.dup] as IGanttRowInfo)?.bh();
						if (keyRow != null)
						{
							RowSet<int> keyRows = this.ColumnInfo.A().GetRowSet(keyRow.dvP, foreignKey);
							if (!keyRows.IsEmpty())
								if (keyRows.Count == this.ColumnInfo.GetRowIndices().Length)
									if (keyRows.SetEquals(this.ColumnInfo.GetRowIndices()))
									{
										key = new RowRef(foreignKey.ParentTable, keyRow.dvP);
										return true;
									}
						}
					}
				}
			}

			return false;
		}

		public string QualifiedName()
		{
			// An unbound reference is formatted as the nothing name; a table-column reference is
			// formatted by its own name.
			if (this.IsUnbound())
				return PropertyNames.NothingName;
			else if (this.Scope() == null)
				return this.Name();
			else if (((ElementRunSpace)this.Scope()).IsRoot())
				return this.Name();
			else if (this.ColumnInfo != null)
				return this.Name(); // don't return the fully qualified name here: the name of a table column list is always defined in local scope
			else
				return this.Scope().HierarchicalName + "." + this.Name();
		}

		public override int GetHashCode()
		{
			// 17 and 23 are the usual multiply-and-add seeds; a null part is skipped, so Empty
			// hashes to 17.
			int hash = 17;
			if (this.List() != null)
				hash = hash * 23 + this.List().GetHashCode();
			if (this.Scope() != null)
				hash = hash * 23 + this.Scope().GetHashCode();
			if (this.ColumnInfo != null)
				hash = hash * 23 + this.ColumnInfo.GetHashCode();
			return hash;
		}

		public bool Equals(ListReference2 other)
		{
			// List and scope are compared by reference; the column info only has to be equal by
			// value.
			if (this.List() == other.List() && this.Scope() == other.Scope())
			{
				if (this.ColumnInfo == null && other.ColumnInfo == null)
					return true;
				if (this.ColumnInfo != null && other.ColumnInfo != null && this.ColumnInfo.Equals(other.ColumnInfo))
					return true;
			}

			return false;
		}

		public override bool Equals(object other)
		{
			// The unboxing cast throws when other is null or of another type, instead of returning
			// false.
			return this.Equals((ListReference2) other);
		}

		public struct RowEnumerator<T0> : System.Collections.Generic.IEnumerator<T0>, System.Collections.IEnumerator, System.IDisposable where T0: ObjectNameProperty
		{
			private T0 current;
			private int index;
			private readonly RowCollection rows;

			public RowEnumerator(RowCollection rows)
			{
				this.rows = rows;
				this.current = default(T0);
				this.index = -1;
			}

			public T0 Current
			{
				get
				{
					return this.current;
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return this.current;
				}
			}

			public bool MoveNext()
			{
				if (this.rows == null)
					return false;

				this.index++;
				if (this.index >= this.rows.Count)
					return false;

				var row = this.rows[this.index];
				// The element is taken from the first cell of each row.
				this.current = (T0)(object) row[0];

				return true;
			}

			public void Reset()
			{
				throw new NotSupportedException();
			}

			public void Dispose()
			{

			}
		}

		public struct RowEnumerable<T0> : System.Collections.Generic.IEnumerable<T0>, System.Collections.IEnumerable where T0: ObjectNameProperty
		{
			private readonly RowCollection rows;

			public RowEnumerable(RowCollection rows)
			{
				this.rows = rows;
			}

			public RowEnumerator<T0> GetEnumerator()
			{
				return new RowEnumerator<T0>(this.rows);
			}

			public RowEnumerator<T0> A() => this.GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator()
			{
				return (IEnumerator) this.GetEnumerator();
			}

			IEnumerator<T0> IEnumerable<T0>.GetEnumerator()
			{
				return this.GetEnumerator();
			}
		}

		public struct ColumnEnumerator : System.Collections.Generic.IEnumerator<ConstraintFilter>, System.Collections.IEnumerator, System.IDisposable
		{
			private ConstraintFilter current;
			private int index;
			private readonly RowCollection rows;
			private readonly TableColumnInfo columnInfo;
			private readonly IRunSpaceContext runSpaceContext;
			private readonly ObjectRunSpace scope;

			public ColumnEnumerator(RowCollection rows, TableColumnInfo tableColumnInfo, IRunSpaceContext runSpaceContext, ObjectRunSpace scope)
			{
				this.rows = rows;
				this.columnInfo = tableColumnInfo;
				this.runSpaceContext = runSpaceContext;
				this.scope = scope;
				this.current = ConstraintFilter.CNp;
				this.index = -1;
			}

			public ConstraintFilter Current
			{
				get { return this.current; }
			}

			object IEnumerator.Current
			{
				get { return this.current; }
			}

			public bool MoveNext()
			{
				this.index++;

				int rowIndex = -1;
				PropertyInstance tableProperty = null;
				ObjectRunSpace resultExpressionOfProperty = null;
				if (this.rows != null)
				{
					if (this.index >= this.rows.Count)
						return false;

					tableProperty = this.rows[this.index][0];
				}
				else
				{
					int[] rowIndices = this.columnInfo.GetRowIndices();
					// Without explicit row indices every row of the table in the column's scope is
					// enumerated, and the position is used as the row index.
					int count = rowIndices?.Length ?? this.columnInfo.A().CountRows(this.columnInfo.a());
					if (this.index >= count)
						return false;

					rowIndex = this.index;
					if (rowIndices != null)
						rowIndex = rowIndices[this.index];

					// For a state column the value comes from the row element's run-time state,
					// not from stored cells.
					if (this.columnInfo.GetState() != null)
					{
						ElementRunSpace mdlObj = this.columnInfo.A().GetRowElement(this.columnInfo.a(), rowIndex);
						if (mdlObj != null)
						{
							resultExpressionOfProperty = (mdlObj.StateRunSpaces[this.columnInfo.GetState().IntegerValue].ExpressionValue.GetElement() as ObjectRunSpace);
						}
					}
					else
					{
						tableProperty = this.columnInfo.A().GetNameStore().d()[rowIndex][this.columnInfo.GetProperty().dup];
					}
				}

				if (tableProperty != null)
				{
					// The reference is resolved against the column's scope when it has one, and
					// otherwise against the caller's scope.
					resultExpressionOfProperty = ElementResolver.ResolveSpecificElementInParent<ObjectRunSpace>(this.runSpaceContext, tableProperty, this.columnInfo?.a() ?? this.scope, true, false);
				}

				// rowIndex stays -1 for global-list rows.
				this.current = new ConstraintFilter(resultExpressionOfProperty, this.columnInfo, rowIndex);

				return true;
			}

			public void Reset()
			{
				throw new NotSupportedException();
			}

			public void Dispose()
			{
				
			}
		}

		public struct ColumnEnumerable : System.Collections.Generic.IEnumerable<ConstraintFilter>, System.Collections.IEnumerable
		{
			private readonly RowCollection rows;
			private readonly TableColumnInfo columnInfo;
			private readonly IRunSpaceContext runSpaceContext;
			private readonly ObjectRunSpace scope;

			public ColumnEnumerable(RowCollection rows, TableColumnInfo tableColumnInfo, IRunSpaceContext runSpaceContext, ObjectRunSpace scope)
			{
				this.rows = rows;
				this.columnInfo = tableColumnInfo;
				this.runSpaceContext = runSpaceContext;
				this.scope = scope;
			}

			public ColumnEnumerator GetEnumerator()
			{
				return new ColumnEnumerator(this.rows, this.columnInfo, this.runSpaceContext, this.scope);
			}

			public ColumnEnumerator A() => this.GetEnumerator();

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return (System.Collections.IEnumerator) this.GetEnumerator();
			}

			IEnumerator<ConstraintFilter> IEnumerable<ConstraintFilter>.GetEnumerator()
			{
				return this.GetEnumerator();
			}
		}
	}

	internal class ListValueComparer : IValueComparer<ListReference2>, IEqualityComparer<ListReference2>
	{
		public bool Equals(ListReference2 x, ListReference2 y)
		{
			return x.Equals(y);
		}

		public string FormattedValue(IUnitContext unitContext, ListReference2 value, int index, StateRunSpace runSpace)
		{
			return value.QualifiedName();
		}

		public ListReference2 FromExpressionResult(ListReference2 current, ExpressionValue result, int index, StateRunSpace runSpace)
		{
			// The stored value is replaced by the expression result; the current value is not
			// used.
			return result.GetList();
		}

		public ExpressionValue ToExpressionResult(ListReference2 value, int index, StateRunSpace runSpace)
		{
			return new ExpressionValue(value);
		}

		public int GetHashCode(ListReference2 value)
		{
			return value.GetHashCode();
		}

		public ListReference2 GetInitialValue(StateRunSpace runSpace, ObjectRunSpace context)
		{
			return ListReference2.Empty;
		}
	}

	internal class ListValueStore : ArrayInitializationBase<ListReference2, ListValueComparer>
	{
		private readonly Dictionary<int, ValueChangeHandler> handlers;

		public ListValueStore(StateValueProperty owner, ElementRunSpace runSpace)
			: base(owner, runSpace)
		{
			this.handlers = new Dictionary<int, ValueChangeHandler>();
		}

		protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace context)
		{
			var expressionResult = (ExpressionValue) property.F(null, context);
			// A result of any other type becomes Empty instead of being stored.
			if (expressionResult.ResultType == Dorvetec.ExpressionResultType.ListReference)
				return expressionResult;
			else
				return new ExpressionValue(ListReference2.Empty);
		}

		protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ResolvedSlot<PropertyInstance> prop, int index, ObjectRunSpace context)
		{
			var expressionResult = (ExpressionValue) prop.Evaluate((IRunSpaceContext)null, context, index);
			if (expressionResult.ResultType == Dorvetec.ExpressionResultType.ListReference)
				return expressionResult;
			else
				return new ExpressionValue(ListReference2.Empty);
		}

		internal override void InitializeStateImpl(StateRunSpace.InitializationKind kind)
		{
			if (fFW != null)
			{
				for (int i = 0; i < this.fFW.GetCount(); i++)
				{
					this.SetValue(i, ListReference2.Empty);
				}
			}

			base.InitializeStateImpl(kind);
		}

		protected override void SetValue(int index, ListReference2 value)
		{
			if (this.fFW == null)
				return;

			// Handlers are swapped only when the scope object changes; a new value with the same
			// scope keeps the handler it already has.
			var newList = !ReferenceEquals(this.fFW.GetValue(index).Scope(), value.Scope());
			if (newList)
			{
				var agent = ElementReferenceResolver.ResolveReference(this.fFW.GetValue(index).Scope());
				if (agent != null)
				{
					ValueChangeHandler handler;
					if (this.handlers.TryGetValue(index, out handler) == true)
					{
						agent.RemoveSizeIndexChangedHandler(handler.HandleChanged);
						// The slot is set to null rather than removed, so TryGetValue can still
						// succeed and a later removal passes a null handler.
						this.handlers[index] = null;
					}
				}
			}

			// The new value has to be stored before the second resolve, which reads the new scope.
			this.fFW.SetValue(index, value);

			if (newList)
			{
				var agent = ElementReferenceResolver.ResolveReference(this.fFW.GetValue(index).Scope());
				if (agent != null)
				{
					var handler = new ValueChangeHandler(index, this);
					// Whenever the referenced agent changes size or index, the slot is cleared
					// back to Empty.
					agent.AddSizeIndexChangedHandler(handler.HandleChanged);
					this.handlers[index] = handler;
				}
			}
		}

		protected override void CopyFromCore(StateRunSpace source)
		{
			var sourceRow = (ListValueStore) source;
			if (sourceRow.fFW != null)
			{
				if (this.fFW != null && this.fFW.GetCount() == sourceRow.fFW.GetCount())
				{
					for (int i = 0; i < this.fFW.GetCount(); i++)
					{
						this.SetValue(i, sourceRow.fFW.GetValue(i));
					}
				}
				else
				{
					// The old slots are cleared first so their handlers are detached before the
					// storage is replaced.
					if (this.fFW != null)
						for (int i = 0; i < this.fFW.GetCount(); i++)
						{
							this.SetValue(i, ListReference2.Empty);
						}
					this.fFW = new BlockArray<ListReference2>(sourceRow.fFW.GetCount(), 8192L);
					for (int i = 0; i < this.fFW.GetCount(); i++)
					{
						this.SetValue(i, sourceRow.fFW.GetValue(i));
					}
				}
			}
		}

		public override void SetValueAt(StateRunSpace.ArrayIndex arrayIndex, int index, ExpressionValue value)
		{
			if (index == -1)
			{
				// An index of -1 stands for the whole element, so the handler tracking runs before
				// the base class stores the value.
				this.SetValue(arrayIndex.Index, value.GetList());
			}
			base.SetValueAt(arrayIndex, index, value);
		}

		public override void SetValueWithoutRunSpaceNotificationsAt(StateRunSpace.ArrayIndex arrayIndex, int index, ExpressionValue value)
		{
			if (index == -1)
			{
				this.SetValue(arrayIndex.Index, value.GetList());
			}
			base.SetValueWithoutRunSpaceNotificationsAt(arrayIndex, index, value);
		}

		public override Dorvetec.ExpressionResultType ExpressionType
		{
			get { return Dorvetec.ExpressionResultType.ListReference; }
		}

		private class ValueChangeHandler
		{
			private readonly int index;
			private readonly ListValueStore store;

			public ValueChangeHandler(int index, ListValueStore store)
			{
				this.index = index;
				this.store = store;
			}

			public void HandleChanged(object sender, EventArgs e)
			{
				// Clearing goes through SetValue, which detaches this handler from the agent it is
				// attached to, because Empty has a null scope.
				this.store.SetValue(this.index, ListReference2.Empty);
			}
		}
	}
}
