/*
 * Maps a reference name to a FacilityModel definition, and a definition back to its name.
 */
namespace App.EnumCache
{
    internal interface ILibraryLookup
    {
         App.Processing.FacilityModel GetDefinitionByName(string pReferenceName);
         string GetReferenceNameForDefinition(App.Processing.FacilityModel pDefinition);
    }
}
