namespace App.Model2
{
	/// <summary>
	/// Box set from two corners. ClearBox removes it.
	/// </summary>
	internal interface IBoxSelection
	{
		// All in world space.
		void SetBoxExtents(AldaLix.Vector3 min, AldaLix.Vector3 max);

		// Clear box.
		void ClearBox();
	}
}
