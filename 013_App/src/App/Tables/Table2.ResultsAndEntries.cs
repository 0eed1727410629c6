/*
 * Gives a time-indexed table its interval settings for a property grid, the result and binding
 * types used by import and export, and grid wrappers for its definitions. The accessor methods
 * near the top read or write the table's TimeIndexed* members, ask UnitConverter and dataSource
 * for choice lists, and show their rows only while TimeIndexed is true. TableStateColumnCollection
 * casts an ElementCollection to each column interface and forwards every call to it.
 * BindingPropertyGridBase pairs a wrapped grid object with its owning Table2. RecordEntry builds
 * grid rows whose getters and setters act on the table's scope context for one PropertyDefinition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using AddInContexts;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Support;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec.Engine.Tables;
using GalteZa;
using GalteZa.Extensions;
using Targets;
using ValueProviders;

namespace App.Tables
{
	internal partial class Table2 : IAutoCompleteSource, global::Dorvetec.IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, IEnumerable, IDataExportBindings, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, ISearchable, IOwnershipCheck, IParentObjectListener, ITableBindings, ITableExporter
	{
		/// <summary>
		/// True only when the table is time indexed and its start time type is Specific; because
		/// &amp;&amp; short-circuits, a table that is not time indexed never calls
		/// GetTimeIndexedStartTimeType.
		/// </summary>
		private bool IsSpecificStartTime2()
		{
			return this.TimeIndexed && this.GetTimeIndexedStartTimeType() == TableStartTimeType.Specific;
		}

		/// <summary>
		/// GetIntervalSize and SetIntervalSize pass values straight through to
		/// TimeIndexedIntervalSize, with no range check, so a zero or negative size is stored as
		/// given.
		/// </summary>
		private int GetIntervalSize()
		{
			return this.TimeIndexedIntervalSize;
		}

		private void SetIntervalSize(int value)
		{
			this.TimeIndexedIntervalSize = value;
		}

		/// <summary>
		/// IsIntervalSizeVisible and the other Is...Visible predicates below all return
		/// TimeIndexed, so the interval, unit, process name and keep-values rows appear and
		/// disappear together.
		/// </summary>
		private bool IsIntervalSizeVisible()
		{
			return this.TimeIndexed;
		}

		private bool IsIntervalUnitVisible()
		{
			return this.TimeIndexed;
		}

		/// <summary>
		/// Turns the stored time subtype into its display name; SetIntervalUnitName does the
		/// reverse mapping through the three-argument overload with false as its last argument.
		/// </summary>
		private string GetIntervalUnitName()
		{
			return UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.Time, this.TimeIndexedIntervalUnitSubType);
		}

		private void SetIntervalUnitName(string value)
		{
			this.TimeIndexedIntervalUnitSubType = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.Time, value, false);
		}

		/// <summary>
		/// The explicit cast throws InvalidCastException if the parent's event hub does not
		/// implement IUnitFilterHolder, so this needs a parent whose hub does.
		/// </summary>
		private string[] GetIntervalUnitNames()
		{
			return UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.Time, (IUnitFilterHolder)this.Parent.GetEventHub(), UnitConverter.lxo.eTW);
		}

		private string GetProcessName()
		{
			return this.TimeIndexedIntervalProcessName;
		}

		private void SetProcessName(string value)
		{
			this.TimeIndexedIntervalProcessName = value;
		}

		/// <summary>
		/// The choice list and its filter both come from dataSource, so the process-name row shows
		/// whatever that source currently offers.
		/// </summary>
		private string[] GetProcessNames()
		{
			return this.dataSource.D();
		}

		private string GetProcessNameFilter()
		{
			return this.dataSource.F();
		}

		private bool IsProcessNameVisible()
		{
			return this.TimeIndexed;
		}

		private bool IsKeepValuesVisible()
		{
			return this.TimeIndexed;
		}

		/// <summary>
		/// GetKeepValuesOption2 and SetKeepValuesOption2 only forward to GetKeepValuesOption and
		/// SetKeepValuesOption, giving the grid accessors with matching names.
		/// </summary>
		private KeepValuesBetweenRunsOption GetKeepValuesOption2()
		{
			return this.GetKeepValuesOption();
		}

		private void SetKeepValuesOption2(KeepValuesBetweenRunsOption value)
		{
			this.SetKeepValuesOption(value);
		}

		/// <summary>
		/// Exportable only when both the scope context's k check and the property's own bk() hold;
		/// k is tested first, so bk() is skipped when k is false.
		/// </summary>
		private bool IsBindingExportable(ObjectReferenceProperty property)
		{
			return this.GetScopeContext().k((PropertyDefinition)property) && property.bk();
		}

		/// <summary>
		/// Lazily flattens rows in row-major order: [[a, b], [c]] yields a, b, c, and an empty
		/// inner list yields nothing. Changing a list while the iterator is running makes the List
		/// enumerator throw InvalidOperationException.
		/// </summary>
		internal static IEnumerable<object> EnumerateGridRows(List<List<object>> rows)
		{
			foreach (List<object> row in rows)
			{
				foreach (object value in row)
				{
					yield return value;
				}
			}
		}

		/// <summary>
		/// Mutable holder grouping a data provider, raw bytes, an importer format and a name; none
		/// of the four is checked for null here.
		/// </summary>
		public class GridDataBinding
		{
			public IGridDataProvider DataProvider { get; set; }

			public byte[] DataBytes { get; set; }

			public DataImporter DataFormat { get; set; }

			public string DataName { get; set; }
		}

		/// <summary>
		/// Immutable pair of a key and a validity flag, set once in the constructor.
		/// </summary>
		public struct ImportOutcome
		{
			public ImportOutcome(string fileName, bool isValid)
			{
				this.Key = fileName;
				this.IsValid = isValid;
			}

			public string Key { get; }

			public bool IsValid { get; }
		}

		/// <summary>
		/// Immutable pair of a key and a count, set once in the constructor.
		/// </summary>
		public struct ImportRecordsResult
		{
			public ImportRecordsResult(string fileName, int structCount)
			{
				this.Key = fileName;
				this.Count = structCount;
			}

			public string Key { get; }

			public int Count { get; }
		}

		/// <summary>
		/// Immutable import result; every field is readonly and set only by the constructor, where
		/// cancelled defaults to false.
		/// </summary>
		public struct ImportAttemptResult : IDataImportResult
		{
			private readonly bool complete;

			private readonly bool success;

			private readonly string message;

			private readonly bool cancelled;

			private readonly NamedDataBinding bindingContext;

			public ImportAttemptResult(bool complete, bool success, string message, NamedDataBinding bindingContext, bool cancelled = false)
			{
				this.complete = complete;
				this.success = success;
				this.message = message;
				this.bindingContext = bindingContext;
				this.cancelled = cancelled;
			}

			public readonly bool Complete
			{
				get
				{
					return this.complete;
				}
			}

			public readonly bool Success
			{
				get
				{
					return this.success;
				}
			}

			public readonly string Message
			{
				get
				{
					return this.message;
				}
			}

			public readonly bool Cancelled
			{
				get
				{
					return this.cancelled;
				}
			}

			public readonly NamedDataBinding BindingContext
			{
				get
				{
					return this.bindingContext;
				}
			}

			/// <summary>
			/// Default result for an import that did not finish: every flag false, no message and
			/// no binding.
			/// </summary>
			public static readonly ImportAttemptResult NotCompleted = new ImportAttemptResult(false, false, null, null, false);

			/// <summary>
			/// Reports Success and Cancelled both true, so a check on Success alone cannot tell a
			/// cancelled import from a successful one.
			/// </summary>
			public static readonly ImportAttemptResult CompletedCancelled = new ImportAttemptResult(true, true, null, null, true);
		}

		/// <summary>
		/// Same shape as ImportOutcome but a separate type, so export and import results cannot be
		/// passed in place of each other.
		/// </summary>
		public struct ExportResultKey
		{
			public ExportResultKey(string fileName, bool isValid)
			{
				this.Key = fileName;
				this.IsValid = isValid;
			}

			public string Key { get; }

			public bool IsValid { get; }
		}

		/// <summary>
		/// Pairs a binding with its position; ImportBindingItem below adds an enabled flag.
		/// </summary>
		private class ExportBindingItem
		{
			public NamedDataBinding BindingContext { get; set; }

			public int Index { get; set; }
		}

		private class ImportBindingItem
		{
			public int Index { get; set; }

			public NamedDataBinding BindingContext { get; set; }

			public bool IsEnabled { get; set; }
		}

		/// <summary>
		/// Plain pair of two strings with public setters.
		/// </summary>
		public struct ColumnFactory
		{
			public string FirstName { get; set; }

			public string SecondName { get; set; }
		}

		/// <summary>
		/// StringWriter reports UTF-16 by default; overriding Encoding makes writers that take
		/// their encoding declaration from the underlying TextWriter, such as XmlWriter, declare
		/// UTF-8 instead.
		/// </summary>
		public sealed class StringWriterUtf8 : StringWriter
		{
			public override Encoding Encoding
			{
				get
				{
					return Encoding.UTF8;
				}
			}
		}

		/// <summary>
		/// Every member casts columnStore to the needed interface and forwards the call, so the
		/// ElementCollection passed in must implement all of them or the cast throws
		/// InvalidCastException. Additions and removals made through this wrapper act on that
		/// store.
		/// </summary>
		private class TableStateColumnCollection : ITableStateColumns, INamedDorvetecCollection<ITableStateColumn>, IDorvetecCollection<ITableStateColumn>, IEnumerable<ITableStateColumn>, IEnumerable, INamedMutableDorvetecCollection<ITableStateColumn>, IMutableDorvetecCollection<ITableStateColumn>
		{
			private ElementCollection columnStore;

			public TableStateColumnCollection(ElementCollection columnsBase)
			{
				this.columnStore = columnsBase;
			}

			/// <summary>
			/// What happens for an unknown name is decided by the store's own indexer; nothing is
			/// checked here.
			/// </summary>
			public ITableStateColumn this[string name]
			{
				get
				{
					return ((INamedDorvetecCollection<ITableStateColumn>)this.columnStore)[name];
				}
			}

			public ITableStateColumn this[int index]
			{
				get
				{
					return ((IDorvetecCollection<ITableStateColumn>)this.columnStore)[index];
				}
			}

			public int Count
			{
				get
				{
					return ((IDorvetecCollection<ITableStateColumn>)this.columnStore).Count;
				}
			}

			/// <summary>
			/// Each Add...Column method delegates creation of its typed column to the store's
			/// ITableStateColumns implementation.
			/// </summary>
			public IBooleanTableStateColumn AddBooleanColumn(string name)
			{
				return ((ITableStateColumns)this.columnStore).AddBooleanColumn(name);
			}

			public IDateTimeTableStateColumn AddDateTimeColumn(string name)
			{
				return ((ITableStateColumns)this.columnStore).AddDateTimeColumn(name);
			}

			public IForeignKeyTableStateColumn AddForeignKeyColumn(string name)
			{
				return ((ITableStateColumns)this.columnStore).AddForeignKeyColumn(name);
			}

			public IIntegerTableStateColumn AddIntegerColumn(string name)
			{
				return ((ITableStateColumns)this.columnStore).AddIntegerColumn(name);
			}

			public IListTableStateColumn AddListColumn(string name)
			{
				return ((ITableStateColumns)this.columnStore).AddListColumn(name);
			}

			public IRealTableStateColumn AddRealColumn(string name)
			{
				return ((ITableStateColumns)this.columnStore).AddRealColumn(name);
			}

			public IStringTableStateColumn AddStringColumn(string name)
			{
				return ((ITableStateColumns)this.columnStore).AddStringColumn(name);
			}

			/// <summary>
			/// Clear, Remove, RemoveAt and RemoveRange change the shared store directly; index and
			/// count checks are left to the store.
			/// </summary>
			public void Clear()
			{
				((IMutableDorvetecCollection<ITableStateColumn>)this.columnStore).Clear();
			}

			public ITableStateColumn Create(string name)
			{
				return ((INamedMutableDorvetecCollection<ITableStateColumn>)this.columnStore).Create(name);
			}

			public ITableStateColumn Create()
			{
				return ((IMutableDorvetecCollection<ITableStateColumn>)this.columnStore).Create();
			}

			public IEnumerator<ITableStateColumn> GetEnumerator()
			{
				return ((IEnumerable<ITableStateColumn>)this.columnStore).GetEnumerator();
			}

			public bool Remove(ITableStateColumn item)
			{
				return ((IMutableDorvetecCollection<ITableStateColumn>)this.columnStore).Remove(item);
			}

			public void RemoveAt(int index)
			{
				((IMutableDorvetecCollection<ITableStateColumn>)this.columnStore).RemoveAt(index);
			}

			public void RemoveRange(int start, int count)
			{
				((IMutableDorvetecCollection<ITableStateColumn>)this.columnStore).RemoveRange(start, count);
			}

			/// <summary>
			/// The non-generic enumerator reuses the store's generic one, so both ways of
			/// enumerating give the same sequence.
			/// </summary>
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<ITableStateColumn>)this.columnStore).GetEnumerator();
			}
		}

		/// <summary>
		/// Base for grid wrappers: the class, description and instance name come from the wrapped
		/// object, while feelState is read once in the constructor from the table's model host.
		/// </summary>
		private abstract class BindingPropertyGridBase<TItem> : IGridObject, INotifyPropertyChanged, IReferenceSource, IOwnershipCheck where TItem : IGridObject
		{
			public BindingPropertyGridBase(Table2 table, TItem referencedObject)
			{
				this.tableBindings = table;
				this.gridObject = referencedObject;
				this.feelState = ExportSettings.A(table.GetModelHost());
			}

			public string GetGridObjectClassName()
			{
				return this.gridObject.GetGridObjectClassName();
			}

			public string GetGridObjectDescription()
			{
				return this.gridObject.GetGridObjectDescription();
			}

			public string GetGridObjectInstanceName()
			{
				return this.gridObject.GetGridObjectInstanceName();
			}

			/// <summary>
			/// Yields exactly one item, the wrapped object.
			/// </summary>
			public IEnumerable<IGridObject> ReferencedObjects
			{
				get
				{
					yield return this.gridObject;
				}
			}

			/// <summary>
			/// Owned when the owner is a FacilityModel that owns the table; otherwise the wrapped
			/// object answers if it implements IOwnershipCheck. For example, a non-facility owner
			/// and a wrapped object without IOwnershipCheck give false.
			/// </summary>
			public bool IsOwnedBy(PropertyGridContext owner)
			{
				FacilityModel facility = owner as FacilityModel;
				bool result;
				if (facility != null && this.tableBindings.IsOwnedBy(facility))
				{
					result = true;
				}
				else
				{
					IOwnershipCheck ownershipCheck = this.gridObject as IOwnershipCheck;
					result = (ownershipCheck != null && ownershipCheck.IsOwnedBy(owner));
				}
				return result;
			}

			public event PropertyChangedEventHandler PropertyChanged;

			/// <summary>
			/// The handler is copied to a local first, so an unsubscribe between the null check and
			/// the call cannot lead to invoking null.
			/// </summary>
			internal void RaisePropertyChanged(string propertyName)
			{
				PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
				if (propertyChanged != null)
				{
					propertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}

			/// <summary>
			/// Subclasses add their rows to the given list and return the list the caller should
			/// use.
			/// </summary>
			public abstract GridItemList GetGridPropertyItemList(GridItemList dictionary, PropertyGridContext context);

			protected Table2 tableBindings;

			protected TItem gridObject;

			protected readonly ExportSettings feelState;
		}

		/// <summary>
		/// Grid wrapper for one PropertyDefinition whose rows read and write flags kept for it in
		/// the table's scope context.
		/// </summary>
		private class RecordEntry : BindingPropertyGridBase<PropertyDefinition>
		{
			public RecordEntry(Table2 table, PropertyDefinition referencedObject) : base(table, referencedObject)
			{
			}

			/// <summary>
			/// Starts from the wrapped property's own items. When feelState.P() holds it adds three
			/// categories and seven scope-context rows; reference properties get one more row. It
			/// then adds the import and active-export binding chains and, last, makes every row
			/// read-only unless feelState.O() holds.
			/// </summary>
			public override GridItemList GetGridPropertyItemList(GridItemList gridItemList, PropertyGridContext context)
			{
				GridItemList itemList = base.gridObject.GetGridPropertyItemList(gridItemList, context);
				if (this.feelState.P())
				{
					itemList.AddCategory(ResourceStrings.Dj()).A(false);
					PropertyGridItem firstCategory = itemList.AddCategory(ResourceStrings.Dk());
					PropertyGridItem secondCategory = itemList.AddCategory(ResourceStrings.DK());
					PropertyGridItem thirdCategory = itemList.AddCategory(ResourceStrings.DL());
					// The row shows the negated hidden flag, and SetOwnedByAny inverts it back, so
					// a checked row means the property is not hidden.
					gridItemList.Add(new PropertyGridItem(ResourceStrings.ana(), firstCategory, !this.tableBindings.GetScopeContext().IsPropertyHidden(base.gridObject), true, global::Dorvetec.PropertyGridFeel.none, ResourceStrings.anA(), new GridPropertyBase<bool>(this.IsNotOwnedByAny, this.SetOwnedByAny, null, null, null, null, null, null, null)));
					bool exported = this.tableBindings.GetScopeContext().IsPropertyEditable(base.gridObject);
					// The row is gated by IsNotOwnedByAnyOther, which is the same not-hidden test,
					// so editability can be set only for a property that is shown.
					gridItemList.Add(new PropertyGridItem(ResourceStrings.aNv(), firstCategory, this.tableBindings.GetScopeContext().IsPropertyEditable(base.gridObject), exported, global::Dorvetec.PropertyGridFeel.none, ResourceStrings.aNV(), new GridPropertyBase<bool>(this.IsExportedFlag, this.SetExportedFlag, null, null, null, this.IsNotOwnedByAnyOther, null, null, null)));
					gridItemList.Add(new PropertyGridItem(ResourceStrings.aNu(), firstCategory, base.gridObject.CategoryName, string.Empty, global::Dorvetec.PropertyGridFeel.none, ResourceStrings.aNU(), new GridPropertyBase<string>(this.GetCategoryName, this.SetCategoryName, null, null, null, this.IsNotOwnedByAnyCategory, null, null, null)));
					gridItemList.Add(new PropertyGridItem(ResourceStrings.aNy(), secondCategory, this.tableBindings.GetScopeContext().IsShownInGantt(base.gridObject), false, global::Dorvetec.PropertyGridFeel.none, ResourceStrings.aNY(), new GridPropertyBase<bool>(this.IsImportedFlag, this.SetImportedFlag, null, null, null, null, null, null, null)));
					// The o row and the Gantt category row below are gated by IsShownInGantt, so
					// they only apply once the property is shown in the Gantt view.
					gridItemList.Add(new PropertyGridItem(ResourceStrings.aNx(), secondCategory, this.tableBindings.GetScopeContext().o(base.gridObject), false, global::Dorvetec.PropertyGridFeel.none, ResourceStrings.aNX(), new GridPropertyBase<bool>(this.IsSourceFlag, this.SetSourceFlag, null, null, null, this.IsOwnedByOther, null, null, null)));
					gridItemList.Add(new PropertyGridItem(ResourceStrings.aNw(), secondCategory, this.tableBindings.GetScopeContext().GetGanttCategory(base.gridObject), string.Empty, global::Dorvetec.PropertyGridFeel.none, ResourceStrings.aNW(), new GridPropertyBase<string>(this.GetOwnerName, this.SetOwnerName, null, null, null, this.IsOwnedByAnyFlag, null, null, null)));
					gridItemList.Add(new PropertyGridItem(ResourceStrings.aNz(), thirdCategory, this.tableBindings.GetScopeContext().n(base.gridObject), false, global::Dorvetec.PropertyGridFeel.none, ResourceStrings.aNZ(), new GridPropertyBase<bool>(this.IsNamedFlag, this.SetNamedFlag, null, null, null, this.IsNotOwnedByAnyOwner, null, null, null)));
				}
				// Only element and object reference properties get the k row; its setter calls j
				// when checked and K when cleared.
				if (base.gridObject is ElementReferenceProperty || base.gridObject is ObjectReferenceProperty)
				{
					PropertyGridItem referenceCategory = itemList.AddCategory(ResourceStrings.cP());
					gridItemList.Add(new PropertyGridItem(ResourceStrings.aNR(), referenceCategory, this.tableBindings.GetScopeContext().k(base.gridObject), false, global::Dorvetec.PropertyGridFeel.none, ResourceStrings.aNq(), new GridPropertyBase<bool>(this.IsBindingFlag, this.SetBindingFlag, null, null, null, null, null, null, null)));
				}
				// Both chains look up this property's column settings in each binding, first for
				// the import binding and then for the active export binding.
				Table2.AddBindingChain(base.tableBindings.ImportBinding, gridItemList, new Func<NamedDataBinding, ColumnImporterSettingsCache>(this.GetPropertyGridItem), base.tableBindings.Parent, null);
				Table2.AddBindingChain(base.tableBindings.ActiveExportBinding, gridItemList, new Func<NamedDataBinding, ColumnImporterSettingsCache>(this.GetActiveExportItem), base.tableBindings.Parent, null);
				// The read-only pass walks gridItemList, the list the rows above were added to,
				// and runs after both binding chains so their rows are included.
				foreach (PropertyGridItem item in gridItemList)
				{
					item.SetReadOnly(!this.feelState.O());
				}
				return itemList;
			}

			/// <summary>
			/// IsNotOwnedByAny, IsNotOwnedByAnyOther, IsNotOwnedByAnyCategory and
			/// IsNotOwnedByAnyOwner all return the same negated IsPropertyHidden test; despite
			/// their names, none of them checks ownership.
			/// </summary>
			private bool IsNotOwnedByAny()
			{
				return !this.tableBindings.GetScopeContext().IsPropertyHidden(this.gridObject);
			}

			/// <summary>
			/// Stores the inverse of value, because the row presents "not hidden" while the scope
			/// context stores "hidden".
			/// </summary>
			private void SetOwnedByAny(bool value)
			{
				this.tableBindings.GetScopeContext().SetPropertyHidden(this.gridObject, !value);
			}

			private bool IsExportedFlag()
			{
				return this.tableBindings.GetScopeContext().IsPropertyEditable(this.gridObject);
			}

			private void SetExportedFlag(bool value)
			{
				this.tableBindings.GetScopeContext().SetPropertyEditable(this.gridObject, value);
			}

			private bool IsNotOwnedByAnyOther()
			{
				return !this.tableBindings.GetScopeContext().IsPropertyHidden(this.gridObject);
			}

			private string GetCategoryName()
			{
				return this.gridObject.CategoryName;
			}

			private void SetCategoryName(string value)
			{
				this.gridObject.CategoryName = value;
			}

			private bool IsNotOwnedByAnyCategory()
			{
				return !this.tableBindings.GetScopeContext().IsPropertyHidden(this.gridObject);
			}

			private bool IsImportedFlag()
			{
				return this.tableBindings.GetScopeContext().IsShownInGantt(this.gridObject);
			}

			private void SetImportedFlag(bool value)
			{
				this.tableBindings.GetScopeContext().SetShownInGantt(this.gridObject, value);
			}

			/// <summary>
			/// Reads and writes a flag that has no named accessor: the o getter and the C setter on
			/// the scope context.
			/// </summary>
			private bool IsSourceFlag()
			{
				return this.tableBindings.GetScopeContext().o(this.gridObject);
			}

			private void SetSourceFlag(bool value)
			{
				this.tableBindings.GetScopeContext().C(this.gridObject, value);
			}

			/// <summary>
			/// IsOwnedByOther and IsOwnedByAnyFlag both return IsShownInGantt; they serve as the
			/// gates for the Gantt-dependent rows.
			/// </summary>
			private bool IsOwnedByOther()
			{
				return this.tableBindings.GetScopeContext().IsShownInGantt(this.gridObject);
			}

			private string GetOwnerName()
			{
				return this.tableBindings.GetScopeContext().GetGanttCategory(this.gridObject);
			}

			private void SetOwnerName(string value)
			{
				this.tableBindings.GetScopeContext().SetGanttCategory(this.gridObject, value);
			}

			private bool IsOwnedByAnyFlag()
			{
				return this.tableBindings.GetScopeContext().IsShownInGantt(this.gridObject);
			}

			/// <summary>
			/// Pairs the n getter with the B setter on the scope context for the same property.
			/// </summary>
			private bool IsNamedFlag()
			{
				return this.tableBindings.GetScopeContext().n(this.gridObject);
			}

			private void SetNamedFlag(bool value)
			{
				this.tableBindings.GetScopeContext().B(this.gridObject, value);
			}

			private bool IsNotOwnedByAnyOwner()
			{
				return !this.tableBindings.GetScopeContext().IsPropertyHidden(this.gridObject);
			}

			private bool IsBindingFlag()
			{
				return this.tableBindings.GetScopeContext().k(this.gridObject);
			}

			/// <summary>
			/// True calls j and false calls K, so the flag is changed through those two calls and
			/// never through a setter that takes a bool.
			/// </summary>
			private void SetBindingFlag(bool value)
			{
				if (value)
				{
					this.tableBindings.GetScopeContext().j(this.gridObject);
					return;
				}
				this.tableBindings.GetScopeContext().K(this.gridObject);
			}

			/// <summary>
			/// GetPropertyGridItem and GetActiveExportItem do the same lookup; they are passed
			/// separately to the import and the export binding chains.
			/// </summary>
			private ColumnImporterSettingsCache GetPropertyGridItem(NamedDataBinding context)
			{
				return context.GetColumnSettings(base.gridObject);
			}

			private ColumnImporterSettingsCache GetActiveExportItem(NamedDataBinding context)
			{
				return context.GetColumnSettings(base.gridObject);
			}
		}

		private partial class ColumnEntry : BindingPropertyGridBase<StateVariable2>
		{
			/// <summary>
			/// Wraps a StateVariable2 for the grid; the constructor only hands the table and the
			/// variable to the base class.
			/// </summary>
			public ColumnEntry(Table2 table, StateVariable2 referencedObject) : base(table, referencedObject)
			{
			}
		}
	}
}
