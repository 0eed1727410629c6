/*
 * Subclasses ElementRunSpace without adding any members, so it behaves exactly like its base.
 */
namespace App.Storage
{
	using App.Elements;
	using App.Facility;
	using AddInRegistry;

	class TaskSequenceRunSpace : global::App.Elements.ElementRunSpace
	{
		/// <summary>
		/// Passes all three arguments unchanged to the ElementRunSpace constructor.
		/// </summary>
		public TaskSequenceRunSpace(ObjectRunSpace owner, SimulationRun run, Element element)
			: base(owner, run, element)
		{
		}
	}
}
