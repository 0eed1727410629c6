/*
 * State reference definition that supplies per-dimension default indices for a given definitions
 * context.
 */
namespace GalteZa
{
	public interface IStateReferencePropertyDefinition : IPropertyDefinition
	{
    IStatePropertyDefaultIndices GetIndexDefaultValues(IPropertyDefinitions context);
	}
}
