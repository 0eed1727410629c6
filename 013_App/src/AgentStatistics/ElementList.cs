/*
 * Binding list of elements that, before each removal, raises a change notification carrying the
 * item and its index.
 */
namespace AgentStatistics
{
    using App.Elements;
    using App.Support2;
    using System.ComponentModel;

    internal class ElementList : BindingList<Element>
    {
        protected override void RemoveItem(int index)
        {
            OnListChanged(new ListItemChangedArgs(this[index], index));
            base.RemoveItem(index);
        }
    }
}
