using System.Collections.Generic;
using Constraints;

namespace App.Elements
{
    /// <summary>
    /// The events of one element, each an event definition bound to this list
    /// (EventDefinition.CreateBinding); every run space of the element gets one event slot per
    /// binding, in list order.
    /// </summary>
    internal class EventBindingList : List<EventDefinitionBinding>
    {
        private readonly Element element;

        /// <summary>One binding for each event its element's definition has, in the definition's order.</summary>
        public EventBindingList(Element element)
        {
            this.element = element;
            foreach (App.FunctionBases.EventDefinition eventDefinition in ((ElementDefinitionBase)element.definition).GetEvents())
                Add(eventDefinition.CreateBinding(this));
        }
    }
}
