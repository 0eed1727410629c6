/*
 * String configuration values read and set by data connector name.
 */
namespace GalteZa
{
    public interface IDataConnectorConfigurationValues
    {
        string this[string dataConnectorName] { get; set; }
    }
}
