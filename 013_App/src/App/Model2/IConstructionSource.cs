namespace App.Model2
{
	/// <summary>
	/// Reports whether construction lines apply and creates a resolver for them.
	/// </summary>
	internal interface IConstructionSource 
	{
		// Flag that indicates whether construction lines should be used.
		bool ShouldUseConstructionLines { get; }

		// Create a provider.	
		IConstructionLinesResolver CreateProvider();
	}
}
