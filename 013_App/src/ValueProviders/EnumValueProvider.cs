/*
 * Exposes one enum definition as a value source; GetValuesUnder ignores the facility model and
 * returns the definition's CD() result.
 */
#pragma warning disable 0028
#nullable disable
namespace ValueProviders
{
internal class EnumValueProvider: global::App.Expressions2.IValueSource
{
private global::App.Storage.EnumPropertyDefinition enumDefinition;
public EnumValueProvider(global::App.Storage.EnumPropertyDefinition aa)
{
enumDefinition= aa;
}
public string[] GetValuesUnder(global::App.Facility.FacilityModel aa)
{
return enumDefinition.CD();
}
}
}
