using System;

namespace App.FileTransport
{
    internal class SelectionRuleElement : Rules.GridRuleBase
    {
        internal SelectionRuleElement(Domain.ISelectionRuleProvider provider, string name)
            : base(provider, name)
        {
        }

        public GalteZa.Extensions.ISelectionRule GetOwner()
        {
            // The 'as' cast yields null for a non-ISelectionRuleProvider, so this call then throws
            // NullReferenceException.
            return (this.Cou as Domain.ISelectionRuleProvider).a(this.Cov);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public new System.Guid ElementId()
        {
            return (this.Cou as Domain.ISelectionRuleProvider).at();
        }
    }
}
