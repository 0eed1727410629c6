using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using App.Definitions;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using Targets;

namespace Dorvetec.Containers
{
	[System.Reflection.Obfuscation(Exclude = true)]
	class TableInnerJoinView : System.ComponentModel.IBindingList, System.Collections.ICollection, System.Collections.IEnumerable, System.Collections.IList, ITypedList
	{
		//Just used as empty innerlist so _innerList is never null
		static readonly BindingList<object> EMPTY_LIST = new BindingList<object>();
		readonly Table2 _table;
		readonly DefinitionVisibility _type;
		readonly System.ComponentModel.IBindingList _innerList;

		internal readonly struct JoinRelation : IEquatable<JoinRelation>
		{
			public JoinRelation(Table2 from, Table2 to, string name, object definition)
			{
				From = from; To = to; Name = name; Definition = definition;
				Kind = definition is ForeignKeyProperty ? JoinRelationKind.Property :
				definition is TableKeyProperty ? JoinRelationKind.State :
				JoinRelationKind.Other;
			}

			public Table2 From { get; }
			public Table2 To { get; }
			public string Name { get; }
			public object Definition { get; }

			// Intern Kind to avoid type comparisons in hot path
			private enum JoinRelationKind : byte { Other, Property, State }
			private JoinRelationKind Kind { get; }

			/// <summary>
			/// Tables compare by reference and Definition is ignored, so two relations with the
			/// same ends, kind and name are equal. The hash uses the same fields, which keeps it
			/// consistent with Equals.
			/// </summary>
			public bool Equals(JoinRelation other) =>
				ReferenceEquals(From, other.From) &&
				ReferenceEquals(To, other.To) &&
				Kind == other.Kind &&
				string.Equals(Name, other.Name, StringComparison.Ordinal);

			public override bool Equals(object obj) => obj is JoinRelation other && Equals(other);
			public override int GetHashCode()
			{
				unchecked
				{
					int h = 17;
					h = (h * 23) ^ RuntimeHelpers.GetHashCode(From);
					h = (h * 23) ^ RuntimeHelpers.GetHashCode(To);
					h = (h * 23) ^ (int)Kind;
					// Hashing a null Name as empty matches string.Equals treating two nulls as
					// equal.
					h = (h * 23) ^ StringComparer.Ordinal.GetHashCode(Name ?? string.Empty);
					return h;
				}
			}

			public static bool operator ==(JoinRelation left, JoinRelation right) => left.Equals(right);
			public static bool operator !=(JoinRelation left, JoinRelation right) => !left.Equals(right);
		}

		/// <summary>
		/// Used only by designers. It builds an empty CrM view with no table, so no join columns
		/// are added.
		/// </summary>
		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public TableInnerJoinView()
			: this(innerList: null, DefinitionVisibility.CrM)
		{
		}
		public TableInnerJoinView(Table2 table, DefinitionVisibility type)
		{
			_table = table;
			_type = type;

			System.ComponentModel.IBindingList tempInnerList = _table.GetNameStore().d();

			//Just used as empty innerlist so _innerList is never null
			_innerList = tempInnerList ?? EMPTY_LIST;
		}
		private TableInnerJoinView(System.ComponentModel.IBindingList innerList, DefinitionVisibility type)
		{
			_table = null;
			_type = type;

			//Just used as empty innerlist so _innerList is never null
			_innerList = innerList ?? EMPTY_LIST;
		}
		#region IBindingList Members

		public void AddIndex(PropertyDescriptor property)
		{
			_innerList.AddIndex(property);
		}

		public object AddNew()
		{
			return _innerList.AddNew();
		}

		public bool AllowEdit
		{
			get { return _innerList.AllowEdit; }
		}

		public bool AllowNew
		{
			get { return _innerList.AllowNew; }
		}

		public bool AllowRemove
		{
			get { return _innerList.AllowRemove; }
		}

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			_innerList.ApplySort(property, direction);
		}

		public int Find(PropertyDescriptor property, object key)
		{
			return _innerList.Find(property, key);
		}

		public bool IsSorted
		{
			get { return _innerList.IsSorted; }
		}

		public event ListChangedEventHandler ListChanged
		{
			add { _innerList.ListChanged += value; }
			remove { _innerList.ListChanged -= value; }
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
			_innerList.RemoveIndex(property);
		}

		public void RemoveSort()
		{
			_innerList.RemoveSort();
		}

		public ListSortDirection SortDirection
		{
			get { return _innerList.SortDirection; }
		}

		public PropertyDescriptor SortProperty
		{
			get { return _innerList.SortProperty; }
		}

		public bool SupportsChangeNotification
		{
			get { return _innerList.SupportsChangeNotification; }
		}

		public bool SupportsSearching
		{
			get { return _innerList.SupportsSearching; }
		}

		public bool SupportsSorting
		{
			get { return _innerList.SupportsSorting; }
		}

		#endregion

		#region IList Members

		public int Add(object value)
		{
			return _innerList.Add(value);
		}

		public void Clear()
		{
			_innerList.Clear();
		}

		public bool Contains(object value)
		{
			return _innerList.Contains(value);
		}

		public int IndexOf(object value)
		{
			return _innerList.IndexOf(value);
		}

		public void Insert(int index, object value)
		{
			_innerList.Insert(index, value);
		}

		public bool IsFixedSize
		{
			get { return _innerList.IsFixedSize; }
		}

		public bool IsReadOnly
		{
			get { return _innerList.IsReadOnly; }
		}

		public void Remove(object value)
		{
			_innerList.Remove(value);
		}

		public void RemoveAt(int index)
		{
			_innerList.RemoveAt(index);
		}

		public object this[int index]
		{
			get
			{
				// Indexes at or past the inner list's count, and below the state row count, return
				// a new placeholder each call. Two reads of one index therefore never give the
				// same instance.
				if (GetStateRowsCount != null && index >= _innerList.Count && index < GetStateRowsCount())
				{
					return new GetStateValueProxyObject(index);
				}

				return _innerList[index];
			}
			set { _innerList[index] = value; }
		}

		#endregion

		#region ICollection Members

		public void CopyTo(Array array, int index)
		{
			_innerList.CopyTo(array, index);
		}

		public virtual int Count
		{
			// When there are more state rows than inner rows, the extra rows are placeholders.
			get { return Math.Max(_innerList.Count, GetStateRowsCount?.Invoke() ?? 0); }
		}

		public bool IsSynchronized
		{
			get { return _innerList.IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return _innerList.SyncRoot; }
		}

		#endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			// The state row count is read once, when enumeration starts. Placeholders continue
			// numbering from the inner row count, and none are produced when the inner list is as
			// long or longer.
			int getStateRowsCount = GetStateRowsCount?.Invoke() ?? 0;
			int rowIndex = 0;
			foreach (object item in _innerList)
			{
				yield return item;
				rowIndex++;
			}

			while (rowIndex < getStateRowsCount)
			{
				yield return new GetStateValueProxyObject(rowIndex);
				rowIndex++;
			}
		}
		#endregion

		/// <summary>
		/// Dedicated column and table-list types pass in every view. Other types depend on the
		/// view, and any view other than these two passes nothing more.
		/// </summary>
		private bool IsValidTableColumnForDashboard(PropertyDescriptor propDesc)
		{
			// Dedicated types
			if (propDesc is ColumnPropertyDescriptor || propDesc is TableListDescriptor)
				return true;

			switch (_type)
			{
				case DefinitionVisibility.CrM:
					return propDesc is PrimaryValueDescriptor || propDesc is PrimaryListDescriptor || propDesc is ValueDescriptor || propDesc is UpperBoundDescriptor || propDesc is TargetTotalDescriptor || propDesc is TargetCountDescriptor;
				case DefinitionVisibility.Crm:
					return propDesc is PlanValueDescriptor || propDesc is PlanListDescriptor || propDesc is LowerBoundDescriptor || propDesc is DataFormatDescriptor || propDesc is TargetTotalDescriptor || propDesc is TargetCountDescriptor;
				default:
					return false;
			}
		}

		public Func<int, StateVariable2, object> GetStateValueFunc { get; set; }
		public Func<int> GetStateRowsCount { get; set; }

		public virtual System.ComponentModel.PropertyDescriptorCollection GetItemProperties(System.ComponentModel.PropertyDescriptor[] listAccessors)
		{
			PropertyDescriptorCollection innerPropDescs = null;
			Table2[] excludeTables = null;
			Table2 curTable = _table;
			// Nested list request: columns come from the key-referenced table. Every earlier
			// accessor must also be this descriptor type, or the cast below throws
			// InvalidCastException.
			if (listAccessors != null && listAccessors.Length > 0 && listAccessors[^1] is TableInnerJoinViewForeignKeyListPropertyDescriptor fkListDesc)
			{
				ListDescriptorBase fk = fkListDesc.Inner;
				innerPropDescs = fk.GetChildProperties();
				curTable = fk.Table;
				if (_table != null)
				{
					// need to prevent passes through the same table twice in the descriptor path
					List<Table2> tableList = new List<Table2> { _table };
					for (int i = 0; i < listAccessors.Length - 1; i++)
					{
						var prevFKeyProp = (TableInnerJoinViewForeignKeyListPropertyDescriptor)listAccessors[i];
						tableList.Add(prevFKeyProp.Inner.Table);
					}
					// Holds the root and every table already passed, in path order.
					excludeTables = tableList.ToArray();
				}
			}
			else if (this._innerList is ITypedList typedList)
			{
				innerPropDescs = typedList.GetItemProperties(listAccessors);
			}

			if (innerPropDescs == null)
			{
				// With no column source, binding sees an empty, non-null collection.
				return new PropertyDescriptorCollection(null);
			}

			// Iterates backwards so removals do not shift indexes still to be visited.
			for (int i = innerPropDescs.Count - 1; i >= 0; i--)
			{
				if (!IsValidTableColumnForDashboard(innerPropDescs[i]))
				{
					innerPropDescs.RemoveAt(i);
				}
			}

			// Swaps are done in place so column order is kept. Each test reads the slot again, so
			// a descriptor inserted by one test is still checked by the later ones.
			for (int i = 0; i < innerPropDescs.Count; i++)
			{
				if (innerPropDescs[i] is PlanValueDescriptor staticVirtProp)
				{
					innerPropDescs.RemoveAt(i);
					// GetStateValueFunc is captured now. Setting it after the columns are built
					// does not reach these descriptors.
					innerPropDescs.Insert(i, new ProxyValueDescriptor(staticVirtProp, GetStateValueFunc));
				}

				if (innerPropDescs[i] is PlanListDescriptor userPropImp)
				{
					innerPropDescs.RemoveAt(i);
					innerPropDescs.Insert(i, new ActiveListDescriptor(userPropImp.B()));
				}

				if (innerPropDescs[i] is ListDescriptorBase fk)
				{
					innerPropDescs.RemoveAt(i);
					innerPropDescs.Insert(i, new TableInnerJoinViewForeignKeyListPropertyDescriptor(fk, this));
				}

				if (innerPropDescs[i] is ValueDescriptor refff)
				{
					innerPropDescs.RemoveAt(i);
					innerPropDescs.Insert(i, new ForeignKeyDescriptor(refff));
				}

				if (innerPropDescs[i] is UpperBoundDescriptor fpRef)
				{
					innerPropDescs.RemoveAt(i);
					innerPropDescs.Insert(i, new LookupDescriptor(fpRef));
				}

				if (innerPropDescs[i] is LowerBoundDescriptor procPropImpl)
				{
					innerPropDescs.RemoveAt(i);
					innerPropDescs.Insert(i, new DerivedDescriptor(procPropImpl));
				}

				if (innerPropDescs[i] is DataFormatDescriptor proc)
				{
					innerPropDescs.RemoveAt(i);
					innerPropDescs.Insert(i, new ExpressionDescriptor(proc));
				}

				if (innerPropDescs[i] is TargetTotalDescriptor procPropertyRef)
				{
					innerPropDescs.RemoveAt(i);
					innerPropDescs.Insert(i, new ReferenceDescriptor(procPropertyRef));
				}

				if (innerPropDescs[i] is TargetCountDescriptor fpRefImpl)
				{
					innerPropDescs.RemoveAt(i);
					innerPropDescs.Insert(i, new ValueDescriptor2(fpRefImpl));
				}
			}

			if (curTable != null)
			{
				var innerJoinPds = GetInnerJoinProperties(curTable, excludeTables, listAccessors, _type, GetStateValueFunc);
				// Build once for O(n+m)
				var existing = new HashSet<string>(innerPropDescs.Cast<PropertyDescriptor>().Select(pd => pd.Name), StringComparer.Ordinal);
				foreach (var pd in innerJoinPds)
				{
					// Existing column names win. A join column with a clashing name is dropped,
					// and among join columns the first one produced is kept.
					if (existing.Add(pd.Name))
						innerPropDescs.Add(pd);
				}
			}

			return innerPropDescs;
		}

		public static IEnumerable<PropertyDescriptor> InnerJoinDescriptorsFor(Table2 table)
		{
			// Uses the CrM view with no state function, so key lookups through state rows fall
			// back to the child collection's A.
			return GetInnerJoinProperties(table, null, null, DefinitionVisibility.CrM, null);
		}

		private static void HarvestRelatedTablesCore<TTableRef, TRelation>(TTableRef t, List<Tuple<TTableRef, List<TRelation>>> relatedTableList, Func<TTableRef, IEnumerable<TRelation>> getRelationsFromTableFunc, Func<TRelation, TTableRef> getToTableRef, List<TRelation> incomingPath = null)
		{
			foreach (var fk in getRelationsFromTableFunc(t))
			{
				List<TRelation> fullPath = new List<TRelation>();
				if (incomingPath != null)
					fullPath.AddRange(incomingPath);

				fullPath.Add(fk);

				var tbl = getToTableRef(fk);
				if (tbl != null && !EqualityComparer<TTableRef>.Default.Equals(tbl, t) &&
					(incomingPath == null || !incomingPath.Any(r => EqualityComparer<TTableRef>.Default.Equals(getToTableRef(r), tbl))))
				{
					relatedTableList.Add(Tuple.Create(tbl, fullPath));
					HarvestRelatedTablesCore(tbl, relatedTableList, getRelationsFromTableFunc, getToTableRef, fullPath);
				}
			}
		}
		public static IEnumerable<TReturn> GetInnerJoinPropertiesCore<TReturn, TTableRef, TRelation>(
			TTableRef rootTable,
			TTableRef[] excludeInnerJoins,
			Func<TTableRef, /* table */
				 List<TRelation>, /* relation path */
				 string, /* prefix */
				 IEnumerable<TReturn>>
				generateReturnValue,
			Func<TTableRef, IEnumerable<TRelation>> getRelationsFromTableFunc,
			Func<TRelation, TTableRef> getToTableRef,
			Func<TRelation, TTableRef> getFromTableRef,
			Func<TTableRef, string> getTableName,
			Func<TRelation, string> getRelationColName,
			Func<TTableRef, TTableRef, bool> areEqualTableRef)
		{
			// Get the set of all related tables along with the associated path of fk props
			// This set can contain duplicate table refs
			List<Tuple<TTableRef, List<TRelation>>> rawSet = new List<Tuple<TTableRef, List<TRelation>>>();
			// Every relation reached becomes one entry with its full path, so one table can appear
			// many times with different paths. Recursion follows relations as returned and stops
			// only where the target is null.
			HarvestRelatedTablesCore(rootTable, rawSet, getRelationsFromTableFunc, getToTableRef);

			// Remove the forbidden tables
			if (excludeInnerJoins != null)
			{
				// Tables already on the accessor path, plus the root, are dropped so a nested list
				// does not join back through them.
				rawSet.RemoveAll(t => excludeInnerJoins.Contains(t.Item1));
			}

			// Get the tree of table refs and the associated fk propdesc list for walking down the tree
			Dictionary<TTableRef, List<List<TRelation>>> relatedTables = rawSet.GroupBy(t => t.Item1, t => t.Item2).ToDictionary(g => g.Key, g => g.ToList());

			foreach (var table2pathList in relatedTables)
			{
				var table = table2pathList.Key;
				var pathList = table2pathList.Value;
				// Common route with a single path that every descriptor traverses
				if (pathList.Count == 1)
				{
					// Single route: prefix is just the table name and a dot, e.g. "T." giving
					// "T.Price".
					foreach (var item in generateReturnValue(table, pathList[0], getTableName(table) + "."))
					{
						yield return item;
					}
					continue;
				}

				// True when the root has more than one direct relation to this table. A short
				// table-name prefix would then give duplicate column names.
				bool bMultipleRootTableReferences = pathList.Count(p => p.Count == 1) > 1;

				// How many paths are leading to each table
				var incomingReferenceCountMap = pathList.SelectMany(p => p).GroupBy(t => getToTableRef(t)).ToDictionary(g => g.Key, g => g.Count());
				// How many distinct roottable paths are leading to each table
				var numberRootTableRefs = pathList.Where(p => p.Count >= 1).Select(p => p[0]).Distinct().GroupBy(r => getToTableRef(r)).ToDictionary(g => g.Key, g => g.Count());


				foreach (var path in pathList)
				{
					// Common route with a single unqiue table from the root
					string prefix = null;
					// if even one other table refers the target table from the root table, then we must disambugate between all the shared data across table instances
					if (path.Count == 1 && !bMultipleRootTableReferences)
					{
						prefix = getTableName(getToTableRef(path[0])) + ".";
					}
					else
					{
						int shortenTo = 0;
						// Push the path as deep as possible until the first table that is referred by more than one table
						for (; incomingReferenceCountMap[getToTableRef(path[shortenTo])] <= 1; shortenTo++) ;

						// Now that we have provided our best disambiguation of the shared table, add in the rest of the path and a suffix that is unambiguous
						// The suffix is prefix.relationName that exists on the next to last table in the path
						// The prefix is the concatenated path excluding the last relation which leads to the target table (not needed for clarity)
						// The path leading to the table may ALSO be shared among different named fk columns and must be disambiguated
						StringBuilder sb = new StringBuilder();
						for (int i = shortenTo; i < path.Count; i++)
						{
							var p = path[i];
							// Worked example: root R has keys A and B, both to table T. Both paths
							// are one hop, so the multiple-reference flag is set and T is counted
							// twice. The prefixes come out as "A.T." and "B.T.", so their columns
							// stay apart.
							bool bPrevIsRootTable = areEqualTableRef(getFromTableRef(p), rootTable);
							if (!bPrevIsRootTable)
							{
								sb.Append(getTableName(getFromTableRef(p)) + ".");
							}
							// Only include the fk column name when it's ambiguous
							if (!bPrevIsRootTable || bMultipleRootTableReferences || (bPrevIsRootTable && numberRootTableRefs.TryGetValue(getToTableRef(p), out var num) && num > 1))
							{
								string colName = getRelationColName(p);
								if (!string.IsNullOrEmpty(colName))
								{
									sb.Append($"{colName}.");
								}
							}

						}
						sb.Append(getTableName(getToTableRef(path[path.Count - 1])) + ".");

						prefix = sb.ToString();
					}

					foreach (var item in generateReturnValue(table, path, prefix))
					{
						yield return item;
					}
				}
			}
		}
		/// <summary>
		/// Only ExperimentDescriptorBase columns are joined. A table with no name store, or a null
		/// prefix, yields nothing.
		/// </summary>
		private static IEnumerable<InnerJoinPropertyDescriptor> GetInnerJoinPropertiesForThisTable(Table2 table, List<JoinRelation> path,
			string prefix, PropertyDescriptor[] listAccessors, DefinitionVisibility viewType, Func<int, StateVariable2, object> getStateValueFunc)
		{
			System.ComponentModel.ITypedList typedInner = table.GetNameStore().d();
			if (typedInner == null)
				yield break;
			PropertyDescriptorCollection innerPropDescs = typedInner.GetItemProperties(listAccessors);
			foreach (var propDescInner in innerPropDescs.OfType<ExperimentDescriptorBase>())
			{
				if (prefix != null)
				{
					yield return new InnerJoinPropertyDescriptor(prefix + propDescInner.Name, path, propDescInner.A(), viewType, getStateValueFunc);
				}
			}
		}
		private static IEnumerable<PropertyDescriptor> GetInnerJoinProperties(Table2 rootTable, Table2[] excludeInnerJoins, PropertyDescriptor[] listAccessors, DefinitionVisibility viewType, Func<int, StateVariable2, object> getStateValueFunc)
		{
			return GetInnerJoinPropertiesCore<PropertyDescriptor, Table2, JoinRelation>(
				rootTable, excludeInnerJoins,
				(table, path, prefix) => GetInnerJoinPropertiesForThisTable(table, path, prefix, listAccessors, viewType, getStateValueFunc),
				table =>
				{
					var relations = new List<JoinRelation>();

					foreach (var fk in table.GetScopeContext().GetPropertyColumns().OfType<ForeignKeyProperty>())
					{
						if (fk?.HXb != null && fk.ParentTable != null)
							relations.Add(new JoinRelation(fk.HXb, fk.ParentTable, fk.Name, fk));
					}

					foreach (var fk in table.GetScopeContext().GetStateColumns().OfType<TableKeyProperty>())
					{
						if (fk?.GetParentState() != null && fk.ParentTable != null)
							relations.Add(new JoinRelation(fk.GetParentState(), fk.ParentTable, fk.Name, fk));
					}

					// One relation per (From, To, Name). The ForeignKeyProperty definition is
					// chosen first because true sorts first when descending.
					return relations
						.GroupBy(r => (r.From, r.To, r.Name))
						.Select(g => g.OrderByDescending(r => r.Definition is ForeignKeyProperty).First());
				},
				rel => rel.To, rel => rel.From, t => t.Name, rel => rel.Name, (first, second) => first == second);
		}

		public string GetListName(PropertyDescriptor[] listAccessors) => (_innerList as System.ComponentModel.ITypedList)?.GetListName(listAccessors) ?? string.Empty;

		class InnerJoinPropertyDescriptor : ExperimentDescriptorBase
		{
			private readonly List<JoinRelation> _fkDefPath;
			private readonly string _name;
			private readonly DefinitionVisibility _viewType;
			private readonly Func<int, StateVariable2, object> _getStateValueFunc;

			public InnerJoinPropertyDescriptor(string name, List<JoinRelation> fkDefPath, PropertyDefinition tableProp,
				DefinitionVisibility viewType, Func<int, StateVariable2, object> getStateValueFunc)
				: base(tableProp, name, false, true, false)
			{
				_name = name;
				_fkDefPath = fkDefPath;
				_viewType = viewType;
				_getStateValueFunc = getStateValueFunc;
			}

			public override string DisplayName => _name;

			public override string Name => _name;

			public override Type ComponentType => typeof(TableRow);

			/// <summary>
			/// Follows the path hop by hop from the bound row. Any missing row ends the walk with
			/// null.
			/// </summary>
			protected override TableRow GetPropertyGroup(object component)
			{
				TableRow pgi = component as TableRow;
				foreach (var fk in _fkDefPath)
				{
					pgi = GetRowFrom(pgi, fk);
					if (pgi == null)
						break;
				}
				return pgi;
			}

			private TableRow GetRowFrom(TableRow pgi, JoinRelation fkRel)
			{
				if (pgi == null)
				{
					return null;
				}

				if (fkRel.Definition is ForeignKeyProperty fk)
				{
					return (pgi[fk.dup] as IGanttRowInfo)?.bh();
				}


				if (fkRel.Definition is TableKeyProperty sr)
				{
					var fromList = fkRel.From;
					if (fromList == null) return null;
					// Source order: the supplied state function first, then a in the Crm view,
					// otherwise A.
					var fkValue = _getStateValueFunc != null ? _getStateValueFunc(pgi.dvP, sr) :
						_viewType == DefinitionVisibility.Crm ? fromList.GetChildCollection().a(pgi.dvP, sr) : fromList.GetChildCollection().A(pgi.dvP, sr);
					if (fkValue == null) return null;

					var rowTable = sr.ParentTable;
					if (rowTable == null) return null;
					// An int key is taken as a row index into the parent table. Anything out of
					// range gives null.
					if (fkValue is int intFkValue)
					{
						if (intFkValue < 0 || intFkValue >= rowTable.GetNameStore().d().Count)
							return null;
						return rowTable.GetNameStore().d()[intFkValue];
					}
					else
					{
						// Other keys are matched on the string form of the parent's first key
						// property, using invariant culture and ordinal comparison. The first
						// matching row wins, and a null value matches an empty one.
						var key = rowTable.GetScopeContext()?.GetIndexedPropertyDefinitions()?.FirstOrDefault();
						if (key == null)
							return null;
						var fkPropName = key.Name;
						var fkValueStr = Convert.ToString(fkValue, CultureInfo.InvariantCulture) ?? string.Empty;
						for (var i = 0; i < rowTable.GetNameStore().d().Count; ++i)
						{
							//Slow!
							if (string.Equals(Convert.ToString(rowTable.GetNameStore().d()[i].GetStringValue(fkPropName), CultureInfo.InvariantCulture) ?? string.Empty, fkValueStr, StringComparison.Ordinal))
							{
								return rowTable.GetNameStore().d()[i];
							}
						}

						return null;
					}
				}
				return null;
			}
		}
		class TableInnerJoinViewForeignKeyListPropertyDescriptor : System.ComponentModel.PropertyDescriptor
		{
			private readonly ListDescriptorBase _inner;
			private readonly TableInnerJoinView _parent;
			public TableInnerJoinViewForeignKeyListPropertyDescriptor(ListDescriptorBase inner, TableInnerJoinView parent)
				: base(inner.Name, null)
			{
				_inner = inner;
				_parent = parent;
			}

			public ListDescriptorBase Inner => _inner;

			public override bool CanResetValue(object component)
			{
				return _inner.CanResetValue(component);
			}

			public override Type ComponentType
			{
				get { return _inner.ComponentType; }
			}

			public override object GetValue(object component)
			{
				// Each read wraps the child list in a new view with the parent's visibility. A
				// null child list becomes an empty view.
				return new TableInnerJoinView(_inner.GetValue(component) as System.ComponentModel.IBindingList, _parent._type);
			}

			public override bool IsReadOnly
			{
				get { return _inner.IsReadOnly; }
			}

			public override Type PropertyType
			{
				get { return _inner.PropertyType; }
			}

			public override void ResetValue(object component)
			{
				_inner.ResetValue(component);
			}

			public override void SetValue(object component, object value)
			{
				_inner.SetValue(component, value);
			}

			public override bool ShouldSerializeValue(object component)
			{
				return _inner.ShouldSerializeValue(component);
			}
		}

		/// <summary>
		/// Stands in for a state row beyond the inner list. It carries only the row index passed to
		/// GetStateValueFunc.
		/// </summary>
		internal class GetStateValueProxyObject
		{
			public GetStateValueProxyObject(int row)
			{
				Row = row;
			}

			public int Row { get; }
		}
	}

	/// <summary>
	/// A target column of an inner-join view: the rows the view hands out as proxies carry only
	/// the table row's index, so the target's result is read by that index; any other row reads
	/// as the wrapped column does.
	/// </summary>
	internal abstract class TargetColumnProxyDescriptor : PropertyDescriptor
	{
		private readonly TargetColumnDescriptor inner;

		protected TargetColumnProxyDescriptor(TargetColumnDescriptor inner)
			: base(inner.Name, null)
		{
			this.inner = inner;
		}

		public override object GetValue(object component)
		{
			if (component is TableInnerJoinView.GetStateValueProxyObject proxy)
				return inner.GetValueAt(proxy.Row);
			return inner.GetValue(component);
		}

		public override string DisplayName => inner.DisplayName;
		public override Type ComponentType => inner.ComponentType;
		public override Type PropertyType => inner.PropertyType;
		public override bool IsReadOnly => true;
		public override bool CanResetValue(object component) => false;
		public override void ResetValue(object component) { }
		public override void SetValue(object component, object value) { }
		public override bool ShouldSerializeValue(object component) => false;
	}

	/// <summary>The interactive value column in an inner-join view.</summary>
	internal class ForeignKeyDescriptor : TargetColumnProxyDescriptor
	{
		public ForeignKeyDescriptor(ValueDescriptor inner) : base(inner) { }
	}

	/// <summary>The interactive status column in an inner-join view.</summary>
	internal class LookupDescriptor : TargetColumnProxyDescriptor
	{
		public LookupDescriptor(UpperBoundDescriptor inner) : base(inner) { }
	}

	/// <summary>The plan value column in an inner-join view.</summary>
	internal class DerivedDescriptor : TargetColumnProxyDescriptor
	{
		public DerivedDescriptor(LowerBoundDescriptor inner) : base(inner) { }
	}

	/// <summary>The plan status column in an inner-join view.</summary>
	internal class ExpressionDescriptor : TargetColumnProxyDescriptor
	{
		public ExpressionDescriptor(DataFormatDescriptor inner) : base(inner) { }
	}

	/// <summary>The expected value column in an inner-join view.</summary>
	internal class ReferenceDescriptor : TargetColumnProxyDescriptor
	{
		public ReferenceDescriptor(TargetTotalDescriptor inner) : base(inner) { }
	}

	/// <summary>The within-bounds probability column in an inner-join view.</summary>
	internal class ValueDescriptor2 : TargetColumnProxyDescriptor
	{
		public ValueDescriptor2(TargetCountDescriptor inner) : base(inner) { }
	}
}

namespace App.Model
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// A grid column over one property of the objects a list shows: the text of that property in
	/// the object's row. The object list's columns, a joined table's columns and the experiment
	/// control columns derive from it or use it directly.
	/// </summary>
	internal class ExperimentDescriptorBase : PropertyDescriptor
	{
		private readonly PropertyDefinition definition;

		private readonly bool editable;

		private readonly bool withUnits;

		private readonly bool fromDefinition;

		/// <summary>
		/// A column named <paramref name="name"/> over the property <paramref name="definition"/>.
		/// <paramref name="editable"/>: the text can be written back (the object list's own columns;
		/// a joined table's and the experiment control columns only show it).
		/// <paramref name="withUnits"/>: the column stands for the value with its units (false for
		/// a numeric property with units whose value and unit the object list shows in a column
		/// of their own).
		/// <paramref name="fromDefinition"/>: the title, description and category are the
		/// definition's.
		/// </summary>
		public ExperimentDescriptorBase(PropertyDefinition definition, string name, bool editable, bool withUnits, bool fromDefinition)
			: base(name, null)
		{
			this.definition = definition;
			this.editable = editable;
			this.withUnits = withUnits;
			this.fromDefinition = fromDefinition;
		}

		/// <summary>The property definition the column shows.</summary>
		public PropertyDefinition A() => definition;

		/// <summary>Whether the column stands for the value with its units.</summary>
		public bool IsWithUnits() => withUnits;

		public override string DisplayName => fromDefinition ? (definition.DisplayName ?? definition.Name) : base.DisplayName;

		public override string Description => fromDefinition ? definition.Description : base.Description;

		public override string Category => fromDefinition ? definition.CategoryName : base.Category;

		public override Type ComponentType => typeof(ObjectInstance);

		public override bool IsReadOnly => !editable || definition.IsReadOnly;

		public override Type PropertyType => typeof(string);

		/// <summary>The row that holds the property for the component: an object's own row.</summary>
		protected virtual TableRow GetPropertyGroup(object component)
		{
			return (component as ObjectInstance)?.propertyGroup;
		}

		private PropertyInstance GetProperty(object component)
		{
			TableRow row = GetPropertyGroup(component);
			int index = definition.dup;
			return row != null && index >= 0 && index < row.Count ? row[index] : null;
		}

		public override object GetValue(object component)
		{
			return GetProperty(component)?.StringValue;
		}

		public override void SetValue(object component, object value)
		{
			if (IsReadOnly)
			{
				return;
			}
			PropertyInstance property = GetProperty(component);
			if (property != null)
			{
				property.StringValue = value?.ToString();
				OnValueChanged(component, EventArgs.Empty);
			}
		}

		public override bool CanResetValue(object component) => false;

		public override void ResetValue(object component)
		{
		}

		public override bool ShouldSerializeValue(object component) => false;
	}
}
