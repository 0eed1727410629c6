namespace GalteZa.Extensions
{
	/// <summary>
	/// Where a design add-in is placed in the menus and ribbon.
	/// </summary>
	public interface IDesignAddInGuiDetails
	{
		/// <summary>The menu category.</summary>
		string CategoryName { get; }
		/// <summary>The ribbon tab.</summary>
		string TabName { get; }
		/// <summary>The group on the ribbon tab.</summary>
		string GroupName { get; }
	}
}
