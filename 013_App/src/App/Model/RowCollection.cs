using System.ComponentModel;

namespace App.Model
{
	/// <summary>
	/// The rows of a table or of a repeat group, in order. Bound views and grids follow its
	/// ListChanged events; AddNew, Insert and RemoveAt change the rows.
	/// </summary>
	internal class RowCollection : BindingList<TableRow>
	{
	}
}
