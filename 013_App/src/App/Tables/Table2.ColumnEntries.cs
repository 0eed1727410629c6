/*
 * Nested helper types of the table class that feed its property grid, its data-bound row views and
 * its grid export. The grid entries add per-column import, header and keep-values settings, plus
 * import and export binding chains. DescriptorBindingList filters and locks the column descriptors
 * of row lists according to the list's ValueSource and the table's scope context, and turns flag
 * and import-setting changes into ListChanged descriptor events. The ColumnSuffix family names the
 * extra columns generated for a target and gives them value equality. ColumnExportState and
 * BindingSourceEnumerator describe state variables and targets as export columns, while
 * CachedCallbacks, IntervalResolver and TraceCollector hold the bodies and captured state for
 * small callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using AddInContexts;
using AddInRegistry;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using App.Support;
using App.Tokens;
using Csv;
using Parsing;
using PropertyGrid;
using Dorvetec.DorvetecEnums;
using GalteZa.Extensions;
using Targets;
using ValueProviders;

namespace App.Tables
{
	internal partial class Table2 : IAutoCompleteSource, Dorvetec.IItemDescriptor, IGridObject, INotifyPropertyChanged, GalteZa.ITable, GalteZa.ITableImportBindings, GalteZa.INamedDorvetecCollection<GalteZa.ITableImportBinding>, GalteZa.IDorvetecCollection<GalteZa.ITableImportBinding>, IEnumerable<GalteZa.ITableImportBinding>, IEnumerable, GalteZa.IDataExportBindings, GalteZa.INamedDorvetecCollection<GalteZa.IDataExportBinding>, GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>, IEnumerable<GalteZa.IDataExportBinding>, ISearchable, IOwnershipCheck, IParentObjectListener, ITableBindings, ITableExporter
	{
		private partial class ColumnEntry : BindingPropertyGridBase<StateVariable2>
		{
			/// <summary>
			/// Builds the grid items for one state-variable column: first the wrapped object's own
			/// items, then, when feelState.P() holds, a main category, an import category and
			/// optionally a keep-values category, and finally the binding chains. Categories are
			/// created on the list returned by gridObject, but the items are added to the caller's
			/// items list.
			/// </summary>
			public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
			{
				GridItemList gridPropertyItemList = gridObject.GetGridPropertyItemList(items, context);
				if (feelState.P())
				{
					PropertyGridItem mainCategory = gridPropertyItemList.AddCategory(ResourceStrings.Dj());
					mainCategory.A(false);
					PropertyGridItem importCategory = gridPropertyItemList.AddCategory(ResourceStrings.Dk());
					items.Add(new PropertyGridItem(ResourceStrings.@and(), mainCategory, gridObject.DisplayName, string.Empty, Dorvetec.PropertyGridFeel.none, ResourceStrings.anD(), new GridPropertyBase<string>(GetDisplayName, SetDisplayName, null, null, null, null, null, null, null)));
					// The check box reads true when the scope context does not hide this column's
					// plan. Its setter stores the inverse as the hidden flag, so checking the box
					// un-hides the plan.
					items.Add(new PropertyGridItem(ResourceStrings.ane(), importCategory, !tableBindings.GetScopeContext().IsPlanHidden(gridObject), true, Dorvetec.PropertyGridFeel.none, ResourceStrings.anE(), new GridPropertyBase<bool>(IsImportDisabled, SetImportEnabled, null, null, null, null, null, null, null)));
					// IsHeaderDisabled fills a state slot of the header property and evaluates the
					// same expression as the import check box value, so both change together when
					// the plan-hidden flag flips.
					items.Add(new PropertyGridItem(ResourceStrings.anc(), importCategory, gridObject.CategoryName, string.Empty, Dorvetec.PropertyGridFeel.none, ResourceStrings.anC(), new GridPropertyBase<string>(GetHeaderName, SetHeaderName, null, null, null, IsHeaderDisabled, null, null, null)));
					// The keep-values option is offered only when all of these hold: the bindings
					// are not top-level, the column allows keeping values between runs, and the
					// export settings for the column's default context report Be(). The default
					// value shown is Never.
					if (!tableBindings.IsTopLevel() && gridObject.AllowKeepTableValuesBetweenRuns && global::Engine.ExportSettings.A(gridObject.GetDefaultContext()).Be())
					{
						PropertyGridItem keepValuesCategory = gridPropertyItemList.AddCategory(ResourceStrings.cP());
						items.Add(new PropertyGridItem(ResourceStrings.anb(), keepValuesCategory, tableBindings.GetScopeContext().GetKeepValuesOption(gridObject), Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption.Never, Dorvetec.PropertyGridFeel.none, ResourceStrings.anB(), new GridPropertyBase<Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption>(GetKeepValuesOption, SetKeepValuesOption, null, null, null, null, null, null, null)));
					}
				}
				// Binding chains are added whether or not feelState.P() holds, with the import
				// chain before the export chain. Both look up this column's settings on each
				// binding through GetColumnSettings.
				AddBindingChain(tableBindings.ImportBinding, items, ResolveImportBinding, tableBindings.Parent, null);
				AddBindingChain(tableBindings.ActiveExportBinding, items, ResolveExportBinding, tableBindings.Parent, null);
				return gridPropertyItemList;
			}

			private string GetDisplayName()
			{
				return gridObject.DisplayName;
			}

			private void SetDisplayName(string value)
			{
				gridObject.DisplayName = value;
			}

			/// <summary>
			/// Returns true when the plan is not hidden, which is the value shown in the import
			/// check box.
			/// </summary>
			private bool IsImportDisabled()
			{
				return !tableBindings.GetScopeContext().IsPlanHidden(gridObject);
			}

			/// <summary>
			/// A value of true clears the plan-hidden flag; false sets it.
			/// </summary>
			private void SetImportEnabled(bool value)
			{
				tableBindings.GetScopeContext().SetPlanHidden(gridObject, !value);
			}

			private string GetHeaderName()
			{
				return gridObject.CategoryName;
			}

			/// <summary>
			/// The header name edited in the grid is stored as the column's CategoryName.
			/// </summary>
			private void SetHeaderName(string value)
			{
				gridObject.CategoryName = value;
			}

			/// <summary>
			/// Evaluates the same expression as IsImportDisabled, so the header field's state
			/// follows the import check box.
			/// </summary>
			private bool IsHeaderDisabled()
			{
				return !tableBindings.GetScopeContext().IsPlanHidden(gridObject);
			}

			private Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption GetKeepValuesOption()
			{
				return tableBindings.GetScopeContext().GetKeepValuesOption(gridObject);
			}

			/// <summary>
			/// The keep-values option is stored per column in the table's scope context, not on the
			/// column object itself.
			/// </summary>
			private void SetKeepValuesOption(Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption value)
			{
				tableBindings.GetScopeContext().SetKeepValuesOption(gridObject, value);
			}

			/// <summary>
			/// The import and export resolvers make the same call; one is passed to each chain.
			/// </summary>
			private ColumnImporterSettingsCache ResolveImportBinding(NamedDataBinding binding)
			{
				return binding.GetColumnSettings(gridObject);
			}

			private ColumnImporterSettingsCache ResolveExportBinding(NamedDataBinding binding)
			{
				return binding.GetColumnSettings(gridObject);
			}
		}

		/// <summary>
		/// Grid entry for a table target, which expands into one bound column per suffix instead of
		/// a single column.
		/// </summary>
		private class ColumnSetEntry : BindingPropertyGridBase<TableTarget>
		{
			public ColumnSetEntry(Table2 table, TableTarget target)
				: base(table, target)
			{
			}

			/// <summary>
			/// A first pass adds an import chain for each suffix column of the target, and a second
			/// pass adds the export chains, so every import chain comes before every export chain.
			/// The chain label is PostFix without its first character. Every PostFix therefore
			/// needs at least one character, because Substring(1) on an empty string throws. Each
			/// lambda captures its own suffix, since a foreach variable is fresh on every
			/// iteration.
			/// </summary>
			public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
			{
				GridItemList gridPropertyItemList = gridObject.GetGridPropertyItemList(items, context);
				foreach (ColumnSuffix suffix in tableBindings.EnumerateColumnValues(gridObject))
				{
					AddBindingChain(tableBindings.ImportBinding, items, binding => binding.GetColumnSettings(suffix), tableBindings.Parent, suffix.PostFix.Substring(1));
				}
				foreach (ColumnSuffix suffix in tableBindings.EnumerateColumnValues(gridObject))
				{
					AddBindingChain(tableBindings.ActiveExportBinding, items, binding => binding.GetColumnSettings(suffix), tableBindings.Parent, suffix.PostFix.Substring(1));
				}
				return gridPropertyItemList;
			}
		}

		/// <summary>
		/// Row list that decides which column descriptors a view of a given ValueSource exposes and
		/// which are read-only. It re-raises scope-context flag changes and import-setting changes
		/// as ListChanged descriptor events for consumers of the list.
		/// </summary>
		private class DescriptorBindingList : App.EditHelpers.DescriptorBindingList<TableRow>
		{
			private ValueSource listKind;

			private Table2 table;

			/// <summary>
			/// Holds descriptors for the duration of a deletion notification; WrapDescriptor lets a
			/// hidden descriptor through while its name is in this list.
			/// </summary>
			private List<PropertyDescriptor> suppressedDescriptors = new List<PropertyDescriptor>();

			public DescriptorBindingList(Table2 table, ValueSource listKind)
				: this(table, listKind, null)
			{
			}

			/// <summary>
			/// With no list supplied, the table's name store provides the underlying binding list.
			/// Four handlers are registered on the table here and must be removed in Dispose;
			/// otherwise the table keeps this list reachable and still calls its handlers.
			/// </summary>
			protected DescriptorBindingList(Table2 table, ValueSource listKind, IBindingList list)
				: base(list ?? table.GetNameStore().d())
			{
				this.table = table;
				this.listKind = listKind;
				this.table.GetScopeContext().B(new Action<PropertyDescriptor, bool, bool>(OnFlagChanged));
				this.table.GetScopeContext().A(new Action<PropertyDescriptor, bool, bool>(OnFlagToggled));
				this.table.AddAttributeChanged(new Action<PropertyDescriptor, TableImportMode, TableImportMode>(OnImportModeChanged));
				this.table.AddAttributeChanged(new Action<PropertyDescriptor, TableImportType, TableImportType>(OnImportTypeChanged));
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					// The handlers are removed through new delegate objects. C# delegates over the
					// same method and target compare equal, so these match the ones added in the
					// constructor.
					table.GetScopeContext().b(new Action<PropertyDescriptor, bool, bool>(OnFlagChanged));
					table.GetScopeContext().a(new Action<PropertyDescriptor, bool, bool>(OnFlagToggled));
					table.RemoveAttributeChanged(new Action<PropertyDescriptor, TableImportMode, TableImportMode>(OnImportModeChanged));
					table.RemoveAttributeChanged(new Action<PropertyDescriptor, TableImportType, TableImportType>(OnImportTypeChanged));
				}
				base.Dispose(disposing);
			}

			/// <summary>
			/// A change in either direction is reported as a changed descriptor; a call where the
			/// old and new values are equal raises nothing.
			/// </summary>
			private void OnFlagChanged(PropertyDescriptor descriptor, bool oldValue, bool newValue)
			{
				if (oldValue != newValue)
				{
					using (((App.EditHelpers.CompositeBindingList<TableRow>)this).c())
					{
						OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, descriptor));
					}
				}
			}

			/// <summary>
			/// Turning the flag on reports the descriptor as deleted, and turning it off reports it
			/// as added. During the deletion event the descriptor is marked suppressed, so
			/// WrapDescriptor, asked with ChangeReason.ListChanged, still wraps a column that the
			/// scope context already hides.
			/// </summary>
			private void OnFlagToggled(PropertyDescriptor descriptor, bool oldValue, bool newValue)
			{
				if (!oldValue && newValue)
				{
					using (((App.EditHelpers.CompositeBindingList<TableRow>)this).c())
					{
						using (SuppressDescriptor(descriptor))
						{
							OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, descriptor));
							// The return leaves both using blocks: the suppression ends first,
							// then the c() scope, and the added branch below is not reached on the
							// same call.
							return;
						}
					}
				}
				if (oldValue && !newValue)
				{
					using (((App.EditHelpers.CompositeBindingList<TableRow>)this).c())
					{
						OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, descriptor));
					}
				}
			}

			/// <summary>
			/// The import mode and the import type (next handler) both feed the Replace lock in
			/// WrapDescriptor, so a change to either re-raises the descriptor as changed.
			/// </summary>
			private void OnImportModeChanged(PropertyDescriptor descriptor, TableImportMode oldValue, TableImportMode newValue)
			{
				if (oldValue != newValue)
				{
					using (((App.EditHelpers.CompositeBindingList<TableRow>)this).c())
					{
						OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, descriptor));
					}
				}
			}

			private void OnImportTypeChanged(PropertyDescriptor descriptor, TableImportType oldValue, TableImportType newValue)
			{
				if (oldValue != newValue)
				{
					using (((App.EditHelpers.CompositeBindingList<TableRow>)this).c())
					{
						OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, descriptor));
					}
				}
			}

			/// <summary>
			/// Adds the descriptor to suppressedDescriptors now and removes it when the returned
			/// object is disposed. Nested suppressions of one descriptor add duplicates, and each
			/// dispose removes only one of them.
			/// </summary>
			private IDisposable SuppressDescriptor(PropertyDescriptor descriptor)
			{
				return new DescriptorSuppression(suppressedDescriptors, descriptor);
			}

			/// <summary>
			/// The match is by Name, so a different descriptor instance with the same name also
			/// counts as suppressed.
			/// </summary>
			private bool IsDescriptorSuppressed(PropertyDescriptor descriptor)
			{
				return suppressedDescriptors.Find(item => item.Name == descriptor.Name) != null;
			}

			/// <summary>
			/// Child lists keep this list's ValueSource. A ViewBindingList gets a list over its
			/// table view and is itself passed on as the underlying list. Any other list is taken
			/// to be a RowCollection: the owner table is found through its row's TableEditor owner
			/// and that editor's TableDefinition, and the new list uses that table's name store.
			/// </summary>
			protected override App.EditHelpers.DescriptorBindingList<TableRow> CreateList(IBindingList list, object state)
			{
				if (list is ViewBindingList)
				{
					return new DescriptorBindingList((list as ViewBindingList).GetTableView(), listKind, list);
				}
				return new DescriptorBindingList((((list as RowCollection).D().GetRow()?.Owner as TableEditor).definition as TableDefinition).Engine.GetOwnerTable(), listKind);
			}

			/// <summary>
			/// Returns null to drop a descriptor from the view, or a ReadOnlyDescriptor wrapper.
			/// Literal lists drop bound, format, target and plan descriptors. Computed lists drop
			/// value, upper-bound and primary descriptors and apply the scope context's hidden and
			/// editable flags to column and plan descriptors. Example: in a Computed list, a
			/// visible, editable ColumnPropertyDescriptor on a table with an import binding,
			/// Automatic mode and Replace type comes back read-only.
			/// </summary>
			protected override PropertyDescriptor WrapDescriptor(PropertyDescriptor descriptor, ChangeReason reason)
			{
				bool readOnly = false;
				if (listKind == ValueSource.Literal)
				{
					if (descriptor is LowerBoundDescriptor || descriptor is DataFormatDescriptor || descriptor is TargetTotalDescriptor || descriptor is TargetCountDescriptor || descriptor is TargetFlagDescriptor || descriptor is PlanValueDescriptor || descriptor is PlanListDescriptor)
					{
						return null;
					}
				}
				else if (listKind == ValueSource.Computed)
				{
					if (descriptor is ValueDescriptor || descriptor is UpperBoundDescriptor || descriptor is PrimaryValueDescriptor || descriptor is PrimaryListDescriptor)
					{
						return null;
					}
					ColumnPropertyDescriptor columnDescriptor = descriptor as ColumnPropertyDescriptor;
					if (columnDescriptor != null)
					{
						if (table.GetScopeContext().IsPropertyHidden(columnDescriptor.A()))
						{
							// A hidden column passes only while it is suppressed and the request
							// comes from a list change, which is the window that OnFlagToggled
							// opens.
							if (!IsDescriptorSuppressed(columnDescriptor) || reason != ChangeReason.ListChanged)
							{
								return null;
							}
						}
						if (!table.GetScopeContext().IsPropertyEditable(columnDescriptor.A()))
						{
							readOnly = true;
						}
						// With a bound table imported automatically with the Replace type, imported values
						// would overwrite edits, so the column is locked.
						if (table.HasImportBinding() && table.ImportMode == TableImportMode.Automatic && table.ImportType == TableImportType.Replace)
						{
							readOnly = true;
						}
					}
					PlanValueDescriptor planDescriptor = descriptor as PlanValueDescriptor;
					if (planDescriptor != null)
					{
						if (table.GetScopeContext().IsPlanHidden(planDescriptor.A()))
						{
							if (!IsDescriptorSuppressed(planDescriptor) || reason != ChangeReason.ListChanged)
							{
								return null;
							}
						}
						// In a Computed list, a plan value that passes the hidden check is always
						// read-only.
						readOnly = true;
					}
				}
				// When the export settings for the model host do not report O(), every remaining
				// descriptor of any list kind is forced read-only.
				if (!global::Engine.ExportSettings.A(table.GetModelHost()).O())
				{
					readOnly = true;
				}
				return new ReadOnlyDescriptor(descriptor, this, readOnly);
			}

			/// <summary>
			/// Keeps one descriptor in the owner's list for its lifetime and works on that same
			/// list instance.
			/// </summary>
			private class DescriptorSuppression : IDisposable
			{
				private List<PropertyDescriptor> descriptors;

				private PropertyDescriptor descriptor;

				public DescriptorSuppression(List<PropertyDescriptor> descriptors, PropertyDescriptor descriptor)
				{
					this.descriptors = descriptors;
					this.descriptor = descriptor;
					this.descriptors.Add(this.descriptor);
				}

				public void Dispose()
				{
					descriptors.Remove(descriptor);
				}
			}

			/// <summary>
			/// The wrapper can only tighten the read-only state: true forces read-only, and false
			/// defers to the wrapped descriptor.
			/// </summary>
			private class ReadOnlyDescriptor : WrappedDescriptor
			{
				private bool forcedReadOnly;

				public ReadOnlyDescriptor(PropertyDescriptor descriptor, DescriptorBindingList owner, bool forcedReadOnly)
					: base(descriptor, owner)
				{
					this.forcedReadOnly = forcedReadOnly;
				}

				public override bool IsReadOnly
				{
					get
					{
						if (forcedReadOnly)
						{
							return true;
						}
						return base.IsReadOnly;
					}
				}
			}
		}

		/// <summary>
		/// Pairs a table with a simulation run and has no behaviour of its own.
		/// </summary>
		private class TableContext
		{
			public Table2 table;

			public SimulationRun tracer;
		}

		/// <summary>
		/// Identifies one generated column of a table target by the target and a suffix. Keys are
		/// built from the target name plus PostFix, while equality and hashing use the target
		/// reference and IdentityPostFix, so a subclass can vary its visible suffix without
		/// changing identity.
		/// </summary>
		private abstract class ColumnSuffix : IEquatable<ColumnSuffix>
		{
			private readonly TableTarget item;

			public abstract string PostFix { get; }

			/// <summary>
			/// Subclasses hide this method with a static GetItem that returns their suffix string.
			/// Calls made inside this class, such as GetKey, Equals and GetHashCode, still reach
			/// this method and get the target.
			/// </summary>
			public TableTarget GetItem()
			{
				return item;
			}

			public ColumnSuffix(TableTarget target)
			{
				item = target;
			}

			public virtual string IdentityPostFix
			{
				get
				{
					return PostFix;
				}
			}

			/// <summary>
			/// Example: a target Name of "A" and a PostFix of "B" give the key "AB".
			/// </summary>
			public string GetKey()
			{
				return string.Concat(GetItem().Name, PostFix);
			}

			public string b() => GetKey();

			/// <summary>
			/// Targets are compared by reference, not by their Equals. The argument must not be
			/// null; the object overload filters out that case.
			/// </summary>
			public bool Equals(ColumnSuffix other)
			{
				return ReferenceEquals(GetItem(), other.GetItem()) && IdentityPostFix == other.IdentityPostFix;
			}

			public override bool Equals(object obj)
			{
				ColumnSuffix other = obj as ColumnSuffix;
				return other != null && Equals(other);
			}

			public override int GetHashCode()
			{
				// Multiplies a fixed seed by -1521134295, adds the target's hash, multiplies again
				// and adds the identity suffix's hash. Because the arithmetic is unchecked,
				// overflowing products wrap instead of throwing. Instances equal under Equals get
				// equal hashes.
				return unchecked((1173564684 * -1521134295 + EqualityComparer<TableTarget>.Default.GetHashCode(GetItem())) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IdentityPostFix));
			}
		}

		private class ValueSuffix : ColumnSuffix
		{
			public ValueSuffix(TableTarget target)
				: base(target)
			{
			}

			public override string PostFix
			{
				get
				{
					return GetItem();
				}
			}

			/// <summary>
			/// Being static, this method is also called without an instance by the export
			/// enumerator below when it builds value column names.
			/// </summary>
			public static new string GetItem()
			{
				return BoundsProbabilitySuffixes.GetValueSuffix();
			}
		}

		private class TextSuffix : ColumnSuffix
		{
			public TextSuffix(TableTarget target)
				: base(target)
			{
			}

			public override string PostFix
			{
				get
				{
					return GetItem();
				}
			}

			public static new string GetItem()
			{
				return BoundsProbabilitySuffixes.GetStatusSuffix();
			}
		}

		private class CountSuffix : ColumnSuffix
		{
			public CountSuffix(TableTarget target)
				: base(target)
			{
			}

			public override string PostFix
			{
				get
				{
					return GetItem();
				}
			}

			public static new string GetItem()
			{
				return BoundsProbabilitySuffixes.GetExpectedSuffix();
			}
		}

		/// <summary>
		/// Suffix for the within-bounds probability column. PostFix depends on the target's label,
		/// but IdentityPostFix is constant, so equality and hashing stay the same when the label
		/// changes, while GetKey changes with it.
		/// </summary>
		private class DescriptorNotification : ColumnSuffix
		{
			public DescriptorNotification(TableTarget target)
				: base(target)
			{
			}

			public override string PostFix
			{
				get
				{
					return BuildSuffix(GetItem());
				}
			}

			public override string IdentityPostFix
			{
				get
				{
					return "_WithinBoundsProbability";
				}
			}

			/// <summary>
			/// The export enumerator builds its probability column name with this same method, so
			/// exported names match the keys built from PostFix.
			/// </summary>
			public static string BuildSuffix(TableTarget target)
			{
				return BoundsProbabilitySuffixes.GetProbabilitySuffix(target.WithinBoundsLabel != null, target.GetWithinBoundsLabelOrDefault());
			}
		}

		/// <summary>
		/// Lazily yields the positions 0, 1, 2 and so on of the lists in Sources, not their
		/// contents; for example, three lists yield 0, 1 and 2. Sources must be set before
		/// GetEnumerator, which copies the reference into sourceLists, so a later change to the
		/// field does not reach an enumerator already handed out.
		/// </summary>
		private sealed class NestedListEnumerator : IEnumerable<object>, IEnumerable, IEnumerator<object>, IEnumerator, IDisposable
		{
			/// <summary>
			/// State values: -2 means the object is an enumerable not yet enumerated, 0 means
			/// ready, -3 means inside the loop, 1 means suspended after yielding, and -1 means
			/// running or finished.
			/// </summary>
			private int state;

			private object current;

			private int threadId;

			private List<List<object>> sourceLists;

			public List<List<object>> Sources;

			private int index;

			private List<List<object>>.Enumerator outer;

			public NestedListEnumerator(int state)
			{
				this.state = state;
				threadId = Environment.CurrentManagedThreadId;
			}

			/// <summary>
			/// Only states -3 and 1 have an open list enumerator to dispose. The state then returns
			/// to -2, which lets GetEnumerator on the same thread reuse this object.
			/// </summary>
			void IDisposable.Dispose()
			{
				if (state == -3 || state == 1)
				{
					DisposeOuter();
				}
				outer = default(List<List<object>>.Enumerator);
				state = -2;
			}

			/// <summary>
			/// The first call opens the list enumerator at index 0, and each later call raises
			/// index by one before advancing, so the yielded index counts the lists passed. When
			/// the lists run out it disposes the enumerator and returns false. Any exception
			/// disposes this object and is then rethrown.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				try
				{
					switch (state)
					{
					case 0:
						state = -1;
						index = 0;
						outer = sourceLists.GetEnumerator();
						state = -3;
						break;
					case 1:
						state = -3;
						index++;
						break;
					default:
						return false;
					}
					if (outer.MoveNext())
					{
						current = index;
						state = 1;
						return true;
					}
					DisposeOuter();
					outer = default(List<List<object>>.Enumerator);
					return false;
				}
				catch
				{
					((IDisposable)this).Dispose();
					throw;
				}
			}

			private void DisposeOuter()
			{
				state = -1;
				outer.Dispose();
			}

			object IEnumerator<object>.Current
			{
				get
				{
					return current;
				}
			}

			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				get
				{
					return current;
				}
			}

			/// <summary>
			/// Reuses this instance only when it is in state -2 on the thread that created it; any
			/// other call gets a fresh enumerator in state 0, so overlapping loops never share
			/// position.
			/// </summary>
			IEnumerator<object> IEnumerable<object>.GetEnumerator()
			{
				NestedListEnumerator enumerator;
				if (state == -2 && threadId == Environment.CurrentManagedThreadId)
				{
					state = 0;
					enumerator = this;
				}
				else
				{
					enumerator = new NestedListEnumerator(0);
				}
				enumerator.sourceLists = Sources;
				return enumerator;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<object>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Each static delegate field has an instance method of matching signature, and all of
		/// those methods are called through the single shared Instance.
		/// </summary>
		[Serializable]
		private sealed class CachedCallbacks
		{
			public static Action<ForeignKeyProperty> ReleaseObserverA;

			public static Action<TableKeyProperty> ReleaseObserverB;

			public static Func<NamedDataBinding, bool> HasHtOwnerFunc;

			public static Func<NamedDataBinding, ImporterBase> GetHtOwnerFunc;

			public static Func<NamedDataBinding, bool> HasHtTargetFunc;

			public static Func<NamedDataBinding, ImporterBase> GetHtTargetFunc;

			public static Action<PropertyDefinition> NotifyPropertyRemovedAction;

			public static Action<StateVariable2> NotifyStateRemovedAction;

			public static Action<PropertyDefinition> NotifyPropertyInsertedAction;

			public static Action<StateVariable2> NotifyStateInsertedAction;

			public static Action<SimulationRun, TokenRunSpace, ExperimentPhase, string> TraceEnterAction;

			public static Action<SimulationRun, TokenRunSpace, ExperimentPhase, string> TraceExitAction;

			public static Func<int, bool> IsMinusOneFunc;

			public static Func<Experiment2, IEnumerable<ExperimentScenario>> GetEnumerableItemsFunc;

			public static Func<Experiment2, IEnumerable<ExperimentScenario>> GetEnumerableItemsAltFunc;

			public static Func<int, TableGridBinder, Dictionary<string, TableRow>> BuildLookupFunc;

			public static readonly CachedCallbacks Instance = new CachedCallbacks();

			/// <summary>
			/// A null property, or one without a parent table, is ignored; otherwise the parent
			/// table updates its relation property.
			/// </summary>
			internal void ReleaseObserver(ForeignKeyProperty property)
			{
				if (property != null && property.ParentTable != null)
				{
					property.ParentTable.UpdateRelationProperty(property);
				}
			}

			internal void ReleaseSecondObserver(TableKeyProperty property)
			{
				if (property != null && property.ParentTable != null)
				{
					property.ParentTable.UpdateLinkProperties(property);
				}
			}

			/// <summary>
			/// The owner and target checks read the same AddIn field, and so do the two getters
			/// below.
			/// </summary>
			internal bool HasHtOwnerCheck(NamedDataBinding binding)
			{
				return binding.AddIn != null;
			}

			internal ImporterBase GetHtOwner(NamedDataBinding binding)
			{
				return binding.AddIn;
			}

			internal bool HasHtTargetCheck(NamedDataBinding binding)
			{
				return binding.AddIn != null;
			}

			internal ImporterBase GetHtTarget(NamedDataBinding binding)
			{
				return binding.AddIn;
			}

			internal void NotifyPropertyRemoved(PropertyDefinition property)
			{
				property.NotifyPropertyRemoved();
			}

			internal void NotifyStateRemoved(StateVariable2 state)
			{
				state.NotifyStateRemoved();
			}

			internal void NotifyPropertyInserted(PropertyDefinition property)
			{
				property.NotifyPropertyInserted();
			}

			internal void NotifyStateInserted(StateVariable2 state)
			{
				state.NotifyStateInserted();
			}

			/// <summary>
			/// A null run is skipped. Enter and exit both forward to the run's traceMethod with
			/// unchanged arguments.
			/// </summary>
			internal void TraceEnter(SimulationRun run, TokenRunSpace token, ExperimentPhase phase, string text)
			{
				run?.traceMethod(token, phase, text);
			}

			internal void TraceExit(SimulationRun run, TokenRunSpace token, ExperimentPhase phase, string text)
			{
				run?.traceMethod(token, phase, text);
			}

			/// <summary>
			/// -1 is the only value treated as none.
			/// </summary>
			internal bool IsNone(int value)
			{
				return value == -1;
			}

			/// <summary>
			/// OfType defers its filtering until the result is enumerated, and keeps only the
			/// ExperimentScenario items of BX().
			/// </summary>
			internal IEnumerable<ExperimentScenario> GetEnumerableItems(Experiment2 experiment)
			{
				return experiment.BX().OfType<ExperimentScenario>();
			}

			internal IEnumerable<ExperimentScenario> GetEnumerableItemsAlt(Experiment2 experiment)
			{
				return experiment.BX().OfType<ExperimentScenario>();
			}

			/// <summary>
			/// Maps the text in column index of each row to that row, with NameComparer.A()
			/// deciding key equality. When two rows share a key, the later row wins because the
			/// indexer overwrites the earlier entry, and a null key makes Dictionary throw.
			/// </summary>
			internal Dictionary<string, TableRow> BuildLookup(int index, TableGridBinder binder)
			{
				Dictionary<string, TableRow> lookup = new Dictionary<string, TableRow>(NameComparer.A());
				foreach (TableRow row in binder.Rows)
				{
					string key = row[index].HXJ;
					lookup[key] = row;
				}
				return lookup;
			}
		}

		private sealed class IntervalResolver
		{
			public RefSetCache resolver;

			public ObjectRunSpace context;

			/// <summary>
			/// Returns the row index at which the resolver locates the key property's parent table
			/// within context. It returns null for any other kind of state, for a property without
			/// a parent table, for a null resolver, or for a missing location.
			/// </summary>
			internal int? ResolveInterval(StateVariable2 state)
			{
				TableKeyProperty keyProperty = state as TableKeyProperty;
				if (keyProperty != null && keyProperty.ParentTable != null)
				{
					RowLookup lookup = resolver?.FindRowLocation(keyProperty.ParentTable, null, context, null) ?? RowLookup.Missing;
					if (!lookup.IsMissing)
					{
						return lookup.index;
					}
				}
				return null;
			}
		}

		private sealed class TraceCollector
		{
			public StringBuilder Output;

			/// <summary>
			/// Keeps only the text, one line per call; the run, token and phase are ignored.
			/// </summary>
			internal void AppendTrace(SimulationRun run, TokenRunSpace token, ExperimentPhase phase, string text)
			{
				Output.AppendLine(text);
			}
		}

		private sealed class ColumnExportState
		{
			public TableExportReason Reason;

			public Table2 Table;

			/// <summary>
			/// Starts from NumericValue, its string form and TableType, then replaces them by kind.
			/// String and resource states use their initial value, and references and expressions
			/// export empty text. A key property exports null with its column's native type, or
			/// string when it has no column. Boolean exports true only when the converted value is
			/// above zero, so 1 gives true and 0 or -1 give false. A null DateTime gives empty
			/// text, because Nullable ToString returns "" when it has no value.
			/// </summary>
			internal GridDataExporter.ColumnInfo BuildExportColumn(StateVariable2 state)
			{
				object value = state.NumericValue;
				string text = value.ToString();
				Type valueType = state.TableType;
				StringStateDefinition stringState = state as StringStateDefinition;
				if (stringState != null)
				{
					value = stringState.GetInitialValue();
					text = stringState.GetInitialValue();
				}
				else
				{
					ResourceVariable resourceVariable = state as ResourceVariable;
					if (resourceVariable != null)
					{
						value = resourceVariable.InitialStateValue;
						text = resourceVariable.InitialStateValue;
					}
					else if (state is ListReferenceStateDefinition || state is ElementReferenceProperty2 || state is ExpressionVariable)
					{
						value = string.Empty;
						text = string.Empty;
					}
					else
					{
						TableKeyProperty keyProperty = state as TableKeyProperty;
						if (keyProperty != null)
						{
							value = null;
							text = null;
							valueType = keyProperty.Column?.NativeObjectType ?? typeof(string);
						}
						else if (state.DataType == NumericDataType.Boolean)
						{
							bool flag = state.GetConvertedValue() > 0d;
							value = flag;
							text = flag.ToString();
						}
						else if (state.DataType == NumericDataType.DateTime)
						{
							DateTime? date = state.GetInitialDateTime();
							value = date;
							text = date.ToString();
						}
						else if (state.DataType == NumericDataType.Integer)
						{
							int number = (int)state.NumericValue;
							value = number;
							text = number.ToString();
						}
					}
				}
				// Only the column type differs between the two results: ExperimentState when
				// Reason counts as an export reason, and State otherwise.
				if (!GridDataExporter.IsExportReason(Reason))
				{
					return new GridDataExporter.ColumnInfo(state.Name, state.DisplayName, valueType, GridDataExportColumnType.State, Table.GetScopeContext().b(state), value, text);
				}
				return new GridDataExporter.ColumnInfo(state.Name, state.DisplayName, valueType, GridDataExportColumnType.ExperimentState, Table.GetScopeContext().b(state), value, text);
			}
		}

		private sealed partial class ConnectedBindingSource
		{
			public TableExportReason Reason;

			/// <summary>
			/// Returns a lazy sequence of export columns, started in state -2 with Owner and Source
			/// set. Each column is marked as an experiment column or a plain column according to
			/// Owner.Reason at the moment it is produced.
			/// </summary>
			internal IEnumerable<GridDataExporter.ColumnInfo> EnumerateExportColumns(TableTarget target, TableExportReason reason)
			{
				return new BindingSourceEnumerator(-2)
				{
					Owner = this,
					Source = target
				};
			}

			internal IEnumerable<GridDataExporter.ColumnInfo> EnumerateExportColumnsDefault(TableTarget target)
			{
				return EnumerateExportColumns(target, Reason);
			}

			private sealed partial class BindingSourceEnumerator : IEnumerable<GridDataExporter.ColumnInfo>, IEnumerable, IEnumerator<GridDataExporter.ColumnInfo>, IEnumerator, IDisposable
			{
				private int state;

				private GridDataExporter.ColumnInfo current;

				private int threadId;

				private TableTarget column;

				public TableTarget Source;

				public ConnectedBindingSource Owner;

				private Type valueType;

				public BindingSourceEnumerator(int state)
				{
					this.state = state;
					threadId = Environment.CurrentManagedThreadId;
				}

				/// <summary>
				/// Clears the cached value type and goes back to state -2.
				/// </summary>
				void IDisposable.Dispose()
				{
					valueType = null;
					state = -2;
				}

				/// <summary>
				/// Yields, in order, a value column and a status column; only when Owner.Reason is
				/// an export reason does it go on to an expected-value column and a within-bounds
				/// probability column, and otherwise it stops after two. The value type is double
				/// unless the data format is Boolean, DateTime or Integer, and the expected-value
				/// column reuses that type. Example: a DateTime target under an export reason gives
				/// four columns, typed DateTime, string, DateTime and double.
				/// </summary>
				bool IEnumerator.MoveNext()
				{
					ConnectedBindingSource owner = Owner;
					switch (state)
					{
					case 0:
						state = -1;
						valueType = typeof(double);
						switch (column.GetDataFormat())
						{
						case TargetExpressionDataFormat.Boolean:
							valueType = typeof(bool);
							break;
						case TargetExpressionDataFormat.DateTime:
							valueType = typeof(DateTime);
							break;
						case TargetExpressionDataFormat.Integer:
							valueType = typeof(int);
							break;
						}
						current = new GridDataExporter.ColumnInfo(column.Name + ValueSuffix.GetItem(), column.Name + ValueSuffix.GetItem(), valueType, GridDataExporter.IsExportReason(owner.Reason) ? GridDataExportColumnType.ExperimentTargetValue : GridDataExportColumnType.TargetValue, false, 0, "0");
						state = 1;
						return true;
					case 1:
						state = -1;
						// The status column is always typed string, with an empty value and empty
						// text.
						current = new GridDataExporter.ColumnInfo(column.Name + TextSuffix.GetItem(), column.Name + TextSuffix.GetItem(), typeof(string), GridDataExporter.IsExportReason(owner.Reason) ? GridDataExportColumnType.ExperimentTargetStatus : GridDataExportColumnType.TargetStatus, false, string.Empty, string.Empty);
						state = 2;
						return true;
					case 2:
						state = -1;
						if (GridDataExporter.IsExportReason(owner.Reason))
						{
							current = new GridDataExporter.ColumnInfo(column.Name + CountSuffix.GetItem(), column.Name + CountSuffix.GetItem(), valueType, GridDataExportColumnType.ExperimentTargetExpectedValue, false, 0, "0");
							state = 3;
							return true;
						}
						break;
					case 3:
						state = -1;
						// The name uses DescriptorNotification.BuildSuffix, the same suffix used
						// by the within-bounds key.
						current = new GridDataExporter.ColumnInfo(column.Name + DescriptorNotification.BuildSuffix(column), column.Name + DescriptorNotification.BuildSuffix(column), typeof(double), GridDataExportColumnType.ExperimentTargetWithinBoundsProbability, false, 0, "0");
						state = 4;
						return true;
					case 4:
						state = -1;
						break;
					default:
						return false;
					}
					return false;
				}

				GridDataExporter.ColumnInfo IEnumerator<GridDataExporter.ColumnInfo>.Current
				{
					get
					{
						return current;
					}
				}

				void IEnumerator.Reset()
				{
					throw new NotSupportedException();
				}
			}
		}
	}
}
