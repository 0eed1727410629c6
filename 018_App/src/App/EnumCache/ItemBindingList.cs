/*
 * A binding list of event definitions that raises a kj list-changed notification, carrying the
 * item and its index, before the base removal runs.
 */
namespace App.EnumCache
{
    using App.Providers;
    using Native.Interop;
    using System.ComponentModel;
    using EventDefinition = App.FunctionBases.EventDefinition;

    internal class ItemBindingList : BindingList<EventDefinition>
    {
        protected override void RemoveItem(int index)
        {
            EventDefinition item = base[index];
            base.OnListChanged(new kj(item, index));
            base.RemoveItem(index);
        }
    }
}
