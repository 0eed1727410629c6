/*
 * Builds a property choice list of node class names. It gathers every NodeObject definition name
 * from the model's registry and runtime library, each once, plus the names of the model's node
 * class properties, then sorts them alphabetically and places the optional null string first.
 */
namespace ValueProviders;

using System.Collections.Generic;

using App.Containers;
using App.Expressions2;
using App.Facility;
using App.Properties;

internal class NodeClassValueProvider(string nullString) : IValueSource
{
    private string _nullString = nullString;

    public string[] GetValuesUnder(FacilityModel model)
    {
        // A null model yields null rather than an empty array.
        if (model is null) { return null!; }

        var names = new List<string>();
        var registry = model.GetDefinitionRegistry();
        foreach (var reference in registry.AllReferences)
        {
            if (reference.Definition is NodeObject)
            {
                var name = reference.Definition.Name;
                if (!names.Contains(name))
                {
                    names.Add(name);
                }
            }
        }

        var library = model.Runtime!.HWG!.bd();
        foreach (var node in library.ListOfAll<NodeObject>(false, false))
        {
            var name = node.Name;
            if (!names.Contains(name))
            {
                names.Add(name);
            }
        }

        foreach (var property in model.Bw()!)
        {
            if (property is TransferNodeClassProperty nodeClassProperty)
            {
                names.Add(nodeClassProperty.Name);
            }
        }

        // Sorting before the insertion keeps the null string at the front.
        names.Sort();
        if (_nullString != null)
        {
            names.Insert(0, _nullString);
        }
        return [.. names];
    }
}
