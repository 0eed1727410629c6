/*
 * Exposes a rule property whose definition is a ReplenishmentPolicyFactory, building a policy from
 * the property's group and reporting the factory's identifier.
 */
namespace App.Inventory {
    using System;
    using global::App.Experimentation;
    using global::App.Tables;

    internal class ReplenishmentPolicyAdapter : global::App.Tables.RulePropertyBase {
        internal ReplenishmentPolicyAdapter(global::App.Experimentation.ReplenishmentPolicyFactory aa, string ab) : base(aa, ab) {
        }

        public GalteZa.Extensions.IReplenishmentPolicy GetPolicy() {
            // Definition must be a ReplenishmentPolicyFactory; otherwise the as-cast yields null
            // and the call throws NullReferenceException.
            GalteZa.Extensions.IReplenishmentPolicy bE1 = (base.definition as global::App.Experimentation.ReplenishmentPolicyFactory).CreatePolicy2(this.propertyGroup);
            return bE1;
        }

        [System.Runtime.CompilerServices.SpecialName()]
        public global::System.Guid GetIdentifier() {
            // The identifier comes from the factory alone, ignoring propertyGroup.
            return (base.definition as global::App.Experimentation.ReplenishmentPolicyFactory).GetUniqueId();
        }

    }
}
