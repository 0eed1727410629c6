namespace Parsing;
/// <summary>
/// Need to maintain our own display name, as we just know by index now.
/// </summary>
internal class EditableDisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
{
	/// <summary>
	/// The base class keeps DisplayNameValue protected; this subclass exposes it so the cell label
	/// can be renamed later.
	/// </summary>
	public EditableDisplayNameAttribute(string displayName) : base(displayName) {}
	public void SetDisplayName(string displayName)
	{
		DisplayNameValue = displayName;
	}
}
