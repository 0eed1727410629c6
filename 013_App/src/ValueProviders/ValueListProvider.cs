/*
 * Lists the changeover matrix names under a facility model for a list-valued property. A null
 * model yields null.
 */
namespace ValueProviders;

using System.Collections.Generic;
using App.Expressions2;
using App.Facility;

class ValueListProvider : IValueSource
{
    private readonly string _blankValue;

    public ValueListProvider(string blankValue)
    {
        _blankValue = blankValue;
    }

    public string[] GetValuesUnder(FacilityModel node)
    {
        if (node == null)
            return null;
        var values = new List<string>();
        foreach (ChangeoverMatrix2 child in node.GetChangeoverMatrices())
            values.Add(child.Name);

        // Names are sorted first, and the blank value is inserted afterwards so it always stays at
        // index 0.
        values.Sort();

        if (_blankValue != null)
            values.Insert(0, _blankValue);

        return values.ToArray();
    }
}
