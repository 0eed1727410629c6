/*
 * Mirrors the rows of one table from a facility model as a bindable list. It also describes their
 * columns through ITypedList, so bound views see a set of per-target columns instead of the row
 * type's own properties. The mirrored table is the first one whose scope context has at least one
 * target. It is chosen in the constructor and chosen again from the model's item-added and
 * item-updated callbacks. While a table is mirrored, its row list's ListChanged events are copied
 * into this list, and its scope context's toggle events reset the bindings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AddInRegistry;
using App.Facility;
using App.Model;
using App.Properties;
using App.Tables;
using Targets;

namespace App.Definitions
{
	/// <summary>
	/// Binding list for data table rows that implements typed list.
	/// </summary>
	internal class TableRowList : BindingList<TableRow>, ITypedList
	{
		/// <summary>
		/// Registers the model callbacks, picks the first table that has targets, then fills the
		/// list; with no such table the list starts empty.
		/// </summary>
		public TableRowList(FacilityModel table)
		{
			this.objTable = table;
			this.objTable.AddItemAdded(OnTargetAdded);
			this.objTable.AddItemUpdated(OnTargetRemoved);

			SetDataSource(this.objTable.GetTables().FirstOrDefault<Table2>(t => t.GetScopeContext().GetTargets().Count != 0));
			Reset();
		}

		private void OnPropertyCollectionChanged(PropertyDescriptor toggledProperty, bool oldValue, bool newValue)
		{
			if (oldValue != newValue)
				ResetBindings(); // tell bindings that our item shape has been changed
		}

		private Table2 GetDataSource()
		{
			return this.objDataSource;
		}

		private void SetDataSource(Table2 value)
		{
			// Compares references through object, so setting the same table again leaves the
			// existing subscriptions alone and no handler is attached twice.
			if ((object)this.objDataSource != (object)value)
			{
				// The old table's handlers are detached first; otherwise its row changes would
				// keep editing this list after it stopped being the source.
				if (this.objDataSource != null)
				{
					this.objDataSource.GetNameStore().GetBindingList().ListChanged -= OnDataSourceListChanged;
					this.objDataSource.GetScopeContext().UnsubscribeToggled(OnPropertyCollectionChanged);
				}

				this.objDataSource = value;
				if (this.objDataSource != null)
				{
					this.objDataSource.GetNameStore().GetBindingList().ListChanged += OnDataSourceListChanged;
					this.objDataSource.GetScopeContext().SubscribeToggled(OnPropertyCollectionChanged);
				}
			}
		}

		/// <summary>
		/// Acts only while nothing is mirrored; once a table is chosen, further additions do not
		/// switch the source.
		/// </summary>
		private void OnTargetAdded(TableTarget changedTarget)
		{
			if (GetDataSource() == null)
			{
				SetDataSource(objTable.GetTables().FirstOrDefault<Table2>(t => t.GetScopeContext().GetTargets().Count != 0));
				if (GetDataSource() != null)
					Reset();
			}
		}

		/// <summary>
		/// Switches only when the current table has no targets left; the replacement may be null,
		/// and Reset then leaves the list empty.
		/// </summary>
		private void OnTargetRemoved(TableTarget changedTarget)
		{
			if (GetDataSource() != null && GetDataSource().GetScopeContext().GetTargets().Count == 0)
			{
				SetDataSource(objTable.GetTables().FirstOrDefault<Table2>(t => t.GetScopeContext().GetTargets().Count != 0));
				Reset();
			}
		}

		/// <summary>
		/// Follows the source without rebuilding: added rows are appended at the end, changed rows
		/// are replaced at the same index, deleted rows are removed at the reported index, and
		/// Reset rebuilds everything. Other change types are ignored.
		/// </summary>
		private void OnDataSourceListChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.Reset:
					Reset();
					break;
				case ListChangedType.ItemAdded:
					base.Add(objDataSource.GetNameStore().GetBindingList()[e.NewIndex]);
					break;
				case ListChangedType.ItemChanged:
					this.Items[e.NewIndex] = objDataSource.GetNameStore().GetBindingList()[e.NewIndex];
					break;
				case ListChangedType.ItemDeleted:
					this.Items.RemoveAt(e.NewIndex);
					break;
			}
		}

		/// <summary>
		/// Clears the list, then copies every source row in order.
		/// </summary>
		private void Reset()
		{
			ClearItems();
			if (objDataSource != null)
			{
				foreach (TableRow row in objDataSource.GetNameStore().GetBindingList())
				{
					base.Add(row);
				}
			}
		}

		public void Refresh()
		{
			Reset();
		}

		public void B() => Refresh();

		/// <summary>
		/// Returns a collection of property descriptors that represent properties to use in binding.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] acceptableAttributes)
		{
			if (this.objDataSource == null)
				return PropertyDescriptorCollection.Empty;

			// For a nested run the comparison run is NextRun; otherwise parentModel stays null and
			// no comparison columns are built.
			ExperimentRunner readOnlyModel = this.objDataSource.Parent.Runtime;
			ExperimentRunner parentModel = readOnlyModel.IsNested() ? readOnlyModel.NextRun : null;

			List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();

			foreach (PropertyDefinition extraColumn in this.objDataSource.GetScopeContext().GetColumns().GetItems())
			{
				if (this.objDataSource.GetScopeContext().IsKeyColumn(extraColumn) || this.objDataSource.GetScopeContext().IsReferenceColumn(extraColumn))
				{
					ColumnPropertyDescriptor descriptor = new ColumnPropertyDescriptor(extraColumn);
					descriptor.SetReadOnly(true); // make it readonly
					descriptors.Add(descriptor);
				}
			}

			// Example for one target with no parent: lower bound, data format and total, each
			// followed by a display name, then count and flag, make 8 descriptors. With a parent
			// target whose data is current there are 12: lower bound, comparison, units, percent,
			// total, shared, compare and compare flag, plus four display names. If the parent data
			// is not current, shared and the compare pair drop out, leaving 8.
			foreach (TableTarget target in this.objDataSource.GetScopeContext().GetTargets())
			{
				Table2 parentTable = null;
				TableTarget parentTarget = null;

				if (parentModel != null)
				{
					parentTable = parentModel.GetDataManager().GetAllDataTables().GetTableByName(this.objDataSource.Name);
					if (parentTable != null)
					{
						parentTarget = parentTable.GetScopeContext().GetTargets().GetTargetFromName(target.Name);
					}
				}

				PropertyDescriptor descriptor = new LowerBoundDescriptor(target, this.objDataSource.GetExportTracker());

				descriptors.Add(descriptor);
				// Each display-name descriptor reuses the Name of the descriptor just added,
				// pairing a label column with its value column.
				descriptors.Add(new DisplayNameDescriptor(descriptor.Name, target, this.objDataSource.GetExportTracker()));

				if (parentTarget != null)
				{
					descriptor = new ComparisonDescriptor(target, this.objDataSource.GetExportTracker(), parentTarget, parentTable.GetExportTracker());
					descriptors.Add(descriptor);
					descriptors.Add(new DisplayNameDescriptor(descriptor.Name, target, this.objDataSource.GetExportTracker()));
				}

				if (parentTarget == null)
				{
					descriptor = new DataFormatDescriptor(target, this.objDataSource.GetExportTracker());
					descriptors.Add(descriptor);
					descriptors.Add(new DisplayNameDescriptor(descriptor.Name, target, this.objDataSource.GetExportTracker()));
				}
				else
				{
					descriptors.Add(new ComparisonUnitsDescriptor(target, this.objDataSource.GetExportTracker(), parentTarget, parentTable.GetExportTracker()));
					descriptors.Add(new ComparisonPercentDescriptor(target, this.objDataSource.GetExportTracker(), parentTarget, parentTable.GetExportTracker()));
				}

				descriptor = new TargetTotalDescriptor(target, this.objDataSource.GetExportTracker());
				descriptors.Add(descriptor);
				descriptors.Add(new DisplayNameDescriptor(descriptor.Name, target, this.objDataSource.GetExportTracker()));

				if (parentTarget != null && parentModel.IsDataCurrent())
				{
					descriptor = new ComparisonSharedDescriptor(target, this.objDataSource.GetExportTracker(), parentTarget, parentTable.GetExportTracker());
					descriptors.Add(descriptor);
					descriptors.Add(new DisplayNameDescriptor(descriptor.Name, target, this.objDataSource.GetExportTracker()));
				}

				if (parentTarget == null)
				{
					descriptors.Add(new TargetCountDescriptor(target, this.objDataSource.GetExportTracker()));
					descriptors.Add(new TargetFlagDescriptor(target, this.objDataSource.GetExportTracker()));
				}
				else
				{
					if (parentModel.IsDataCurrent())
					{
						descriptors.Add(new TargetCompareDescriptor(target, this.objDataSource.GetExportTracker(), parentTarget, parentTable.GetExportTracker()));
						descriptors.Add(new TargetCompareFlagDescriptor(target, this.objDataSource.GetExportTracker(), parentTarget, parentTable.GetExportTracker()));
					}
				}
			}

			return new PropertyDescriptorCollection(descriptors.ToArray());
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return null;
		}

		/// <summary>
		/// The model whose tables are searched for a source.
		/// </summary>
		private readonly FacilityModel objTable;

		/// <summary>
		/// The table being mirrored, or null when no table has targets.
		/// </summary>
		private Table2 objDataSource;
	}
}
