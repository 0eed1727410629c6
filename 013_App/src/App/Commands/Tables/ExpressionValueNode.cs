/*
 * Evaluates one expression function of a facility model against a running object and shows the
 * result as a leaf in a value tree. The result is converted to the user's units when the function
 * has a unit type. Evaluation is lazy: it runs when DisplayValue10 is read or UpdateValue is
 * called, and only when forced or when the entity's time source H() stamp has moved since the last
 * run. A private RuntimeEvalContext supplies the evaluation context. It silences tracing and
 * warnings and turns runtime errors into ExpressionException, which RefreshValue catches and shows
 * as the display text instead of letting it propagate.
 */
using System.Collections.Generic;
using System.ComponentModel;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Support2;
using App.Tokens;
using App.ViewStates;
using AutoCompleteProviders;
using Csv;
using Engine;
using Dorvetec.DorvetecEnums;
using GalteZa;
using ValueProviders;
using ExperimentPhase = App.Diagnostics.ExperimentPhase;

namespace App.Commands.Tables
{
  internal class ExpressionValueNode : IValueNode, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public ExpressionValueNode(ExpressionFunctionItem storageAttreibute, ObjectRunSpace entity, IUnitContext runner)
    {
      this.function = storageAttreibute;
      this.entity = entity;
      this.context = runner;
    }

    public string Name => this.function.Name;

    private UnitType GetResultUnitType()
    {
      return this.function.GetUnitType();
    }

    /// <summary>
    /// Every outcome (empty, converted value, plain value or error text) ends up in displayValue
    /// and goes through the same change check and stamp update.
    /// </summary>
    private void RefreshValue(bool forceUpdate)
    {
      if (forceUpdate || this.lastUpdateStamp != this.entity.GetTimeSource().H())
      {
        string text = null;
        try
        {
          // A function with no expression shows as an empty string rather than being evaluated.
          if (this.function.GetExpression() == null)
          {
            text = string.Empty;
          }
          else
          {
            // A new RuntimeEvalContext is built on every evaluation, so its row reference cache
            // does not carry over between refreshes. The entity is passed as both the context and
            // the object argument.
            ExpressionValue foreignExpressionValue = this.function.GetExpression().GetForeignExpressionValue(new ExpressionValueNode.RuntimeEvalContext(this.entity), this.entity, this.entity, null, (UnitType)0, 0, null, false, new ThrowingErrorSink());
            // A unit type of 0 takes the plain ToString path. Any other unit type converts the
            // base value into the units that context.GetUnitsFor picks, then appends the label
            // from UnitConverter.A, giving text of the form "value label".
            if (this.GetResultUnitType() != 0)
            {
              int unitsFor = this.context.GetUnitsFor(this.GetResultUnitType());
              // Unit conversions come from the entity's run space context, so the entity is cast
              // to ElementRunSpace here.
              text = UnitConverter.ConvertFromBase(this.GetResultUnitType(), unitsFor, (IUnitFilterSource)((ElementRunSpace)this.entity).GetRunSpaceContext().GetUnitConversions(), (double)foreignExpressionValue).ToString();
              text = text + " " + UnitConverter.A(this.GetResultUnitType(), unitsFor);
            }
            else
            {
              text = foreignExpressionValue.ToString();
            }
          }
        }
        catch (ExpressionException ex)
        {
          // Both caught exception types become visible text, and that text takes part in change
          // detection like a normal value.
          text = "[Runtime Evaluation Error] Message: " + ex.Message;
        }
        catch (DorvetecRuntimeException ex2)
        {
          text = "[Runtime Evaluation Error] Message: " + ex2.Message;
        }
        // No change is flagged on the first fill, when the stamp is still -1.
        if (this.lastUpdateStamp != -1)
        {
          this.valueChanged = (text != this.displayValue);
        }
        this.displayValue = text;
        this.lastUpdateStamp = this.entity.GetTimeSource().H();
      }
    }

    public string DisplayValue10
    {
      get
      {
        this.RefreshValue(false);
        return this.displayValue;
      }
    }

    string IValueNode.Value => DisplayValue10;
    string IValueNode.DisplayValue => DisplayValue10;
    IList<IValueNode> IValueNode.Items => SubItems;
    IList<IValueNode> IValueNode.Children => SubItems;

    public IList<IValueNode> SubItems => null;

    public ColumnKind Type => ColumnKind.cmy;

    public bool ValueChanged => this.valueChanged;

    public void UpdateValue(bool forceUpdate)
    {
      this.RefreshValue(forceUpdate);
      // PropertyChanged for "Value" is raised on every call, whether or not the text changed.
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

    private readonly ObjectRunSpace entity;

    private readonly IUnitContext context;

    private string displayValue;

    private readonly ExpressionFunctionItem function;

    private bool valueChanged;

    /// <summary>
    /// Minimal evaluation context tied to one run space. Both the context element and the parent
    /// are that run space, and there is no associated object. Tracing is off and trace and warning
    /// callbacks do nothing.
    /// </summary>
    private class RuntimeEvalContext : IRunSpaceContext, ITraceSink
    {
      public RuntimeEvalContext(ObjectRunSpace runParameterEntity)
      {
        this.runSpace = runParameterEntity;
        this.rowReferences = new RefSetCache(((ElementRunSpace)this.runSpace).GetRunSpaceContext(), null);
      }

      public ElementRunSpace ContextElementRunSpace => this.runSpace;

      public ObjectRunSpace AssociatedObjectRunSpace => null;

      public ObjectRunSpace ParentObjectRunSpace => this.runSpace;

      public Element MyElementInstance => this.runSpace.Definition;

      public RefSetCache GetTableRowReferences()
      {
        return this.rowReferences;
      }

      public bool TraceFlag => false;

      public void traceMethod(TokenRunSpace label, ExperimentPhase currentExeType, string myTraceString)
      {
      }

      public void traceMethod(double currentTime, TokenRunSpace label, ExperimentPhase currentExeType, string myTraceString)
      {
      }

      public void runtimeWarningHandler(ObjectRunSpace entity, RuntimeWarning simultion, TokenRunSpace label, string q, string x, string activeNode)
      {
      }

      public void runtimeWarningHandler(ObjectRunSpace entity, RuntimeWarning oMySimulatedExecutive, double simTime, TokenRunSpace aNodeLabel, string q, string x, string activeNode)
      {
      }

      /// <summary>
      /// Runtime errors are rethrown as ExpressionException so the catch in RefreshValue can turn
      /// them into display text.
      /// </summary>
      public void runtimeErrorHandler(IRunSpaceContext runSpaceContext, ObjectInstance procMessage, PropertyInstance msgTokens, string message, ElementRunSpace fe)
      {
        throw new ExpressionException(message);
      }

      public void runtimeErrorHandler(double simTime, IRunSpaceContext ultimodalSpaceContext, ObjectInstance pNode, PropertyInstance msgTokens, string message, ElementRunSpace foreignElementRunSpace)
      {
        throw new ExpressionException(message);
      }

      private readonly ObjectRunSpace runSpace;

      private readonly RefSetCache rowReferences;
    }
  }
}
