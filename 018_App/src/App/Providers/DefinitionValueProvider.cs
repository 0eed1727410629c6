/*
 * A lookup value provider that ignores the facility model and always returns BX() from the enum
 * property definition it wraps.
 */
namespace App.Providers
{
    using App.Processing;
    using App.Utilities;

    internal class DefinitionValueProvider : ILookupValueProvider
    {
        private EnumPropertyDefinition definition;

        public DefinitionValueProvider(EnumPropertyDefinition definition)
        {
            this.definition = definition;
        }

        public string[] GetValuesUnder(FacilityModel A_0) => 
            this.definition.BX();
    }
}
