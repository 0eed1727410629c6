using System.Collections.Generic;
using App.Model;
using GalteZa.Extensions;
using Targets;

namespace App.Definitions
{
    /// <summary>
    /// The settings an add-in declares (overall, per table, per column, or a connection's): each
    /// Add call appends one definition, and the values stores and grids list them in that order.
    /// </summary>
    internal class AddInPropertySet : IAddInProperties
    {
        private readonly List<PropertyDefinition> definitions = new List<PropertyDefinition>();

        public IEnumerable<PropertyDefinition> GetDefinitions()
        {
            return definitions;
        }

        public IEnumerable<PropertyDefinition> A()
        {
            return GetDefinitions();
        }

        public IStringAddInProperty AddStringProperty(string name)
        {
            return Add(new TextProperty(name));
        }

        public IFileAddInProperty AddFileProperty(string name)
        {
            return Add(new FileSchemaProperty(name));
        }

        public IListAddInProperty AddListProperty(string name, string[] values)
        {
            return Add(new ListSchemaProperty(name, values));
        }

        public ICredentialAddInProperty AddCredentialProperty(string name)
        {
            return Add(new CredentialProperty(name));
        }

        private T Add<T>(T definition) where T : PropertyDefinition
        {
            definitions.Add(definition);
            return definition;
        }
    }
}
