/*
 * Holds a named square table of doubles whose rows and columns are both the items of one attached
 * string list, so each cell is the value for going from one item to another. The StringListName
 * setter is the single place the attached list changes: when the resolved list really changes, it
 * clears the stored cells and builds a fresh binding list, but re-resolving to the same list keeps
 * them. Cells live in ValueMatrix and are addressed only by position in the list. Edits from a
 * data-bound grid go through ColumnDescriptor.SetValue, MatrixRow.SetColumnValue and SetCell, then
 * reach the owner's Update. The same cells are written to and read from XML as From/To/Value
 * entries keyed by item text, read during a run through ReadCellChecked, and reached by label or
 * index through the typed GetValue and SetValue methods.
 */
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace ValueProviders
{
	internal sealed class ChangeoverMatrix2 : GalteZa.IChangeoverMatrix, IItemDescriptor, IHasListData, IGridObject, INotifyPropertyChanged, IOwnershipCheck, IParentObjectListener, IListRestorer, ISearchable, IDisposable
	{
		/// <summary>
		/// Property-grid editor for the list choice. Writing goes through StringListName, so a
		/// choice runs the full re-resolve in that setter. The choices offered are the sorted
		/// string-list names, and the error text comes from GetListError.
		/// </summary>
		private sealed class StringListEditor : GridPropertyBase<string>
		{
			private readonly ChangeoverMatrix2 matrix;

			public StringListEditor(ChangeoverMatrix2 matrix) : base((Func<string>)null, (Action<string>)null, (PropertyValidator<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<Color>)null)
			{
				this.matrix = matrix;
			}

			protected override string GetPropertyValue()
			{
				return matrix.StringListName;
			}

			protected override void SetPropertyValue(string value)
			{
				matrix.StringListName = value;
			}

			public override string[] DisplayedValuesNeeded()
			{
				return matrix.GetStringListNames();
			}

			public override string ErrorText => matrix.GetListError();
		}

		/// <summary>
		/// Presents the matrix to a data-bound grid as one MatrixRow per list item. Through
		/// ITypedList it also offers one read-only label column plus one double column per item, so
		/// N items give an N by N+1 grid. It follows the attached list's ListChanged event to keep
		/// rows and columns in step until Dispose unsubscribes.
		/// </summary>
		private class ChangeoverBindingList : BindingList<ChangeoverBindingList.MatrixRow>, ITypedList, IDisposable
		{
			/// <summary>
			/// Holds no index of its own; every access looks up its position in the matrix's
			/// current binding list with IndexOf, so rows stay correct after inserts and deletes
			/// shift them.
			/// </summary>
			public class MatrixRow : INotifyPropertyChanged
			{
				private readonly ChangeoverMatrix2 matrix;

				public event PropertyChangedEventHandler PropertyChanged;

				public MatrixRow(ChangeoverMatrix2 matrix)
				{
					this.matrix = matrix;
				}

				public string GetLabel()
				{
					int row = matrix.GetBindingList().IndexOf(this);
					return matrix.GetRowLabel(row);
				}

				public double GetColumnValue(int column)
				{
					int row = matrix.GetBindingList().IndexOf(this);
					return matrix.PeekCell(row, column);
				}

				/// <summary>
				/// Writes through the matrix's SetCell, so the owner's Update runs, and only then
				/// raises PropertyChanged.
				/// </summary>
				public void SetColumnValue(int column, double value)
				{
					int row = matrix.GetBindingList().IndexOf(this);
					matrix.SetCell(row, column, value);
					if (PropertyChanged != null)
					{
						// The event's property name is the first property value of the list item
						// at this column, not the ColumnN name the descriptor uses.
						string propertyName = matrix.StringList.Rows[column].Properties[0].Value;
						PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
					}
				}
			}

			/// <summary>
			/// First grid column: read-only and never serialized, showing each row's label from
			/// GetRowLabel; SetValue and ResetValue do nothing.
			/// </summary>
			private class RowLabelDescriptor : PropertyDescriptor
			{
				public RowLabelDescriptor()
					: base(ResourceStrings.Ee(), null)
				{
				}

				public override bool CanResetValue(object component)
				{
					return false;
				}

				public override Type ComponentType => typeof(MatrixRow);

				public override bool IsReadOnly => true;

				public override Type PropertyType => typeof(string);

				public override void ResetValue(object component)
				{
				}

				public override bool ShouldSerializeValue(object component)
				{
					return false;
				}

				public override void SetValue(object component, object value)
				{
				}

				public override object GetValue(object component)
				{
					return ((MatrixRow)component).GetLabel();
				}
			}

			/// <summary>
			/// One editable double column per list item; the column index is the To position of the
			/// cell, while the row supplies the From position.
			/// </summary>
			private class ColumnDescriptor : PropertyDescriptor
			{
				private readonly ChangeoverMatrix2 matrix;

				private readonly int columnIndex;

				public ColumnDescriptor(ChangeoverMatrix2 matrix, int columnIndex)
					: base(GetColumnName(matrix, columnIndex), new Attribute[1]
					{
						new DisplayNameAttribute(GetDisplayName(matrix, columnIndex))
					})
				{
					this.matrix = matrix;
					this.columnIndex = columnIndex;
				}

				private static string GetColumnName(ChangeoverMatrix2 matrix, int columnIndex)
				{
					// Name built from position only, e.g. index 2 gives "Column2", so it changes
					// when columns shift after a delete.
					return "Column" + columnIndex;
				}

				private static string GetDisplayName(ChangeoverMatrix2 matrix, int columnIndex)
				{
					// Falls back to the ColumnN name when GetRowLabel gives null, which happens
					// when no list is attached or the index is past the last label; an empty label
					// shows as "<blank>".
					return matrix.GetRowLabel(columnIndex) ?? GetColumnName(matrix, columnIndex);
				}

				public override Type ComponentType => typeof(MatrixRow);

				public override bool CanResetValue(object component)
				{
					return false;
				}

				public override void ResetValue(object component)
				{
				}

				public override bool IsReadOnly => false;

				public override Type PropertyType => typeof(double);

				public override bool ShouldSerializeValue(object component)
				{
					return false;
				}

				public override string Name => GetColumnName(matrix, columnIndex);

				public override string DisplayName => GetDisplayName(matrix, columnIndex);

				public override object GetValue(object component)
				{
					return ((MatrixRow)component).GetColumnValue(columnIndex);
				}

				public override void SetValue(object component, object value)
				{
					MatrixRow row = (MatrixRow)component;
					double number;
					if (value is double)
					{
						number = (double)value;
					}
					else
					{
						// A value that is not a double is parsed from its text; if parsing fails
						// TryParse leaves 0, so typing "abc" stores 0.0 in the cell.
						double.TryParse(value.ToString(), out number);
					}
					row.SetColumnValue(columnIndex, number);
				}
			}

			private readonly ChangeoverMatrix2 matrix;

			private readonly ListDefinition sourceList;

			/// <summary>
			/// Only editing is allowed; rows are added and removed solely by OnSourceListChanged,
			/// which mirrors the attached list.
			/// </summary>
			public ChangeoverBindingList(ChangeoverMatrix2 matrix)
			{
				this.matrix = matrix;
				base.AllowEdit = true;
				base.AllowNew = false;
				base.AllowRemove = false;
				int count = matrix.GetRowCount();
				for (int i = 0; i < count; i++)
				{
					Add(new MatrixRow(matrix));
				}
				// The list is captured here so Dispose unsubscribes from the same list even if the
				// matrix later attaches another one.
				sourceList = matrix.GetStringListObject();
				if (sourceList != null)
				{
					sourceList.bW().HXN.ListChanged += OnSourceListChanged;
				}
			}

			/// <summary>
			/// Row and column indices both equal list positions, so each list event changes a row
			/// and the matching column together.
			/// </summary>
			private void OnSourceListChanged(object sender, ListChangedEventArgs args)
			{
				switch (args.ListChangedType)
				{
				case ListChangedType.ItemAdded:
					Insert(args.NewIndex, new MatrixRow(matrix));
					// Adding item 1 to a list of two inserts a row at 1 and announces Column1;
					// ResetBindings then makes bound grids reload every row.
					OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ColumnDescriptor(matrix, args.NewIndex)));
					ResetBindings();
					break;
				case ListChangedType.ItemChanged:
					OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, args.NewIndex));
					OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ColumnDescriptor(matrix, args.NewIndex)));
					break;
				case ListChangedType.ItemDeleted:
					// BindingList refuses RemoveItem with NotSupportedException while AllowRemove
					// is false, so removal is allowed for this one call only.
					base.AllowRemove = true;
					RemoveItem(args.NewIndex);
					base.AllowRemove = false;
					// Drops the stored row and column at the deleted position so the remaining
					// cells shift to match the shorter list, e.g. deleting item 1 of three keeps
					// the old cells of positions 0 and 2.
					matrix.RemoveIndex(args.NewIndex, args.NewIndex);
					OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ColumnDescriptor(matrix, args.NewIndex)));
					break;
				case ListChangedType.Reset:
				{
					// After a reset the list may hold any number of items, so all rows are rebuilt
					// from the current count; with no list attached the grid stays empty.
					Clear();
					if (matrix.GetStringListObject() == null)
					{
						break;
					}
					for (int i = 0; i < matrix.GetStringListObject().bW().HXN.Count; i++)
					{
						Insert(i, new MatrixRow(matrix));
						OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ColumnDescriptor(matrix, i)));
					}
					break;
				}
				}
			}

			/// <summary>
			/// Unsubscribes from the list captured in the constructor; SetBindingList calls this
			/// whenever it replaces the binding list, so a replaced one stops reacting to list
			/// changes.
			/// </summary>
			public void Dispose()
			{
				if (sourceList != null)
				{
					sourceList.bW().HXN.ListChanged -= OnSourceListChanged;
				}
			}

			/// <summary>
			/// The label descriptor comes first, then ColumnDescriptor 0 to N-1, with N being
			/// GetRowCount at the time of the call.
			/// </summary>
			public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
			{
				PropertyDescriptorCollection propertyDescriptorCollection = new PropertyDescriptorCollection(null);
				propertyDescriptorCollection.Add(new RowLabelDescriptor());
				int count = matrix.GetRowCount();
				for (int i = 0; i < count; i++)
				{
					propertyDescriptorCollection.Add(new ColumnDescriptor(matrix, i));
				}
				return propertyDescriptorCollection;
			}

			public string GetListName(PropertyDescriptor[] listAccessors)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Stores cell values in a square array that grows on demand and is shared by every read
		/// and write path; it knows nothing of the list, so its size can exceed the current item
		/// count.
		/// </summary>
		private class ValueMatrix
		{
			private double[,] cells;

			/// <summary>
			/// Grows to a square of Math.Max(1, largest index + 1) when the current array is
			/// smaller, copying old cells into the top-left corner and leaving new cells at 0.
			/// Example: a 3 by 3 array asked for (4, 1) becomes 5 by 5, with rows and columns 3 and
			/// 4 zero.
			/// </summary>
			private void EnsureSize(int row, int column)
			{
				int size = Math.Max(1, Math.Max(row, column) + 1);
				if (cells == null || cells.GetLength(0) < size)
				{
					double[,] array = new double[size, size];
					if (cells != null)
					{
						for (int i = 0; i < cells.GetLength(0) && i < array.GetLength(0); i++)
						{
							for (int j = 0; j < cells.GetLength(1) && j < array.GetLength(1); j++)
							{
								array[i, j] = cells[i, j];
							}
						}
					}
					cells = array;
				}
			}

			/// <summary>
			/// Reading grows the array too, so a read past the current size returns 0 and leaves
			/// the array larger.
			/// </summary>
			public double GetCell(int row, int column)
			{
				EnsureSize(row, column);
				return cells[row, column];
			}

			public void SetCell(int row, int column, double value)
			{
				EnsureSize(row, column);
				cells[row, column] = value;
			}

			public void Clear()
			{
				cells = null;
			}

			/// <summary>
			/// Array.Clone copies the doubles, so later edits do not change the snapshot; with no
			/// cells the result is null.
			/// </summary>
			public object Clone2()
			{
				return cells?.Clone();
			}

			/// <summary>
			/// Any state that is not a double[,], null included, leaves the current cells
			/// unchanged.
			/// </summary>
			public void Restore(object state)
			{
				if (state is double[,] array)
				{
					cells = array;
				}
			}

			/// <summary>
			/// Removes one row and one column; an index out of range, or no array, changes nothing.
			/// Example: a 3 by 3 array with row 1 and column 1 removed keeps cells [0,0], [0,2],
			/// [2,0] and [2,2] as a 2 by 2 array.
			/// </summary>
			public void RemoveRowAndColumn(int row, int column)
			{
				if (cells != null && row >= 0 && row < cells.GetLength(0) && column >= 0 && column < cells.GetLength(1))
				{
					double[,] array = new double[cells.GetLength(0) - 1, cells.GetLength(1) - 1];
					int i = 0;
					int targetRow = 0;
					for (; i < cells.GetLength(0); i++)
					{
						if (i == row)
						{
							continue;
						}
						int j = 0;
						int targetColumn = 0;
						for (; j < cells.GetLength(1); j++)
						{
							if (j != column)
							{
								array[targetRow, targetColumn] = cells[i, j];
								targetColumn++;
							}
						}
						targetRow++;
					}
					cells = array;
				}
			}
		}

		private readonly FacilityModel owner;

		private string name;

		private string description;

		/// <summary>
		/// The name as last set; it may name no list at all, or one of another type, which
		/// GetListError then reports.
		/// </summary>
		private string stringListName;

		private ListDefinition stringList;

		private int durationUnit;

		/// <summary>
		/// Created lazily by GetBindingList and replaced only through SetBindingList, so the
		/// outgoing one is always disposed.
		/// </summary>
		private ChangeoverBindingList bindingList;

		public event PropertyChangedEventHandler PropertyChanged;

		private readonly ValueMatrix values = new ValueMatrix();

		private static readonly object ListNameKey = "ListName";

		private const string ElementName = "ChangeoverMatrix";

		/// <summary>
		/// The default name is made unique within the owner before XML loading or the grid can
		/// rename it.
		/// </summary>
		public ChangeoverMatrix2(FacilityModel owner)
		{
			this.owner = owner;
			name = Owner().GetUniqueName(ElementName);
		}

		public FacilityModel Owner()
		{
			return owner;
		}

		/// <summary>
		/// Builds two categories, name and description, then the list choice and the time unit; the
		/// name editor validates through CanRenameTo before SetNameValue runs.
		/// </summary>
		public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
		{
			PropertyGridItem general = items.AddCategory(ResourceStrings.DE());
			items.Add(new PropertyGridItem(ResourceStrings.Ri(), general, Name, null, PropertyGridFeel.none, ResourceStrings.RI(), new GridPropertyBase<string>(GetNameValue, SetNameValue, CanRenameTo)));
			items.Add(new PropertyGridItem(ResourceStrings.Rh(), general, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.RH(), new GridPropertyBase<string>(GetDescriptionValue, SetDescriptionValue)));
			PropertyGridItem data = items.AddCategory(ResourceStrings.df());
			items.Add(new PropertyGridItem(ResourceStrings.EG(), data, StringListName, string.Empty, PropertyGridFeel.list, ResourceStrings.EF(), new StringListEditor(this)));
			items.Add(new PropertyGridItem(ResourceStrings.Eg(), data, UnitConverter.A(UnitType.Time, GetDurationUnit()), UnitConverter.A(UnitType.Time, 0), PropertyGridFeel.list, ResourceStrings.Ef(), new GridPropertyBase<string>(GetDurationUnitText, SetDurationUnitText, GetDurationUnitChoices)));
			return items;
		}

		public string GetGridObjectClassName()
		{
			return ResourceStrings.Ed();
		}

		public string GetGridObjectDescription()
		{
			return ResourceStrings.ED();
		}

		public string GetGridObjectInstanceName()
		{
			return Name;
		}

		[Obfuscation(Exclude = true)]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// The new name is taken only when no matrix of the owner already has exactly that
				// name by ==; otherwise the assignment is silently dropped, which includes
				// assigning the current name.
				if (Owner().GetChangeoverMatrices().Find((ChangeoverMatrix2 matrix) => matrix.Name == value) == null)
				{
					string oldName = name;
					name = value;
					RaisePropertyChanged(PropertyNameResolver<ChangeoverMatrix2>.A(m => m.Name));
					// The old name is passed so the owner can update whatever it keeps under that
					// name.
					if (Owner() != null)
					{
						Owner().RenameChangeoverMatrix(this, oldName);
					}
				}
			}
		}

		[Obfuscation(Exclude = true)]
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
				RaisePropertyChanged(PropertyNameResolver<ChangeoverMatrix2>.A(m => m.Description));
			}
		}

		[Obfuscation(Exclude = true)]
		public string StringListName
		{
			get
			{
				// The attached list's current name wins over the stored text, so a list renamed
				// elsewhere shows its new name here.
				if (GetStringListObject() != null)
				{
					return GetStringListObject().Name;
				}
				return stringListName;
			}
			// Every assignment, even an unchanged one, ends by notifying the owner, with or
			// without a list error.
			set
			{
				ListDefinition list = Owner().FindElementByName(value, false);
				// Work is done when the text differs or when the text now resolves to a different
				// list, or to none.
				if (stringListName != value || GetStringListObject() != list)
				{
					stringListName = value;
					bool listChanged = true;
					// A list of another type is not attached, but the stored name is kept, so
					// GetListError later reports it.
					if (list != null && list.ListType != ListType.String)
					{
						SetStringListObject(null);
					}
					else
					{
						// Re-resolving to the same list keeps the stored cells and the binding
						// list; only a different list clears them.
						if (GetStringListObject() == list)
						{
							listChanged = false;
						}
						SetStringListObject(list);
					}
					// Old cells are dropped because they are addressed by position in the previous
					// list; the new binding list subscribes to the new list's changes.
					if (listChanged)
					{
						values.Clear();
						SetBindingList(new ChangeoverBindingList(this));
					}
					RaisePropertyChanged(PropertyNameResolver<ChangeoverMatrix2>.A(m => m.StringListName));
				}
				if (GetListError() != null)
				{
					Owner().ForwardElementRenamed(this, ResourceStrings.EG());
				}
				else
				{
					Owner().ForwardElementRenamedNotify(this, ResourceStrings.EG());
				}
			}
		}

		internal ListDefinition GetStringListObject()
		{
			return stringList;
		}

		private void SetStringListObject(ListDefinition list)
		{
			stringList = list;
		}

		/// <summary>
		/// Only string lists are offered, sorted by their instance names.
		/// </summary>
		private string[] GetStringListNames()
		{
			List<string> list = new List<string>();
			if (Owner() != null)
			{
				foreach (ListDefinition current in Owner().GetLists())
				{
					if (current.ListType == ListType.String)
					{
						list.Add(current.InstanceName);
					}
				}
			}
			list.Sort();
			return list.ToArray();
		}

		/// <summary>
		/// Gives an error only when no list is attached yet a non-empty name is stored, and that
		/// name is not excluded by the NameComparer check against the text "null".
		/// </summary>
		private string GetListError()
		{
			if (GetStringListObject() == null && !string.IsNullOrEmpty(stringListName) && !NameComparer.A(stringListName, "null"))
			{
				return string.Format(ResourceStrings.kE(), stringListName);
			}
			return null;
		}

		/// <summary>
		/// This number is both the row count and the column count; it is 0 without a list.
		/// </summary>
		private int GetRowCount()
		{
			if (GetStringListObject() == null)
			{
				return 0;
			}
			return GetStringListObject().bW().HXN.Count;
		}

		private string[] GetRowLabels()
		{
			if (GetRowCount() == 0)
			{
				return null;
			}
			return GetStringListObject().bv();
		}

		/// <summary>
		/// Null for no list or an index outside the labels. Example: labels {"Red", ""} give
		/// "&lt;blank&gt;" for index 1 and null for index 2.
		/// </summary>
		public string GetRowLabel(int index)
		{
			string[] array = GetRowLabels();
			if (array == null)
			{
				return null;
			}
			if (index < 0 || index > array.Length - 1)
			{
				return null;
			}
			if (!string.IsNullOrEmpty(array[index]))
			{
				return array[index];
			}
			return "<blank>";
		}

		public int GetDurationUnit()
		{
			return durationUnit;
		}

		public void SetDurationUnit(int unit)
		{
			durationUnit = unit;
		}

		/// <summary>
		/// Created on first use, so grid callers and the typed SetValue path share one instance.
		/// </summary>
		public IBindingList GetBindingList()
		{
			if (bindingList == null)
			{
				bindingList = new ChangeoverBindingList(this);
			}
			return bindingList;
		}

		/// <summary>
		/// Disposing the outgoing list unsubscribes it; passing the current list again does
		/// nothing, and null disposes and clears it.
		/// </summary>
		private void SetBindingList(ChangeoverBindingList list)
		{
			if (bindingList != list)
			{
				if (bindingList != null)
				{
					bindingList.Dispose();
				}
				bindingList = list;
			}
		}

		/// <summary>
		/// The binding list passes the same position for both arguments, since the removed item is
		/// both a row and a column.
		/// </summary>
		public void RemoveIndex(int row, int column)
		{
			values.RemoveRowAndColumn(row, column);
			if (Owner() != null)
			{
				Owner().Update(FacilityModel.ChangeKind.glt);
			}
		}

		public double GetCell(int row, int column)
		{
			return ReadCellChecked(null, row, column);
		}

		/// <summary>
		/// Checks both indices against the list size, reports through ErrorReporter with the given
		/// context and returns NaN; with three items, row 3 or column -1 gives NaN. The stored
		/// value then goes through UnitConverter with the duration unit, and a negative result is
		/// reported but still returned.
		/// </summary>
		public double ReadCellChecked(IRunSpaceContext context, int row, int column)
		{
			int count = GetRowCount();
			if (row < 0 || row > count - 1)
			{
				ErrorReporter.Report(context, string.Format(ResourceStrings.kF(), row, Name));
				return double.NaN;
			}
			if (column < 0 || column > count - 1)
			{
				ErrorReporter.Report(context, string.Format(ResourceStrings.kd(), column, Name));
				return double.NaN;
			}
			double value = UnitConverter.A(UnitType.Time, GetDurationUnit(), null, values.GetCell(row, column));
			if (value < 0.0)
			{
				// The message shows the raw stored value together with the unit text, not the
				// converted value.
				ErrorReporter.Report(context, string.Format(ResourceStrings.ke(), PeekCell(row, column), UnitConverter.A(UnitType.Time, GetDurationUnit()), Name, row.ToString(), column.ToString()));
			}
			return value;
		}

		/// <summary>
		/// Raw stored value with no range check and no unit handling; out-of-range positions read 0
		/// and grow the array.
		/// </summary>
		public double PeekCell(int row, int column)
		{
			return values.GetCell(row, column);
		}

		/// <summary>
		/// Every cell write also calls the owner's Update.
		/// </summary>
		public void SetCell(int row, int column, double value)
		{
			values.SetCell(row, column, value);
			if (Owner() != null)
			{
				Owner().Update(FacilityModel.ChangeKind.glt);
			}
		}

		public void Dispose()
		{
			SetBindingList(null);
		}

		public IBindingList ListData
		{
			get
			{
				return GetBindingList();
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public object Item
		{
			get
			{
				return this;
			}
		}

		string IItemDescriptor.Name
		{
			get
			{
				return Name;
			}
		}

		public string Group
		{
			get
			{
				return ResourceStrings.EE();
			}
		}

		public int GroupImportance
		{
			get
			{
				return 0;
			}
		}

		public string DisplayName
		{
			get
			{
				return Name;
			}
		}

		public string ObjectType
		{
			get
			{
				return ResourceStrings.Ed();
			}
		}

		public string Category
		{
			get
			{
				return null;
			}
		}

		public int IconIndex
		{
			get
			{
				return 0;
			}
		}

		public Image Icon
		{
			get
			{
				return null;
			}
		}

		public int StateIconIndex
		{
			get
			{
				return 0;
			}
		}

		public string Summary
		{
			get
			{
				return null;
			}
		}

		public void Rename(string newName)
		{
			Name = newName;
		}

		public bool CanRenameTo(string newName, ref string error)
		{
			if (NameComparer.a(Name, newName))
			{
				return true;
			}
			if (!NameValidator.TryValidateName(newName, ref error))
			{
				return false;
			}
			if (!Owner().IsValidIdentifier(newName, ref error))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Both bound listeners and the owner's Update are reached, so every property change here
		/// also goes to the owner.
		/// </summary>
		private void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			Owner()?.Update(FacilityModel.ChangeKind.glt);
		}

		public bool IsOwnedBy(PropertyGridContext context)
		{
			// Compares references: true only when the context object is this matrix's owner
			// itself.
			return (object)Owner() == (object)context;
		}

		/// <summary>
		/// Assigning the property to itself re-runs the setter: the getter gives the attached
		/// list's current name, and the setter re-resolves it and notifies the owner. Example: a
		/// list renamed from "A" to "B" still resolves to the same list, so the stored name becomes
		/// "B" and the cells survive.
		/// </summary>
		public void Refresh(ReferenceKind kind)
		{
			if (kind == ReferenceKind.Indirect || !string.IsNullOrEmpty(stringListName))
			{
				StringListName = StringListName;
			}
		}

		public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectMemberElementChange(Element element, ChangeKind kind)
		{
		}

		/// <summary>
		/// Only a Changed event on the attached list re-runs the StringListName setter; other kinds
		/// are ignored here.
		/// </summary>
		public void UpdateForParentObjectListChange(ListDefinition list, ChangeKind kind)
		{
			if (list == GetStringListObject() && kind == ChangeKind.Changed)
			{
				StringListName = StringListName;
			}
		}

		/// <summary>
		/// Any change to an item of the attached list re-runs the setter, whatever its kind.
		/// </summary>
		public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, ChangeKind kind)
		{
			if (list == GetStringListObject())
			{
				StringListName = StringListName;
			}
		}

		public void UpdateForParentObjectTableChange(Table2 table, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 pattern, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectLookupTableChange(UserFunctionTable table, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectRateTableChange(RateTable table, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel model, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNode node, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, ChangeKind kind)
		{
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, ChangeKind kind)
		{
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
		{
		}

		public void CollectReferencedObjects(IReferenceCollector collector)
		{
		}

		/// <summary>
		/// Snapshot taken before the attached list is removed: a copy of the cells plus the current
		/// binding list, so ListRestored can put both back. Other lists give null.
		/// </summary>
		public object RestoreHandleForListRemoving(ListDefinition list)
		{
			if (list == GetStringListObject())
			{
				return Tuple.Create(values.Clone2(), bindingList);
			}
			return null;
		}

		/// <summary>
		/// Restores only when the restored list is the attached one again and the handle is the
		/// tuple built above; SetBindingList disposes the binding list in use if it differs from
		/// the saved one.
		/// </summary>
		public void ListRestored(ListDefinition list, object restoreHandle)
		{
			if (list == GetStringListObject() && restoreHandle is Tuple<object, ChangeoverBindingList> { Item1: var savedValues, Item2: var savedBindingList })
			{
				values.Restore(savedValues);
				SetBindingList(savedBindingList);
			}
		}

		/// <summary>
		/// Removing a single item uses the same whole-matrix snapshot as removing the list.
		/// </summary>
		public object RestoreHandleForListItemRemoving(ListDefinition list, TableRow row)
		{
			return RestoreHandleForListRemoving(list);
		}

		public void ListItemRestored(ListDefinition list, int index, TableRow row, object restoreHandle)
		{
			ListRestored(list, restoreHandle);
		}

		/// <summary>
		/// Always writes the name and description. The list name is written only when non-empty and
		/// the time unit only when not 0. Then one Changeover entry is written for every ordered
		/// pair of labels, a label with itself included. Example: two labels write four entries: 0
		/// to 0, 0 to 1, 1 to 0 and 1 to 1.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(ElementName);
			XmlHelper.a(writer, "Name", Name);
			XmlHelper.B(writer, "Description", Description);
			if (!string.IsNullOrEmpty(StringListName))
			{
				XmlHelper.a(writer, "List", StringListName);
			}
			if (GetDurationUnit() != 0)
			{
				XmlHelper.a(writer, "TimeUnits", UnitConverter.A(UnitType.Time, GetDurationUnit()));
			}
			if (GetStringListObject() != null)
			{
				string[] labels = GetStringListObject().bv();
				for (int i = 0; i < labels.Length; i++)
				{
					for (int j = 0; j < labels.Length; j++)
					{
						writer.WriteStartElement("Changeover");
						XmlHelper.a(writer, "From", labels[i]);
						XmlHelper.a(writer, "To", labels[j]);
						// Invariant culture keeps the number format the same on every machine, so
						// ReadXml reads back what was written.
						XmlHelper.a(writer, "Value", values.GetCell(i, j).ToString(CultureInfo.InvariantCulture));
						writer.WriteEndElement();
					}
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Attributes are handled first, so the list is resolved before child entries are matched
		/// to its labels. Entries are matched by label text, not by position.
		/// </summary>
		public void ReadXml(XmlReader reader, LoadContext context)
		{
			string[] rowLabels = null;
			XmlHelper.A(reader, ElementName, (XmlReader attributesReader) =>
			{
				string newName = attributesReader.GetAttribute("Name");
				if (!string.IsNullOrEmpty(newName) && !NameComparer.a(Name, newName))
				{
					// For the load format checked here, the name is made unique within the owner
					// instead of taken as written.
					if (context.d() == LoadContext.ExperimentFormat.DQw && Owner() != null)
					{
						Name = Owner().GetUniqueName(newName, false);
					}
					else
					{
						Name = newName;
					}
				}
				XmlHelper.A(reader, "Description", (string text) => Description = text);
				string listName = attributesReader.GetAttribute("List");
				if (!string.IsNullOrEmpty(listName))
				{
					StringListName = listName;
				}
				string timeUnits = attributesReader.GetAttribute("TimeUnits");
				if (!string.IsNullOrEmpty(timeUnits))
				{
					SetDurationUnit(UnitConverter.A(UnitType.Time, timeUnits, false));
				}
			}, (XmlReader startReader) =>
			{
				// Labels are captured once, after the List attribute has been applied, and reused
				// for every Changeover entry.
				if (GetStringListObject() != null)
				{
					rowLabels = GetStringListObject().bv();
				}
				return null;
			}, (XmlReader childReader) => XmlHelper.A(childReader, "Changeover", (XmlReader changeoverReader) =>
			{
				// A missing From or To attribute maps to index 0. A label not found in the list,
				// or any label when no list is attached, gives -1 and the entry is skipped.
				string from = changeoverReader.GetAttribute("From");
				int fromIndex = 0;
				if (!string.IsNullOrEmpty(from))
				{
					fromIndex = rowLabels != null ? Array.IndexOf(rowLabels, from) : -1;
				}
				string to = changeoverReader.GetAttribute("To");
				int toIndex = 0;
				if (!string.IsNullOrEmpty(to))
				{
					toIndex = rowLabels != null ? Array.IndexOf(rowLabels, to) : -1;
				}
				if (fromIndex >= 0 && toIndex >= 0)
				{
					// Values go straight into the value matrix, bypassing SetCell, so loading does
					// not call the owner's Update once per entry.
					XmlHelper.A(reader, "Value", (double value) => values.SetCell(fromIndex, toIndex, value));
				}
			}, null), null);
		}

		/// <summary>
		/// Returns null unless the reader is on a ChangeoverMatrix element; otherwise the matrix
		/// comes from the owner's CreateLinkEntry and is filled by ReadXml.
		/// </summary>
		public static ChangeoverMatrix2 ReadFrom(XmlReader reader, LoadContext context, FacilityModel owner)
		{
			if (reader.Name == ElementName)
			{
				ChangeoverMatrix2 matrix = owner.CreateLinkEntry();
				matrix.ReadXml(reader, context);
				return matrix;
			}
			return null;
		}

		public string ProjectItemName()
		{
			return Owner().Runtime.Name;
		}

		public string ItemName()
		{
			return Name;
		}

		public string ItemTypeName()
		{
			return GetGridObjectClassName();
		}

		/// <summary>
		/// Each of the three known keys maps to a field name; any other key gives null, as in the
		/// two methods below.
		/// </summary>
		public string GetNameForKey(object key)
		{
			if (key == SearchKeys.DPu)
			{
				return "Name";
			}
			if (key == SearchKeys.DPV)
			{
				return "Description";
			}
			if (key == ListNameKey)
			{
				return "ListName";
			}
			return null;
		}

		public string GetDisplayNameForKey(object key)
		{
			if (key == SearchKeys.DPu)
			{
				return "Name";
			}
			if (key == SearchKeys.DPV)
			{
				return "Description";
			}
			if (key == ListNameKey)
			{
				return "List Name";
			}
			return null;
		}

		public string SearchableValueFor(object key)
		{
			if (key == SearchKeys.DPu)
			{
				return Name;
			}
			if (key == SearchKeys.DPV)
			{
				return Description;
			}
			if (key == ListNameKey)
			{
				return StringListName;
			}
			return null;
		}

		/// <summary>
		/// Name and list name are always submitted; the description only when the matrix belongs to
		/// the runner's own facility model.
		/// </summary>
		public void SubmitToSearch(ISearchSink sink, ExperimentRunner runner)
		{
			sink.SetSearchItem(this, SearchKeys.DPu, runner);
			if (IsOwnedBy(runner.GetFacilityModel()))
			{
				sink.SetSearchItem(this, SearchKeys.DPV, runner);
			}
			sink.SetSearchItem(this, ListNameKey, runner);
		}

		private string GetNameValue()
		{
			return Name;
		}

		private void SetNameValue(string value)
		{
			Name = value;
		}

		private string GetDescriptionValue()
		{
			return Description;
		}

		private void SetDescriptionValue(string value)
		{
			Description = value;
		}

		private string GetDurationUnitText()
		{
			return UnitConverter.A(UnitType.Time, GetDurationUnit());
		}

		private void SetDurationUnitText(string value)
		{
			SetDurationUnit(UnitConverter.A(UnitType.Time, value, false));
		}

		private string[] GetDurationUnitChoices()
		{
			return UnitConverter.A(UnitType.Time, (IUnitFilterHolder)Owner().GetEventHub(), UnitConverter.lxo.eTW);
		}

		/// <summary>
		/// Casts between the enum and the stored integer code with no check, so any integer
		/// round-trips.
		/// </summary>
		public GalteZa.TimeUnit DurationTimeUnit
		{
			get
			{
				return (GalteZa.TimeUnit)GetDurationUnit();
			}
			set
			{
				SetDurationUnit((int)value);
			}
		}

		/// <summary>
		/// The setter requires a string list and then assigns by name, so attaching goes through
		/// the StringListName re-resolve and may clear the cells.
		/// </summary>
		public GalteZa.INamedList StringList
		{
			get
			{
				return GetStringListObject();
			}
			set
			{
				ListDefinition list = value as ListDefinition;
				if (list.ListType != ListType.String)
				{
					throw new InvalidOperationException("Specified INamedList must be a string list");
				}
				StringListName = list.Name;
			}
		}

		/// <summary>
		/// The list check runs before the null checks. A label that matches no item gives -1 from
		/// FindIndices, which SetValueChecked rejects with ArgumentOutOfRangeException.
		/// </summary>
		public void SetValue(string from, string to, double value)
		{
			EnsureStringList();
			if (from == null)
			{
				throw new ArgumentNullException("from");
			}
			if (to == null)
			{
				throw new ArgumentNullException("to");
			}
			FindIndices(from, to, out var fromIndex, out var toIndex);
			SetValueChecked(fromIndex, toIndex, value);
		}

		public void SetValue(int from, int to, double value)
		{
			EnsureStringList();
			SetValueChecked(from, to, value);
		}

		/// <summary>
		/// Bounds are checked against the list size. The write goes through the binding-list row,
		/// so grid listeners get PropertyChanged and SetCell calls the owner's Update.
		/// </summary>
		private void SetValueChecked(int from, int to, double value)
		{
			int count = GetStringListObject().bW().HXN.Count;
			if (from < 0 || from >= count)
			{
				throw new ArgumentOutOfRangeException("from");
			}
			if (to < 0 || to >= count)
			{
				throw new ArgumentOutOfRangeException("to");
			}
			(GetBindingList() as ChangeoverBindingList)[from].SetColumnValue(to, value);
		}

		public double GetValue(string from, string to)
		{
			EnsureStringList();
			if (from == null)
			{
				throw new ArgumentNullException("from");
			}
			if (to == null)
			{
				throw new ArgumentNullException("to");
			}
			FindIndices(from, to, out var fromIndex, out var toIndex);
			return GetValueChecked(fromIndex, toIndex);
		}

		public double GetValue(int from, int to)
		{
			EnsureStringList();
			return GetValueChecked(from, to);
		}

		/// <summary>
		/// Returns the raw stored value through PeekCell, without the duration-unit conversion that
		/// ReadCellChecked applies.
		/// </summary>
		private double GetValueChecked(int from, int to)
		{
			int count = GetStringListObject().bW().HXN.Count;
			if (from < 0 || from >= count)
			{
				throw new ArgumentOutOfRangeException("from");
			}
			if (to < 0 || to >= count)
			{
				throw new ArgumentOutOfRangeException("to");
			}
			return PeekCell(from, to);
		}

		private void EnsureStringList()
		{
			if (GetStringListObject() == null)
			{
				throw new InvalidOperationException("StringList must be specified");
			}
		}

		/// <summary>
		/// Scans all labels and keeps the last match for each under NameComparer.a, so with labels
		/// {"A", "B", "A"} the label "A" gives 2, whereas ReadXml's Array.IndexOf gives 0;
		/// unmatched labels stay -1.
		/// </summary>
		private void FindIndices(string from, string to, out int fromIndex, out int toIndex)
		{
			string[] labels = GetStringListObject().bv();
			fromIndex = -1;
			toIndex = -1;
			for (int i = 0; i < labels.Length; i++)
			{
				if (NameComparer.a(labels[i], from))
				{
					fromIndex = i;
				}
				if (NameComparer.a(labels[i], to))
				{
					toIndex = i;
				}
			}
		}
	}
}

namespace App.Elements
{
	internal partial class ChangeoverMatrixReference
	{
		/// <summary>
		/// The changeover matrix the value names while a model runs: the property's value as an
		/// object, taken as the matrix it names, as a day pattern property gives its day pattern
		/// (ResourceValueColumn.GetDayPattern); null when it names none.
		/// </summary>
		public ValueProviders.ChangeoverMatrix2 GetMatrix(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace objectRunSpace, int index)
		{
			// The as cast gives null, not an exception, when the value is of any other type.
			return base.A(context, objectRunSpace, index) as ValueProviders.ChangeoverMatrix2;
		}
	}
}
