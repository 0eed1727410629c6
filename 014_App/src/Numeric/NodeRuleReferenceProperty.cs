/*
 * Specializes the rule reference for Vn rules under Sl definitions, storing the selected rule's
 * bW() Guid in XML under the "RuleGuid" attribute.
 */
using Packaging;
using GridDataImport;
using Factories;
using EntityBehaviors;
using Numeric;
using Bindings2;
using Harvesting;
using s;
using GalteZa;
using TempDirectories;
using App.Validation;
using ReplenishmentPolicies;
using Elements;
using x;
using Dorvetec;
using System;

namespace Numeric
{
    internal class NodeRuleReferenceProperty : RuleReferenceProperty<Vn, Sl, JH>
    {
        public NodeRuleReferenceProperty(JH definition, pw owner) : base(definition, owner)
        {
        }

        /// <summary>
        /// Same result as GetSelectedRule; null when nothing is selected.
        /// </summary>
        public Vn GetRuleObject()
        {
            return GetSelectedRule();
        }

        protected override Guid GuidOf(Vn rule)
        {
            return rule.bW();
        }

        protected override string RuleGuidAttributeName { get => "RuleGuid"; }
    }
}
