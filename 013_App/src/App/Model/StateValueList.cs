using System.Collections.Generic;
using App.Elements;

namespace App.Model
{
    /// <summary>
    /// The state values of one element, one per state definition of its model and at the same
    /// index (StateCollection keeps the positions aligned); every run space of the element gets
    /// one state slot per value, in list order.
    /// </summary>
    internal class StateValueList : List<StateValueProperty>
    {
        public readonly Element Element;

        public StateValueList(Element element)
        {
            this.Element = element;
            // A value for each state its definition already has; StateCollection inserts those added later.
            foreach (StateVariable2 state in ((ElementDefinitionBase)element.ParentDefinition).GetStates())
                this.Add(state.CreateInstance(this));
        }

        public Element OwnerObject => this.Element;

        public Element TraceObject => this.Element;
    }
}
