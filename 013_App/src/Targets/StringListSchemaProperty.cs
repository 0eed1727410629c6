using System.Linq;
using App.Model;
using GalteZa;
using GalteZa.Extensions;

namespace Targets
{
    /// <summary>A setting whose value is a list of strings kept as XML text.</summary>
    internal class StringListSchemaProperty : PropertyDefinition
    {
        public StringListSchemaProperty(string name) : base(name)
        {
        }

        /// <summary>The XML text the setting holds among the given values; null when it has none.</summary>
        public string GetXml(INamedDorvetecCollection<IAddInPropertyValue> properties, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache cache)
        {
            return properties?.FirstOrDefault(value => value != null && value.Name == Name)?.Value?.ToString();
        }

        public string A(INamedDorvetecCollection<IAddInPropertyValue> properties, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache cache)
        {
            return GetXml(properties, hierarchicalProperties, cache);
        }
    }
}
