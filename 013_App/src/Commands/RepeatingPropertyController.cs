using System;
using App.Caching;
using App.Model;
using PropertyGrid;

namespace Commands
{
	/// <summary>
	/// Drives the editor of one repeating property (a collection of property rows): the list of
	/// rows, the row shown in the editor's property grid, and creating, deleting and moving rows.
	/// The project controller keeps one per collection and reopens or activates it.
	/// </summary>
	internal class RepeatingPropertyController : IRowEditor
	{
		private readonly ProjectController controller;
		private readonly IObjectCollection collection;
		private readonly PropertyGridController rowProperties;
		private IEditorHost editor;
		private int currentRow = -1;

		public RepeatingPropertyController(ProjectController controller, IObjectCollection collection)
		{
			this.controller = controller;
			this.collection = collection;
			rowProperties = new PropertyGridController(controller, false);
		}

		/// <summary>
		/// Opens the editor. With a callback it stays open beside the main window and the
		/// callback runs once it closes; without one it is shown as a dialog.
		/// </summary>
		public void Show(Action<bool> onClosed)
		{
			if (editor == null)
			{
				editor = controller.CreateRepeatingPropertyEditor(this);
				rowProperties.AttachPropertyGrid(editor.PropertyEditor);
				editor.PropertyEditor.PropertySource = rowProperties;
				collection.RowInserted += OnRowInserted;
				collection.RowRemoved += OnRowRemoved;
				collection.RowsSwapped += OnRowsSwapped;
				collection.CollectionNameChanged += OnCollectionNameChanged;
				collection.Deleted += OnCollectionDeleted;
			}
			Refresh();
			SetCurrentRow(collection.Count > 0 ? Math.Max(0, Math.Min(currentRow, collection.Count - 1)) : -1);
			if (onClosed == null)
			{
				// Shown as a dialog: the call returns once the editor is closed.
				editor.Edit(Title, null);
				OnEditorClosed();
			}
			else
			{
				editor.Edit(Title, () =>
				{
					OnEditorClosed();
					onClosed(true);
				});
			}
		}

		/// <summary>
		/// Brings the open editor to the front.
		/// </summary>
		public void Activate()
		{
			editor?.FocusEditor();
		}

		/// <summary>
		/// Shows the collection's rows again, and the current row's properties.
		/// </summary>
		public void Refresh()
		{
			if (editor == null)
			{
				return;
			}
			editor.SetRowCount(collection.Count);
			editor.RedrawCurrentRow();
			rowProperties.Refresh();
		}

		public bool CanCreateRow()
		{
			return collection.CanAdd;
		}

		public bool CanDeleteCurrentRow()
		{
			return collection.CanRemove && IsRow(currentRow);
		}

		public bool CanRaiseCurrentRow()
		{
			return IsRow(currentRow) && currentRow > 0;
		}

		public bool CanLowerCurrentRow()
		{
			return IsRow(currentRow) && currentRow < collection.Count - 1;
		}

		/// <summary>
		/// The text of a row in the list (the collection's name format filled with the row's
		/// number, counted from 1) and whether it is the row being edited.
		/// </summary>
		public void GetDisplayInfoForRow(int row, out string displayString, out bool isCurrent)
		{
			displayString = string.Format(collection.CollectionNameFormat, row + 1);
			isCurrent = row == currentRow;
		}

		/// <summary>
		/// The editor's title: the collection's name format with no row number.
		/// </summary>
		private string Title => string.Format(collection.CollectionNameFormat, string.Empty).Trim();

		/// <summary>
		/// Adds a row at the end and makes it the current one.
		/// </summary>
		public void CreateRow()
		{
			if (!CanCreateRow())
			{
				return;
			}
			collection.AddNew();
			SetCurrentRow(collection.Count - 1);
		}

		public void DeleteCurrentRow()
		{
			if (!CanDeleteCurrentRow())
			{
				return;
			}
			collection.Remove(collection[currentRow], null);
		}

		public void RaiseCurrentRow()
		{
			if (!CanRaiseCurrentRow())
			{
				return;
			}
			collection.Swap(currentRow, currentRow - 1);
		}

		public void LowerCurrentRow()
		{
			if (!CanLowerCurrentRow())
			{
				return;
			}
			collection.Swap(currentRow, currentRow + 1);
		}

		/// <summary>
		/// Makes the row at the index the one shown in the property grid.
		/// </summary>
		public void set_CurrentRow(int row)
		{
			SetCurrentRow(row);
		}

		private void SetCurrentRow(int row)
		{
			currentRow = IsRow(row) ? row : -1;
			IGridObject rowObject = currentRow >= 0 ? collection[currentRow] : null;
			rowProperties.SetCurrentObject(rowObject, (PropertyGridContext)controller.ActiveRun?.GetModel(), true, false);
			if (editor != null)
			{
				editor.SelectedRowIndex = currentRow;
				editor.RedrawCurrentRow();
			}
		}

		private bool IsRow(int row)
		{
			return row >= 0 && row < collection.Count;
		}

		private void OnRowInserted(object sender, RowInsertedArgs e)
		{
			Refresh();
			SetCurrentRow(e.Index);
		}

		private void OnRowRemoved(object sender, RowRemovedArgs e)
		{
			Refresh();
			SetCurrentRow(Math.Min(currentRow, collection.Count - 1));
		}

		/// <summary>
		/// A swap that moves the current row keeps it current at its new place.
		/// </summary>
		private void OnRowsSwapped(object sender, RowsSwappedArgs e)
		{
			Refresh();
			if (currentRow == e.First)
			{
				SetCurrentRow(e.Second);
			}
			else if (currentRow == e.Second)
			{
				SetCurrentRow(e.First);
			}
		}

		private void OnCollectionNameChanged(object sender, EventArgs e)
		{
			editor?.SetTitle(Title);
		}

		/// <summary>
		/// The rows are gone with their owner, so the editor closes.
		/// </summary>
		private void OnCollectionDeleted(object sender, EventArgs e)
		{
			editor?.CloseEditor();
		}

		private void OnEditorClosed()
		{
			editor = null;
			collection.RowInserted -= OnRowInserted;
			collection.RowRemoved -= OnRowRemoved;
			collection.RowsSwapped -= OnRowsSwapped;
			collection.CollectionNameChanged -= OnCollectionNameChanged;
			collection.Deleted -= OnCollectionDeleted;
		}
	}
}
