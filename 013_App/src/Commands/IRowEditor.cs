namespace Commands
{
	/// <summary>
	/// The rows of one repeating property as its editor sees them: each row's text, the row being
	/// edited, and creating, deleting and moving rows.
	/// </summary>
	internal interface IRowEditor
	{
		bool CanCreateRow();
		bool CanDeleteCurrentRow();
		bool CanRaiseCurrentRow();
		bool CanLowerCurrentRow();
		void GetDisplayInfoForRow(int row, out string displayString, out bool isCurrent);
		void CreateRow();
		void DeleteCurrentRow();
		void RaiseCurrentRow();
		void LowerCurrentRow();
		void set_CurrentRow(int row);
	}
}
