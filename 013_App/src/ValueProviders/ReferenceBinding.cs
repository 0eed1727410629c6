using System;
using System.Collections.Generic;
using System.Linq;
using App.Properties;
using PropertyGrid;
using Engine;
using Csv;
using App.Tables;
using App.Facility;
using App.Model;
using App.Elements;
using App.Expressions2;
using App.FunctionBases;
using App.Tokens;
using AddInContexts;
using AddInLoader;
using AutoCompleteProviders;
using Parsing;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace ValueProviders
{
	/// <summary>
	/// Binds a model-input name to a global list, or to a table property column or state column
	/// whose list type matches. At most one of the two forms is set after Resolve: either list, or
	/// table together with property or state.
	/// </summary>
	internal class ReferenceBinding : IParentObjectListener, IListenerSource
	{
		private readonly Action<ChangeKind> onChanged;
		private readonly Action<ReferenceKind> onRefresh;
		private ListDefinition list;
		private IExpressionEvaluator table;
		private Table2 tableDefinition;
		private PropertyDefinition property;
		private StateVariable2 state;

		public IEnumerable<IParentObjectListener> Listeners
		{
			get
			{
				// Nothing is yielded until a table reference has been resolved, so a binding to a
				// global list registers no table listener and relies on
				// UpdateForParentObjectListChange instead.
				if (table != null)
				{
					yield return ReferenceListenerFactory.Create(table, new Action<ChangeKind>(OnListenerChanged), new Action<ReferenceKind>(OnListenerRefresh));
				}
			}
		}

		private void OnListenerChanged(ChangeKind kind)
		{
			OnChanged(kind);
		}

		private void OnListenerRefresh(ReferenceKind kind)
		{
			onRefresh?.Invoke(kind);
		}

		public ReferenceBinding(Action<ChangeKind> onChanged, Action<ReferenceKind> onRefresh)
		{
			this.onChanged = onChanged;
			this.onRefresh = onRefresh;
		}
		public ListDefinition List()
		{
			return list;
		}
		public IExpressionEvaluator Table()
		{
			return table;
		}
		public Table2 TableDefinition()
		{
			return tableDefinition;
		}
		public PropertyDefinition Property()
		{
			return property;
		}
		public StateVariable2 State()
		{
			return state;
		}
		/// <summary>
		/// A table alone does not count as a reference; it must come with a property or a state
		/// column.
		/// </summary>
		public bool HasReference()
		{
			if (list != null)
				return true;
			if (table != null && (property != null || state != null))
				return true;
			return false;
		}
		public string ReferenceName()
		{
			if (table != null && property != null)
				return table.ToString() + "." + property.Name;	// use 'ToString' in order to compose the explicit name of the table as it will be identified in the model (e.g. in model code)
			if (table != null && state != null)
				return table.ToString() + "." + state.Name;	// use 'ToString' in order to compose the explicit name of the table as it will be identified in the model (e.g. in model code)
			if (list != null)
				return list.Name;
			return null;
		}

		#region Validation

		public void Clear()
		{
			list = null;
			table = null;
			tableDefinition = null;
			property = null;
			state = null;
		}
		/// <summary>
		/// Returns null on success or when the name is left as a local list, and an error string on
		/// a type mismatch. The list and table fields are cleared on entry.
		/// </summary>
		public string Resolve(string name, FacilityModel owner, Dorvetec.ListType listType, out bool isLocal)
		{
			isLocal = false;
			list = null;
			table = null;
			tableDefinition = null;
			property = null;
			state = null;

			// check if this is referring to a global list first (which has precedence)
			FacilityModel facility = owner;
			// A global list is matched before any table column, so a global list with the same
			// name hides a column reference.
			foreach (ListDefinition candidate in facility.GetLists())
			{
				if (NameComparer.a(candidate.Name, name))
				{
					// A name match with the wrong list type ends the search with an error instead
					// of falling through to tables.
					if (!ListTypeChecker.A(candidate.ListType, listType))
						return ResourceStrings.nc();

					list = candidate;
					return null;
				}
			}

			// is it referring to a table in an object list?
			EvalCursor? cursor = null;
			Token2? token;
			if (ElementReference2.TryGetTableReference(ExpressionParser.A(name, (System.Collections.Generic.List<Token2>)null), owner, default(ExpressionKind?), 2, out IExpressionEvaluator evaluator, out cursor, out token, out string _))
			{
				Table2 columnTable = (cursor?.Value) as Table2;
				PropertyDefinition column = null;
				if (columnTable != null)
					column = columnTable.GetScopeContext().G(token?.Text);

				// A property column with the wrong or missing list type is reported as an error,
				// while a state column with the wrong type falls through and the name is treated
				// as a local list.
				if (column != null)
				{
					Dorvetec.ListType? columnListType = column.TableColumnListType;
					if (columnListType.HasValue && ListTypeChecker.A(columnListType.GetValueOrDefault(), listType))
					{
						table = evaluator;
						// tableDefinition is read from the evaluator so that it always belongs to
						// the table that was just bound.
						tableDefinition = table.DisplayTable;
						property = column;
						return null;
					}
					else
						return ResourceStrings.nc();
				}
				else
				{
					// is it referring to a state table instead?
					StateVariable2 stateColumn = null;
					Table2 stateTable = (cursor?.Value) as Table2;
					if (stateTable != null)
						stateColumn = stateTable.GetScopeContext().FindState(token?.Text);
					if (stateColumn != null)
					{
						Dorvetec.ListType? stateListType = stateColumn.TableColumnListType;
						if (stateListType.HasValue && ListTypeChecker.A(stateListType.GetValueOrDefault(), listType))
						{
							table = evaluator;
							tableDefinition = table.DisplayTable;
							state = stateColumn;
							return null;
						}
					}
				}
			}

			// check if this is referring to a local list
			isLocal = true;
			return null;
		}

		public bool ContainsValue(string value)
		{
			// check if it's a local list (which has precedence)
			if (list != null)
			{
				// Falls through to the table checks when the value is not in the list, so a
				// binding that is only a list returns false at the end.
				if (list.bv().Contains(value))
					return true;
			}

			// check if it's a table column as a list
			if (table != null && state != null)
			{
				// Values of a state column are not known when editing, so any value is accepted.
				return true;
			}

			// check if it's a table column name reference as a list
			if (table != null && property != null)
			{
				// Only rows of the table at the end of the reference path are scanned; if that
				// scope is not a Table2, the value is not found.
				Table2 endingTable = (table.EndingScope.Value) as Table2;
				if (endingTable != null)
				{
					foreach (TableRow row in endingTable.GetNameStore().d())
					{
						if (row[property.dup].HXJ == value)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		#endregion

		private void OnChanged(ChangeKind kind)
		{
			onChanged?.Invoke(kind);
		}

		public void Refresh(ReferenceKind kind)
		{
			onRefresh?.Invoke(kind);
		}

		public void CollectReferencedObjects(IReferenceCollector collector) 
		{ }
		public void UpdateForParentElementFunctionHasDuplicateName(string name) 
		{ }
		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, ChangeKind kind) 
		{ }
		public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeKind kind) 
		{ }
		public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeKind kind) 
		{ }
		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, ChangeKind kind) 
		{ }
		public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, ChangeKind kind) 
		{ }
		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel definition, ChangeKind kind) 
		{ }
		/// <summary>
		/// Only changes to the bound list, state or column are passed on; every other parent-object
		/// notification is ignored.
		/// </summary>
		public void UpdateForParentObjectListChange(ListDefinition changedList, ChangeKind kind)
		{
			if (this.List() == changedList)
				OnChanged(kind);
		}
		public void UpdateForParentObjectListTupleChange(ListDefinition changedList, TableRow row, ChangeKind kind) { }
		public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, ChangeKind kind) { }
		public void UpdateForParentObjectMemberElementChange(Element element, ChangeKind kind) { }
		public void UpdateForParentObjectPropertyChange(PropertyDefinition changedProperty, ChangeKind kind) { }
		public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeKind kind) { }
		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeKind kind) { }
		public void UpdateForParentObjectStateChange(StateVariable2 changedState, ChangeKind kind) {
			if (this.State() == changedState)
				OnChanged(kind);
		}
		public void UpdateForParentObjectTableChange(Table2 changedTable, ChangeKind kind) { }
		public void UpdateForParentObjectTableColumnChange(Table2 changedTable, PropertyDefinition column, ChangeKind kind) {
			if (this.Property() == column)
				OnChanged(kind);
		}
		public void UpdateForParentObjectTableKeyChange(Table2 changedTable, TableRow row, PropertyInstance key, ChangeKind kind) { }
		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, ChangeKind kind) { }
		public void UpdateForParentObjectTransferPointChange(ExternalNode node, ChangeKind kind) { }
		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, ChangeKind kind) { }
	}
}
