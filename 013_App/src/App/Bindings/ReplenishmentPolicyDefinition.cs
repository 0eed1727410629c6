/*
 * Declares a grid property whose value picks a replenishment policy by name, shown as a list with
 * "None" as its empty choice. Each table row gets its own instance object, and both the choice
 * list and name lookups go through the current DynamicRoot.
 */
using Dorvetec.Containers;
using GalteZa;
using System.Collections.Generic;
using App.Facility;
using App.Experimentation;
using App.Tables;
using App.Expressions2;
using App.Model;
using Dorvetec;

namespace App.Bindings
{
    [PropertyDefinitionName("ReplenishmentPolicyProperty")]
    internal class ReplenishmentPolicyDefinition : GridPropertyDefinitionBase<ReplenishmentPolicyFactory>, IReplenishmentPolicyReferencePropertyDefinition
    {
        public ReplenishmentPolicyDefinition(string name) : base(name)
        {
            NullString = "None";
            // The default text reuses the null text, so an unset property shows the same "None" as
            // a cleared one.
            DefaultString = NullString;
            DataFormat = Dorvetec.DataFormat.List;
        }

        public override PropertyInstance CreateInstance(TableRow root)
        {
            return new ReplenishmentPolicyInstance(this, root);
        }

        public override string GetGridObjectClassName()
        {
            return AddInContexts.ResourceStrings.ReplenishmentPolicyClassName();
        }

        public override string GetGridObjectDescription()
        {
            return AddInContexts.ResourceStrings.ReplenishmentPolicyDescription();
        }

        internal override IValueSource ValueProvider
        {
            // A new provider is built on every read, so it always uses the NullString and
            // DynamicRoot current at that moment.
            get { return new PolicyValueProvider(NullString, DynamicRoot); }
        }

        internal override ReplenishmentPolicyFactory FindByName(string name)
        {
            return ReplenishmentPolicyFactory.FindByName(name, DynamicRoot);
        }
    }
}
