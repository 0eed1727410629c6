/*
 * Category node for a running element that holds no value of its own. It always has three
 * ObjectCountNode children, built for FileSeekOrigin Begin, Current and End. UpdateValue forwards
 * each update to those children.
 */
using System.Collections.Generic;
using System.ComponentModel;
using App.Elements;
using App.Support2;
using App.ViewStates;

namespace App.Commands.Tables
{
  internal class ItemGroupNode : IValueNode
  {
    public ItemGroupNode(ElementRunSpace elementInstance)
    {
      this.element = elementInstance;
      // The children are fixed here, in this order, and the list is never changed afterwards.
      this.items.Add(new ObjectCountNode(this.element, FileSeekOrigin.Begin));
      this.items.Add(new ObjectCountNode(this.element, FileSeekOrigin.Current));
      this.items.Add(new ObjectCountNode(this.element, FileSeekOrigin.End));
    }

    public string Name => LocalizedStrings.TableReferencesWatchNodeCategoryName();

    public string DisplayValue5 => null;

    string IValueNode.Value => DisplayValue5;
    string IValueNode.DisplayValue => DisplayValue5;
    IList<IValueNode> IValueNode.Items => SubItems;
    IList<IValueNode> IValueNode.Children => SubItems;

    public IList<IValueNode> SubItems => this.items;

    public ColumnKind Type => ColumnKind.cNB;

    /// <summary>
    /// A group has no value, so it never reports a change.
    /// </summary>
    public bool ValueChanged => false;

    public void UpdateValue(bool forceUpdate)
    {
      foreach (IValueNode node in this.items)
      {
        node.UpdateValue(forceUpdate);
      }
    }

    private readonly ElementRunSpace element;

    private readonly BindingList<IValueNode> items = new BindingList<IValueNode>();
  }
}
