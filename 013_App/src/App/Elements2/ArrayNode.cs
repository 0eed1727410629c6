/*
 * Interior node for a partial index path into a multi-dimensional state. When it sits just above
 * the last dimension, its text is a comma-separated preview of up to ten element values and its
 * children are ArrayElementNode leaves. Otherwise its text is empty and its children are further
 * ArrayNode levels. Children are built once, on the first read of SubItems, and only those get
 * forwarded updates.
 */
using System;
using System.Collections.Generic;
using App.Commands.Tables;
using App.Expressions3;
using App.Model;
using App.Support2;

namespace App.Elements2
{
  internal class ArrayNode : IndexedValueNode
  {
    public ArrayNode(StateRunSpace in_ElementToDisplay, uint[] in_Index, IUnitContext in_Runner) : base(in_ElementToDisplay, in_Index, in_Runner)
    {
    }

    protected override string StateStringValue
    {
      get
      {
        // For example, with rank 2, indices {2} and a last dimension of size 12, the preview lists
        // elements [2,1] to [2,10]. The comma test uses the full size, so the tenth value is still
        // followed by "," before "..." is appended.
        if (this.IsLastDimension())
        {
          string text = string.Empty;
          int num = this.GetDimensionSize();
          int num2 = Math.Min(MaxPreviewCount, num);
          for (int i = 0; i < num2; i++)
          {
            uint[] index = this.AppendIndex(this.indices, (uint)(i + 1));
            text += this.element.FormattedValueAt(this.context, index, -1);
            if (i < num - 1)
            {
              text += ",";
            }
          }
          if (num2 < num)
          {
            text += "...";
          }
          return text;
        }
        return string.Empty;
      }
    }

    private bool IsLastDimension()
    {
      // True when the index path is exactly one shorter than the rank bo().
      return (ulong)this.element.GetElementState().dYS.bo() == (ulong)((long)this.indices.Length + 1L);
    }

    private int GetDimensionSize()
    {
      // Returns the size of the next dimension, the one at 0-based position indices.Length.
      return (int)this.element.GetElementState().dYS.A((uint)this.indices.Length, this.element);
    }

    private uint[] AppendIndex(uint[] item, uint dimSize)
    {
      // Builds a fresh array so the parent's index array, which its children share, is never
      // altered.
      uint[] array = new uint[item.Length + 1];
      item.CopyTo(array, 0);
      array[array.Length - 1] = dimSize;
      return array;
    }

    public override IList<IValueNode> SubItems
    {
      get
      {
        if (this.subItems != null)
        {
          return this.subItems;
        }
        // The dimension size is read only once, here, so later size changes do not add or remove
        // children.
        this.subItems = new List<IValueNode>();
        int count = this.GetDimensionSize();
        for (int i = 0; i < count; i++)
        {
          uint[] array = this.AppendIndex(this.indices, (uint)(i + 1));
          if (this.IsLastDimension())
          {
            this.subItems.Add(new ArrayElementNode(this.element, array, this.context));
          }
          else
          {
            this.subItems.Add(new ArrayNode(this.element, array, this.context));
          }
        }
        return this.subItems;
      }
    }

    protected override void UpdateSubItems(bool forceUpdate)
    {
      // Children that have not been built yet are skipped.
      if (this.subItems != null)
      {
        this.subItems.ForEach(delegate(IValueNode item)
        {
          item.UpdateValue(forceUpdate);
        });
      }
    }

    private const int MaxPreviewCount = 10;

    private List<IValueNode> subItems;
  }
}
