namespace App.Model2
{
	/// <summary>
	/// One vector carries both position and orientation. The result type is optional, so it may
	/// hold no lines.
	/// </summary>
	internal interface IConstructionLinesResolver
	{
		// Get information about construction lines for the given position.
		OptionalVectorPair GetConstructionLinesFor(AldaLix.Vector3 positionAndOrientation, IConstructionHost query);
	}
}
