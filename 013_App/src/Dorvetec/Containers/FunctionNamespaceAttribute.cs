/*
 * Attribute naming a function namespace, with an optional description and an auto-complete choice
 * icon index, each passed straight to the base attribute; its localized descriptions come from the
 * ResourceStrings resource manager, cached in the same lazy way as ElementFunctionAttribute's.
 */
namespace Dorvetec.Containers;

using global::AddInContexts;
using global::System.Reflection;
using global::System.Resources;

#nullable disable

[Obfuscation(Exclude = true)]
internal class FunctionNamespaceAttribute : FunctionNamespaceAttributeBase
{
    /// <summary>
    /// One field for all instances, separate from ElementFunctionAttribute's own cache.
    /// </summary>
    private static ResourceManager _localizedDescriptionResourceManager;

    public FunctionNamespaceAttribute(string name) : base(name)
    {
    }

    public FunctionNamespaceAttribute(string name, string description) : base(name, description)
    {
    }

    /// <summary>
    /// Gives an icon index without a description.
    /// </summary>
    public FunctionNamespaceAttribute(string name, int autoCompleteChoiceIconIndex) : base(name, autoCompleteChoiceIconIndex)
    {
    }

    public FunctionNamespaceAttribute(string name, string description, int autoCompleteChoiceIconIndex) : base(name, description, autoCompleteChoiceIconIndex)
    {
    }

    public override ResourceManager LocalizedDescriptionResourceManager
    {
        get
        {
            if (_localizedDescriptionResourceManager == null)
            {
                _localizedDescriptionResourceManager = ResourceStrings.ResourceManager;
            }
            return _localizedDescriptionResourceManager;
        }
    }
}
