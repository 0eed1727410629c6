/*
 * Ties a table row's reference property to a selection rule item. ReferencePropertyBase supplies
 * all of the resolving, grid and XML behaviour, and this class only names the Guid attribute and
 * reads the Guid from the item.
 */
using App.Experimentation;
using App.Inventory;
using App.Model;
using App.Tables;
using System;

namespace App.Bindings
{
    internal class RuleReferenceProperty : ReferencePropertyBase< ReferencedItem , SelectionRuleType , SelectionRulePropertyDefinition>
    {
        public RuleReferenceProperty( SelectionRulePropertyDefinition covenant , TableRow instance ) : base( covenant , instance ) { }
        protected override string RuleGuidAttributeName
        {
            get { return "RuleGuid"; }
        }

        protected override Guid GuidOf( ReferencedItem nodeType )
        {
            return nodeType.GetIdentifier();
        }

        public ReferencedItem GetTypedItem() { return base.GetCurrentItem(); }
    }
}
