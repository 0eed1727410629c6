/*
 * Shows a debug readout of an AccumulatedValue's GetFloor and GetInitialLevel as a leaf in a value
 * tree. The text is rebuilt only when a refresh is forced or when the stamp from the run space's
 * time source H() differs from the one saved at the last refresh. Reading DisplayValue9, which
 * also serves as the interface Value and DisplayValue, refreshes lazily. UpdateValue refreshes and
 * then raises PropertyChanged for "Value".
 */
using System.Collections.Generic;
using System.ComponentModel;
using App.Expressions3;
using App.Support;
using App.Support2;
using App.ViewStates;

namespace App.Commands.Tables
{
  internal class DebugInfoNode : IValueNode, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public DebugInfoNode(AccumulatedValue elementTime, IUnitContext runner)
    {
      this.element = elementTime;
      this.context = runner;
    }

    private void RefreshValue(bool forceUpdate)
    {
      if (forceUpdate || this.lastUpdateStamp != this.element.GetRunSpace().GetTimeSource().H())
      {
        // G17 prints up to 17 significant digits, so even tiny differences in either number change
        // the text and count as a change.
        string text = string.Format("T: {0:G17}, SV: {1:G17}", this.element.GetFloor(), this.element.GetInitialLevel());
        // While the stamp is still -1 this is the first fill, and valueChanged stays false so the
        // initial text is not reported as a change.
        if (this.lastUpdateStamp != -1)
        {
          this.valueChanged = (text != this.displayValue);
        }
        this.displayValue = text;
        this.lastUpdateStamp = this.element.GetRunSpace().GetTimeSource().H();
      }
    }

    public string Name => "Info";

    public string DisplayValue9
    {
      get
      {
        this.RefreshValue(false);
        return this.displayValue;
      }
    }

    string IValueNode.Value => DisplayValue9;
    string IValueNode.DisplayValue => DisplayValue9;
    IList<IValueNode> IValueNode.Items => SubItems;
    IList<IValueNode> IValueNode.Children => SubItems;

    public IList<IValueNode> SubItems => null;

    public ColumnKind Type => ColumnKind.cmR;

    public bool ValueChanged => this.valueChanged;

    public void UpdateValue(bool forceUpdate)
    {
      this.RefreshValue(forceUpdate);
      // The event is raised on every call, even when the text did not change.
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

    private readonly AccumulatedValue element;

    protected readonly IUnitContext context;

    private string displayValue;

    private bool valueChanged;
  }
}
