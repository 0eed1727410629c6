namespace GalteZa.Extensions
{
	/// <summary>
	/// Why tables are imported: from the user interface, because a parent or child table was updated, with the current options, or before the tables are imported for a run.
	/// </summary>
	public enum TableImportReason
	{
		UI,
		ParentUpdate,
		ChildUpdate,
		ImportWithCurrentOptions,
		BeforeDorvetecTableImports
	}
}
