/*
 * Value node for an Entity2 collection whose children are kept in its own BindingList instead of
 * the base list. When the list is not empty at construction, the children include FirstItem and
 * LastItem entries. Every time there is a ListItemsViewModel, plus ParameterNodes that are rebuilt
 * on each refresh. The inserted objects live in one list instance that is cleared and refilled in
 * place, so the Func delegates handed to the child view models always see the current contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using App.Commands.Tables;
using App.Expressions3;
using App.Facility;
using App.Properties;
using App.Support2;
using App.ViewStates;

namespace App.Elements2
{
  internal class ResultCollectionNode : ValueNode
  {
    public ResultCollectionNode(Entity2 elementPathLinear, IUnitContext runner) : base(elementPathLinear, runner)
    {
      this.path = elementPathLinear;
      this.insertedObjects = new List<ObjectRunSpace>();
      this.path.AddInsertedObjectsToList(this.insertedObjects);
      ObjectRunSpace first = this.insertedObjects.FirstOrDefault<ObjectRunSpace>();
      ObjectRunSpace last = this.insertedObjects.LastOrDefault<ObjectRunSpace>();
      this.items = new BindingList<IValueNode>();
      // FirstItem and LastItem entries are added only if objects exist at construction, and are
      // never added later.
      if (first != null)
      {
        this.items.Add(new ListItemViewModel("FirstItem", new Func<ObjectRunSpace>(this.GetFirstItem)));
      }
      if (last != null)
      {
        this.items.Add(new ListItemViewModel("LastItem", new Func<ObjectRunSpace>(this.GetLastItem)));
      }
      this.items.Add(new ListItemsViewModel(new Func<List<ObjectRunSpace>>(this.GetItems), this.source));
    }

    /// <summary>
    /// The base refresh runs first and keeps its own private stamp, so this class tracks a separate
    /// lastRefreshStamp for refilling the object list.
    /// </summary>
    protected override void UpdateValueInternal(bool forceUpdate)
    {
      base.UpdateValueInternal(forceUpdate);
      if (forceUpdate || this.lastRefreshStamp != this.source.GetRunSpace().GetTimeSource().H())
      {
        this.lastRefreshStamp = this.source.GetRunSpace().GetTimeSource().H();
        this.insertedObjects.Clear();
        this.path.AddInsertedObjectsToList(this.insertedObjects);
        // Old parameter nodes are removed from the back so the remaining indices stay valid while
        // removing.
        for (int i = this.items.Count - 1; i >= 0; i--)
        {
          if (this.items[i] is ParameterNode)
          {
            this.items.RemoveAt(i);
          }
        }
        if (this.source.GetElementState().dYS.bo() == 0U && this.source.GetParameterCount() > 0)
        {
          for (int j = 0; j < this.source.GetParameterCount(); j++)
          {
            this.items.Add(new ParameterNode(this.source, j, this.context));
          }
        }
      }
    }

    /// <summary>
    /// Each read refreshes first, so the returned list reflects the current stamp.
    /// </summary>
    public override IList<IValueNode> SubItems2
    {
      get
      {
        this.UpdateValueInternal(false);
        return this.items;
      }
    }

    public override ColumnKind Type => ColumnKind.cmT;

    public override void UpdateValue(bool forceUpdate)
    {
      // The base children list stays empty because SubItems2 is overridden, so the children in
      // items are updated here.
      base.UpdateValue(forceUpdate);
      foreach (IValueNode node in this.items)
      {
        node.UpdateValue(forceUpdate);
      }
    }

    private ObjectRunSpace GetFirstItem()
    {
      return this.insertedObjects.FirstOrDefault<ObjectRunSpace>();
    }

    private ObjectRunSpace GetLastItem()
    {
      return this.insertedObjects.LastOrDefault<ObjectRunSpace>();
    }

    private List<ObjectRunSpace> GetItems()
    {
      return this.insertedObjects;
    }

    private Entity2 path;

    private List<ObjectRunSpace> insertedObjects;

    private readonly BindingList<IValueNode> items;

    private int lastRefreshStamp = -1;
  }
}
