using System;
using System.Drawing;
using Dorvetec;
using Libraries;

namespace Commands
{
	/// <summary>
	/// The grid control that shows an object's properties. The controller builds it row by row:
	/// each category and property added gives back a handle, and later calls name the row by it.
	/// </summary>
	internal interface IPropertyGrid
	{
		/// <summary>
		/// The controller that supplies the rows and takes the edits made in the grid.
		/// </summary>
		App.ResourceLogs.IPropertySource PropertySource { set; }

		/// <summary>
		/// Ends the edit still open in a cell, so its value is taken before the rows change.
		/// </summary>
		void CommitPendingEdit();

		void Clear();

		/// <summary>
		/// The rows' expansion and scroll state, to be handed back to EndUpdate.
		/// </summary>
		object GetStates();

		void BeginUpdate();

		void EndUpdate(object states);

		object AddCategory(string name, string description, object parentHandle, bool expanded);

		object AddProperty(string name, string description, object parentHandle, Type valueType, object editor, object initialValue,
			PropertyGridFeel feel, bool readOnly, bool expanded, bool? isDefault);

		void RemoveProperty(object handle);

		void UpdateProperty(object handle, object value);

		void SelectProperty(object handle, bool focus);

		void SetPresentation(object handle, bool visible, bool enabled, bool expanded, bool hasError, int imageIndex, Color color);
	}
}
