/*
 * Repeat group definition exposing its nested property definitions and its default tuples for a
 * given definitions context.
 */
namespace GalteZa
{
	public interface IRepeatGroupPropertyDefinition : IPropertyDefinition
	{
		IPropertyDefinitions PropertyDefinitions { get; }
    IRepeatGroupDefaultTuples GetDefaultTuples(IPropertyDefinitions context);
	}
}
