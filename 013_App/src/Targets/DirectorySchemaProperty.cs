using App.Model;

namespace Targets
{
    /// <summary>A setting naming a folder: the grid browses from the folder it names now.</summary>
    internal class DirectorySchemaProperty : PropertyDefinition
    {
        public DirectorySchemaProperty(string name) : base(name)
        {
        }
    }
}
