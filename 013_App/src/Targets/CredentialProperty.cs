using App.Model;
using GalteZa.Extensions;

namespace Targets
{
    /// <summary>A setting that holds a secret (a password or key) for an add-in.</summary>
    internal class CredentialProperty : PropertyDefinition, ICredentialAddInProperty
    {
        public CredentialProperty(string name) : base(name)
        {
        }

        string IAddInProperty.DefaultValue
        {
            get => DefaultString;
            set => DefaultString = value;
        }
    }
}
