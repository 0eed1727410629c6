using App.Facility;
using Csv;

namespace AgentStatistics
{
	/// <summary>
	/// Names one definition only: its own name maps to it and it maps to its name; any other
	/// name or definition is unknown here (null).
	/// </summary>
	class SingleDefinitionLookup : IDefinitionLookup
	{
		private readonly FacilityModel definition;

		public SingleDefinitionLookup(FacilityModel definition)
		{
			this.definition = definition;
		}

		public FacilityModel GetDefinitionByName(string name)
		{
			return definition != null && NameComparer.AreEqual(definition.Name, name) ? definition : null;
		}

		public string GetReferenceNameForDefinition(FacilityModel definition)
		{
			return definition != null && definition == this.definition ? definition.Name : null;
		}
	}
}
