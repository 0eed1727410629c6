/*
 * Presents a running state as a node in a value tree. It shows the state's formatted value, or a
 * fixed placeholder for arrays, and a column kind chosen by the state's runtime type. Children are
 * built lazily: one ParameterNode per parameter for a scalar with parameters, or ArrayElementNode
 * or ArrayNode children for the first dimension of an array. UpdateValue refreshes the node's own
 * text under the time source H() stamp check, then updates any children already built, then raises
 * PropertyChanged. Subclasses can override the refresh, the children and the type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using AgentStatistics;
using App.Bindings;
using App.Elements;
using App.Elements2;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Support;
using App.Support2;
using App.ViewStates;

namespace App.Commands.Tables
{
  internal class ValueNode : IValueNode, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public ValueNode(StateRunSpace elementToDisplay, IUnitContext runner)
    {
      this.source = elementToDisplay;
      this.context = runner;
    }

    /// <summary>
    /// Virtual so subclasses can refresh extra state in the same pass. The override in
    /// ResultCollectionNode calls this first.
    /// </summary>
    protected virtual void UpdateValueInternal(bool forceUpdate)
    {
      if (forceUpdate || this.lastUpdateStamp != this.source.GetRunSpace().GetTimeSource().H())
      {
        string value = this.FormatValue();
        // The first fill, when the stamp is still -1, is not counted as a change.
        if (this.lastUpdateStamp != -1)
        {
          this.valueChanged = (value != this.displayValue);
        }
        this.displayValue = value;
        this.lastUpdateStamp = this.source.GetRunSpace().GetTimeSource().H();
      }
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method exist only in builds where DEBUG
    /// is defined.
    /// </summary>
    [Conditional("DEBUG")]
    private void AddDebugInfo()
    {
      // Only accumulated values get a DebugInfoNode child, appended after any children that
      // already exist.
      if (this.source is AccumulatedValue elementTimeView)
      {
        if (this.subItems == null)
        {
          this.subItems = new List<IValueNode>();
        }
        this.subItems.Add(new DebugInfoNode(elementTimeView, this.context));
      }
    }

    public string Name => this.source.Name;

    public string DisplayValue2
    {
      get
      {
        this.UpdateValueInternal(false);
        return this.displayValue;
      }
    }

    string IValueNode.Value => DisplayValue2;
    string IValueNode.DisplayValue => DisplayValue2;
    IList<IValueNode> IValueNode.Items => SubItems2;
    IList<IValueNode> IValueNode.Children => SubItems2;

    /// <summary>
    /// Built once on first read. A scalar (bo() is 0) with parameters gets one ParameterNode per
    /// parameter. An array (bo() above 0) gets one child per 1-based index of the first dimension,
    /// whose size comes from dYS.A(0U, source). For example, with bo() of 2 and a size of 3, the
    /// children are ArrayNode [1], [2] and [3]. With bo() of 1 they would be ArrayElementNode
    /// leaves instead. Any other state leaves the list null, so every read checks again.
    /// </summary>
    public virtual IList<IValueNode> SubItems2
    {
      get
      {
        if (this.subItems == null)
        {
          if (this.source.GetElementState().dYS.bo() == 0U && this.source.GetParameterCount() > 0)
          {
            this.subItems = new List<IValueNode>();
            for (int i = 0; i < this.source.GetParameterCount(); i++)
            {
              this.subItems.Add(new ParameterNode(this.source, i, this.context));
            }
          }
          else if (this.source.GetElementState().dYS.bo() > 0U)
          {
            this.subItems = new List<IValueNode>();
            int num = (int)this.source.GetElementState().dYS.A(0U, this.source);
            for (int j = 0; j < num; j++)
            {
              uint[] array = new uint[]
              {
                (uint)(j + 1)
              };
              if (this.source.GetElementState().dYS.bo() == 1U)
              {
                this.subItems.Add(new ArrayElementNode(this.source, array, this.context));
              }
              else
              {
                this.subItems.Add(new ArrayNode(this.source, array, this.context));
              }
            }
          }
        }
        return this.subItems;
      }
    }

    /// <summary>
    /// Type tests run in order and the first match wins. A source that matches none of them gets
    /// cmR.
    /// </summary>
    public virtual ColumnKind Type
    {
      get
      {
        if (this.source is ScalarElement)
        {
          return ColumnKind.cms;
        }
        if (this.source is StateElement)
        {
          return ColumnKind.cmS;
        }
        if (this.source is AccumulatedValue)
        {
          return ColumnKind.cmr;
        }
        if (this.source is DimensionModel)
        {
          return ColumnKind.cmt;
        }
        if (this.source is ExternalResourceState)
        {
          return ColumnKind.cmU;
        }
        if (this.source is StringTableValue)
        {
          return ColumnKind.cmW;
        }
        if (this.source is NullableDateTimeStateVariable || this.source is NullableDoubleDateStateVariable)
        {
          return ColumnKind.cmv;
        }
        if (this.source is IntegerCell)
        {
          return ColumnKind.cmV;
        }
        if (this.source is BooleanStateVariable)
        {
          return ColumnKind.cmu;
        }
        if (this.source is DelayState)
        {
          // For a DelayState the choice depends on whether the referenced definition is a facility
          // model.
          if (((ElementReferenceProperty2)this.source.GetElementState().dYS).Definition() is FacilityModel)
          {
            return ColumnKind.cmX;
          }
          return ColumnKind.cmw;
        }
        else
        {
          if (this.source is ListReferenceNode)
          {
            return ColumnKind.cmx;
          }
          return ColumnKind.cmR;
        }
      }
    }

    public bool ValueChanged => this.valueChanged;

    /// <summary>
    /// Only children that have already been built are updated. The event is raised on every call.
    /// </summary>
    public virtual void UpdateValue(bool forceUpdate)
    {
      UpdateValueInternal(forceUpdate);
      if (this.subItems != null)
      {
        this.subItems.ForEach(item => item.UpdateValue(forceUpdate));
      }
      this.OnPropertyChanged("Value");
    }

    /// <summary>
    /// Arrays show a fixed localized placeholder, because their element values are shown by child
    /// nodes.
    /// </summary>
    private string FormatValue()
    {
      if (this.source.GetElementState().dYS.bo() == 0U)
      {
        return this.source.FormattedValue(this.context);
      }
      return LocalizedStrings.StateArrayWatchValue;
    }

    private void OnPropertyChanged(string prop)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
      }
    }

    private int lastUpdateStamp = -1;

    protected StateRunSpace source;

    protected IUnitContext context;

    private string displayValue;

    private bool valueChanged;

    private List<IValueNode> subItems;
  }
}
