/*
 * Shared base for tree nodes that show one position in a multi-dimensional state, given by an
 * element and a 1-based index path. Subclasses supply the text through StateStringValue and may
 * add children through SubItems and UpdateSubItems. The base handles stamp-based caching against
 * the time source H() value, change tracking, and raising PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using App.Expressions3;
using App.Model;
using App.Support2;
using App.ViewStates;

namespace App.Commands.Tables
{
  internal abstract class IndexedValueNode : IValueNode, INotifyPropertyChanged
  {
    protected readonly StateRunSpace element;

    protected readonly uint[] indices;

    protected readonly IUnitContext context;

    private string displayValue;

    private int lastUpdateStamp = -1;

    private bool valueChanged;

    public event PropertyChangedEventHandler PropertyChanged;

    protected abstract string StateStringValue { get; }

    public IndexedValueNode(StateRunSpace elementToDisplay, uint[] index, IUnitContext runner)
    {
      this.element = elementToDisplay;
      this.indices = index;
      this.context = runner;
    }

    /// <summary>
    /// Returns true only when a refresh actually ran after an earlier fill and produced different
    /// text. A forced refresh that yields the same text returns false.
    /// </summary>
    private bool RefreshValue(bool forceUpdate)
    {
      bool result = false;
      if (forceUpdate || this.lastUpdateStamp != this.element.GetRunSpace().GetTimeSource().H())
      {
        string stateStringValue = this.StateStringValue;
        if (this.lastUpdateStamp != -1)
        {
          this.valueChanged = (stateStringValue != this.displayValue);
          result = this.valueChanged;
        }
        this.displayValue = stateStringValue;
        this.lastUpdateStamp = this.element.GetRunSpace().GetTimeSource().H();
      }
      return result;
    }

    /// <summary>
    /// For example, an element named Q with indices {2,3} is labelled "Q[2,3]".
    /// </summary>
    public string Name => IndexedNameFormatter.BuildIndexedName(this.element, this.indices);

    public string DisplayValue8
    {
      get
      {
        this.RefreshValue(false);
        return this.displayValue;
      }
    }

    string IValueNode.Value => DisplayValue8;
    string IValueNode.DisplayValue => DisplayValue8;
    IList<IValueNode> IValueNode.Items => SubItems;
    IList<IValueNode> IValueNode.Children => SubItems;

    public virtual IList<IValueNode> SubItems => null;

    /// <summary>
    /// Hook for subclasses with children. UpdateValue calls it on every update, whether or not the
    /// node's own text changed.
    /// </summary>
    protected virtual void UpdateSubItems(bool forceUpdate)
    {
    }

    public ColumnKind Type => ColumnKind.cmR;

    public bool ValueChanged => this.valueChanged;

    /// <summary>
    /// Unlike the other nodes, this raises "Value" only when the text changed. If reading
    /// DisplayValue8 already refreshed at the current stamp, UpdateValue(false) finds nothing new
    /// and raises no event.
    /// </summary>
    public void UpdateValue(bool forceUpdate)
    {
      bool flag = this.RefreshValue(forceUpdate);
      this.UpdateSubItems(forceUpdate);
      if (flag)
      {
        this.OnPropertyChanged("Value");
      }
    }

    private void OnPropertyChanged(string prop)
    {
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged != null)
      {
        propertyChanged(this, new PropertyChangedEventArgs(prop));
      }
    }
  }
}
