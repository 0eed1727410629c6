using PropertyGrid;

namespace Commands
{
	/// <summary>
	/// A dialog that edits one object in a property grid.
	/// </summary>
	internal interface IPropertyEditorHost
	{
		IPropertyGrid PropertyEditor { get; }
		/// <summary>
		/// Shows the dialog under the title and returns once it is closed.
		/// </summary>
		void DoModalEdit(string title);
	}
}
