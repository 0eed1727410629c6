/*
 * Data connector direction: Importer is 1 and Exporter 2, so a default value of 0 names neither.
 */
namespace BrideLin.Enum
{
    public enum EnumDataConnectorTypes
    {
        Importer = 1,
        Exporter
    }
}
