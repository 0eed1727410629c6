using App.Facility;

namespace AgentStatistics
{
	/// <summary>
	/// Asks its lookups in order; the first that knows a name (or a definition) answers, so an
	/// earlier lookup wins on a clash. A null lookup in the list is passed over.
	/// </summary>
	class CompositeDefinitionLookup : IDefinitionLookup
	{
		private readonly IDefinitionLookup[] lookups;

		public CompositeDefinitionLookup(IDefinitionLookup[] lookups)
		{
			this.lookups = lookups;
		}

		public FacilityModel GetDefinitionByName(string name)
		{
			foreach (IDefinitionLookup lookup in lookups)
			{
				FacilityModel definition = lookup?.GetDefinitionByName(name);
				if (definition != null)
				{
					return definition;
				}
			}
			return null;
		}

		public string GetReferenceNameForDefinition(FacilityModel definition)
		{
			foreach (IDefinitionLookup lookup in lookups)
			{
				string name = lookup?.GetReferenceNameForDefinition(definition);
				if (name != null)
				{
					return name;
				}
			}
			return null;
		}
	}
}
