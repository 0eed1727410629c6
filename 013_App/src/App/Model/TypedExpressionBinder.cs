/*
 * Binds a reference to a state of type A: the leftover text is looked up among the resolved
 * definition's states, and a match of another type counts as not found. GetName and the harvester
 * work on the same StateVariable2 names.
 */
using System;
using App.Bindings;
using App.Elements;

namespace App.Model
{
    /// <summary>
    /// Binds a reference to a state of a given type.
    /// </summary>
    internal class TypedExpressionBinder<A> : ExpressionBinder where A : StateVariable2
    {
        protected override String GetName(Object? sender)
        {
            StateVariable2 variable = (StateVariable2)sender!;

            return variable.Name;
        }

        protected override Object? FindByName(ElementDefinitionBase attachableTable, String identifier)
        {
            return attachableTable.GetStates().Find(identifier) as A;
        }

        protected override HarvesterBase ReferenceHarvester
        {
            get { return new TypedReferenceHarvester<A>(); }
        }
    }
}
