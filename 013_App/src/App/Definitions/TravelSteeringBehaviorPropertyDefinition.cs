/*
 * Defines a grid property whose value is a travel steering type chosen from a list. An empty value
 * is shown as "None". Each table row gets its own BehaviorRuleStore instance, and names are
 * resolved through TravelSteeringType.FindByName within the owning project.
 */
using System.Collections.Generic;
using AddInContexts;
using App.Experimentation;
using App.Expressions2;
using App.Facility;
using App.Model;
using Targets;

namespace App.Definitions
{
    [Dorvetec.Containers.PropertyDefinitionName("TravelSteeringBehaviorProperty")]
    internal class TravelSteeringBehaviorPropertyDefinition : GridPropertyDefinitionBase<TravelSteeringType>, GalteZa.ISteeringBehaviorReferencePropertyDefinition, GalteZa.IPropertyDefinition, GalteZa.ISteeringBehaviorReferenceTableColumn
    {
        public TravelSteeringBehaviorPropertyDefinition(string name) : base(name)
        {
            // The null text also serves as the default, so a new cell shows "None" until a
            // steering type is picked.
            NullString = "None";
            DefaultString = NullString;
            DataFormat = Dorvetec.DataFormat.List;
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            // Each row holds its value in a BehaviorRuleStore bound to this definition.
            return new BehaviorRuleStore(this, row);
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.TravelSteeringBehaviorPropertyClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.TravelSteeringBehaviorPropertyDescription();
        }

        internal override IValueSource ValueProvider
        {
            // A new provider is built on each access, offering the null text alongside the
            // project's choices.
            get { return new ValueListProvider(NullString, Project); }
        }

        internal override TravelSteeringType FindByName(string name)
        {
            return TravelSteeringType.FindByName(name, Project);
        }
    }
}
