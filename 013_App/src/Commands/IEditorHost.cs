using System;
using PropertyGrid;

namespace Commands
{
	/// <summary>
	/// The window that edits a repeating property: a list of rows beside a property grid showing
	/// the current row.
	/// </summary>
	internal interface IEditorHost
	{
		IPropertyGrid PropertyEditor { get; }
		int SelectedRowIndex { set; }
		/// <summary>
		/// Shows the editor under the title. Without a callback it is modal; with one the callback
		/// runs once the editor closes.
		/// </summary>
		void Edit(string title, Action onEndEdit);
		void SetTitle(string title);
		void FocusEditor();
		void SetRowCount(int rowCount);
		void RedrawCurrentRow();
		void CloseEditor();
	}
}
