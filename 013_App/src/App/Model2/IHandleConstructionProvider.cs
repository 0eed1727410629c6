namespace App.Model2
{
	/// <summary>
	/// Supplies a construction-line resolver used when handles are moved.
	/// </summary>
	internal interface IHandleConstructionProvider
	{
		// Query interface for creating possible constraints in resulting position.
		IConstructionLinesResolver CreateProviderForHandles();
	}
}
