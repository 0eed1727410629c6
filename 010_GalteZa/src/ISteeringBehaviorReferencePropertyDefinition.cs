/*
 * Steering behavior reference definition that supplies dynamic property defaults for a given
 * definitions context.
 */
namespace GalteZa
{
  public interface ISteeringBehaviorReferencePropertyDefinition : IPropertyDefinition
	{
    IUserRuleDynamicPropertyDefaultValues GetDynamicPropertyDefaultValues(IPropertyDefinitions context);
	}
}
