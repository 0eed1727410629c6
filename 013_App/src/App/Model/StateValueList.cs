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

        /// <summary>One value for each state its element's definition has, at the state's index (StateCollection.Insert keeps them aligned after).</summary>
        public StateValueList(Element element)
        {
            this.Element = element;
            foreach (StateVariable2 state in ((ElementDefinitionBase)element.definition).GetStates())
                Add(state.CreateInstance(this));
        }

        public Element OwnerObject => this.Element;

        public Element TraceObject => this.Element;
    }
}
