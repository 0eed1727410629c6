/*
 * Base for model elements: it holds the owning model, name, scope, description and group, which
 * derived types read through protected fields; the constructor sets all five once.
 */
namespace Engine
{
	using App.Facility;

	internal class ElementBase
	{
		protected FacilityModel owner;
		protected string name;
		protected Dorvetec.DorvetecEnums.ElementScope scope;
		protected string description;
		protected string group;

		internal ElementBase( FacilityModel owner, string name, Dorvetec.DorvetecEnums.ElementScope scope, string description, string group )
		{
			this.owner = owner;
			this.name = name;
			this.scope = scope;
			this.description = description;
			this.group = group;
		}
	}
}
