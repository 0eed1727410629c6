/*
 * Attribute that names a function and its argument names, with an optional description, all
 * forwarded unchanged to the base attribute; descriptions are localized through the
 * ResourceStrings resource manager.
 */
namespace Dorvetec.Containers;

using global::AddInContexts;
using global::System.Reflection;
using global::System.Resources;

#nullable disable

[Obfuscation(Exclude = true)]
internal class ElementFunctionAttribute : ElementFunctionAttributeBase
{
    /// <summary>
    /// Shared by every instance of this attribute and filled lazily on the first read of the
    /// property.
    /// </summary>
    private static ResourceManager _localizedDescriptionResourceManager;

    // ElementFunctionAttribute
    public ElementFunctionAttribute(string name) : base(name)
    {
    }



    // ElementFunctionAttribute: a function of one argument, as each of its users names it
    public ElementFunctionAttribute(string name, string argument) : base(name, new[] { argument })
    {
    }



    // ElementFunctionAttribute
    public ElementFunctionAttribute(string name, string[] args) : base(name, args)
    {
    }



    // ElementFunctionAttribute
    public ElementFunctionAttribute(string name, string[] args, string description) : base(name, args, description)
    {
    }



    // LocalizedDescriptionResourceManager
    public override ResourceManager LocalizedDescriptionResourceManager
    {
        get
        {
            // The first read caches ResourceStrings.ResourceManager; later reads return the cached
            // value without touching ResourceStrings again.
            if (_localizedDescriptionResourceManager == null)
            {
                _localizedDescriptionResourceManager = ResourceStrings.ResourceManager;
            }
            return _localizedDescriptionResourceManager;
        }
    }
}
