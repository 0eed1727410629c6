using App.Model;
using GalteZa.Extensions;

namespace Targets
{
    /// <summary>A text setting that an add-in declares.</summary>
    internal class TextProperty : PropertyDefinition, IStringAddInProperty
    {
        public TextProperty(string name) : base(name)
        {
        }

        /// <summary>Whether the text is edited over several lines.</summary>
        public bool IsMultiLine { get; set; }

        string IAddInProperty.DefaultValue
        {
            get => DefaultString;
            set => DefaultString = value;
        }
    }
}
