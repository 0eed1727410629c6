/*
 * Replenishment policy reference definition that supplies dynamic property defaults for a given
 * definitions context.
 */
namespace GalteZa
{
  public interface IReplenishmentPolicyReferencePropertyDefinition : IPropertyDefinition
	{
    IUserRuleDynamicPropertyDefaultValues GetDynamicPropertyDefaultValues(IPropertyDefinitions context);
	}
}
