/*
 * Shows one parameter of a state as a leaf in a value tree. It is identified by its index into the
 * parameter list, and its text comes from FormattedParameterValue with the node's unit context.
 * The text is cached and rebuilt only when forced or when the time source H() stamp has moved.
 * ValueChanged compares it with the previous text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using App.Expressions3;
using App.Model;
using App.Support2;
using App.ViewStates;

namespace App.Commands.Tables
{
  internal class ParameterNode : IValueNode, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public ParameterNode(StateRunSpace elementToDisplay, int paramIndex, IUnitContext runner)
    {
      this.element = elementToDisplay;
      this.parameterIndex = paramIndex;
      this.context = runner;
    }

    private void RefreshValue(bool forceUpdate)
    {
      if (forceUpdate || this.lastUpdateStamp != this.element.GetRunSpace().GetTimeSource().H())
      {
        // Formatting goes through the element so the parameter is shown in the units the context
        // selects.
        string text = this.element.FormattedParameterValue(this.context, this.parameterIndex);
        // No change is flagged on the first fill, while the stamp is still -1.
        if (this.lastUpdateStamp != -1)
        {
          this.valueChanged = (text != this.displayValue);
        }
        this.displayValue = text;
        this.lastUpdateStamp = this.element.GetRunSpace().GetTimeSource().H();
      }
    }

    /// <summary>
    /// The name is looked up on every read, and parameterIndex must be a valid position in the
    /// Parameters list of the element state.
    /// </summary>
    public string Name => this.element.GetElementState().dYS.Parameters[this.parameterIndex].Name;

    public string DisplayValue3
    {
      get
      {
        this.RefreshValue(false);
        return this.displayValue;
      }
    }

    string IValueNode.Value => DisplayValue3;
    string IValueNode.DisplayValue => DisplayValue3;
    IList<IValueNode> IValueNode.Items => SubItems;
    IList<IValueNode> IValueNode.Children => SubItems;

    public IList<IValueNode> SubItems => null;

    public ColumnKind Type => ColumnKind.cmR;

    public bool ValueChanged => this.valueChanged;

    public void UpdateValue(bool forceUpdate)
    {
      this.RefreshValue(forceUpdate);
      // PropertyChanged is raised on every call, even when the text is unchanged.
      this.OnPropertyChanged("Value");
    }

    private void OnPropertyChanged(string prop)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
      }
    }

    private int lastUpdateStamp = -1;

    private readonly int parameterIndex;

    private readonly StateRunSpace element;

    protected readonly IUnitContext context;

    private string displayValue;

    private bool valueChanged;
  }
}
