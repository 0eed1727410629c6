/*
 * Supplies the lookup values "False" and "True" in that fixed order, whatever facility model is
 * passed.
 */
namespace App.Providers;

internal class BooleanValueProvider : App.Utilities.ILookupValueProvider
{
private readonly Properties.BooleanPropertyDefinition definition;

public BooleanValueProvider(Properties.BooleanPropertyDefinition v)
{
this.definition = v;
}

public string[] GetValuesUnder(App.Processing.FacilityModel v)
{
return new string[] { "False", "True" };
}
}
