/*
 * Selection rule reference definition that supplies dynamic property defaults for a given
 * definitions context.
 */
namespace GalteZa
{
	public interface ISelectionRuleReferencePropertyDefinition : IPropertyDefinition
	{
    IUserRuleDynamicPropertyDefaultValues GetDynamicPropertyDefaultValues(IPropertyDefinitions context);
	}
}
