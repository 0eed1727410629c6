namespace GalteZa.Extensions
{
	/// <summary>
	/// The context a travel steering behavior is created in.
	/// </summary>
	public interface ITravelSteeringBehaviorCreationContext
	{
	}
}
