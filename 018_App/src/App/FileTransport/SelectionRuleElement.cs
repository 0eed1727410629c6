/*
 * Wraps a rule property whose definition is a SelectionRuleType, and exposes that type's rule,
 * built from this property's own property group, along with the type's unique id.
 */
using System;

namespace App.Inventory
{
    internal class ReferencedItem : global::App.Tables.RulePropertyBase
    {
        internal ReferencedItem(global::App.Experimentation.SelectionRuleType provider, string name)
            : base(provider, name)
        {
        }

        public GalteZa.Extensions.ISelectionRule GetSelectionRule()
        {
            // The 'as' cast yields null for a non-SelectionRuleType, so this call then throws
            // NullReferenceException.
            return (this.definition as global::App.Experimentation.SelectionRuleType).CreateRule2(this.propertyGroup);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public System.Guid GetIdentifier()
        {
            // This uses the same cast as GetSelectionRule, so a definition of any other type fails
            // here too.
            return (this.definition as global::App.Experimentation.SelectionRuleType).UniqueId;
        }
    }
}
