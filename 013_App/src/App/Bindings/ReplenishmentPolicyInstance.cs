/*
 * Per-row value of the policy reference property: it returns the currently referenced policy and
 * gives the base class each policy's identifier and the attribute name "PolicyGuid" used with it.
 */
using System;
using App.Inventory;
using App.Experimentation;
using App.Tables;
using App.Model;

namespace App.Bindings
{
    class ReplenishmentPolicyInstance : ReferencePropertyBase<ReplenishmentPolicyAdapter, ReplenishmentPolicyFactory, ReplenishmentPolicyDefinition>
    {
        public ReplenishmentPolicyInstance(ReplenishmentPolicyDefinition definition, TableRow root) : base(definition, root)
        {
        }

        public ReplenishmentPolicyAdapter GetPolicy()
        {
            return base.GetCurrentItem();
        }

        protected override Guid GuidOf(ReplenishmentPolicyAdapter data)
        {
            return data.GetIdentifier();
        }

        protected override String RuleGuidAttributeName
        {
            get { return "PolicyGuid"; }
        }
    }
}
