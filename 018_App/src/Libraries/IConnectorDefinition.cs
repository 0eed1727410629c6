/*
 * Describes a file connector by name, description, Guid and icon bytes; DefineSchema fills a
 * property schema source, and CreateInstance builds an IFileStore from supplied property values.
 */
using System;

namespace Libraries
{
    public interface IConnectorDefinition
    {
        string Name { get; }

        string Description { get; }

        Guid UniqueID { get; }

        byte[] IconBytes { get; }

        void DefineSchema(IPropertySchemaSource pProperties);

        IFileStore CreateInstance(IPropertySource pPropertyValues);
    }
}
