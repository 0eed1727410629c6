/*
 * A binding list of event definitions that raises a ListItemChangedArgs event, carrying the item
 * and its index, before each removal.
 */
#pragma warning disable 0028
#nullable disable
namespace App.Support
{
internal class ObservableItemList: System.ComponentModel.BindingList<global::App.FunctionBases.EventDefinition>
{
protected override void RemoveItem(int aa)
{
global::App.FunctionBases.EventDefinition ab= base[aa];
OnListChanged(new global::App.Support2.ListItemChangedArgs(ab,aa));
base.RemoveItem(aa);
}
}
}
