using App.Model;

namespace Targets
{
    /// <summary>
    /// A setting that holds a collection of name and value pairs; its key names are the names each
    /// entry of the collection has.
    /// </summary>
    internal class CollectionSchemaProperty : PropertyDefinition
    {
        private readonly string[] keyNames;

        public CollectionSchemaProperty(string name, string[] keyNames) : base(name)
        {
            this.keyNames = keyNames ?? new string[0];
        }

        public string[] GetKeyNames()
        {
            return keyNames;
        }
    }
}
