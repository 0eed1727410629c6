/*
 * Two-way lookup between a definition name and its FacilityModel.
 */
using App.Facility;

namespace AgentStatistics
{
	interface IDefinitionLookup
	{
		FacilityModel GetDefinitionByName(string name);
		string GetReferenceNameForDefinition(FacilityModel definition);
	}
}
