using App.Model;
using GalteZa.Extensions;

namespace Targets
{
    /// <summary>A text setting that an add-in declares.</summary>
    internal class StringSchemaProperty : PropertyDefinition, IStringAddInProperty
    {
        public StringSchemaProperty(string name) : base(name)
        {
        }

        string IAddInProperty.DefaultValue
        {
            get => DefaultString;
            set => DefaultString = value;
        }
    }
}
