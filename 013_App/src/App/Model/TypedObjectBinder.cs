/*
 * Binds a reference whose whole text is a path to an element of type A. The target is the path
 * link itself, and it adds no trailing name, so the rebuilt text is the path text alone.
 */
using System;
using App.Bindings;
using App.Elements;

namespace App.Model
{
    /// <summary>
    /// Binds a reference to a child object of a given type.
    /// </summary>
    internal class TypedObjectBinder<A> : ExpressionBinder where A : Element
    {
        protected override String GetName(Object? sender)
        {
            return String.Empty;
        }

        protected override Object? FindByName(ElementDefinitionBase attachableTable, String identifier)
        {
            if (String.IsNullOrWhiteSpace(identifier))
            {
                if (this.GetEvalState().GetReference().Owner is A)
                {
                    return this.GetEvalState().GetReference();
                }
            }
            return null;
        }

        protected override HarvesterBase ReferenceHarvester
        {
            get { return new TypedChildHarvester<A>(); }
        }
    }
}
