namespace App.ModelHelper
{
	/// <summary>
	/// A definition that a scene builds for its display objects (a geometry definition from a
	/// geometry source) and hands to a definition host, which shows it.
	/// </summary>
	internal abstract class DefinitionBase
	{
	}
}
