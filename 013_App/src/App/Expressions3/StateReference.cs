/*
 * Points at one value inside a state run space: the whole scalar, one named parameter of a scalar,
 * or one array element picked by a normalized index, and reads or writes it through typed
 * accessors. The first constructor resolves the run space from a facility state reference and
 * computes the array index from its index expressions; the second wraps a scalar directly. Most
 * accessors repeat one dispatch on dimension count and parameterIndex, and a null run space makes
 * reads return AnyValue, empty, null or NaN and makes writes do nothing. Typed setters write only
 * when the variable's result type matches.
 */
using AgentStatistics;
using App.Collections;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using AddInContexts;
using AutoCompleteProviders;
using Engine;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using FacilityStateReference = App.Facility.StateReference;

namespace App.Expressions3
{
  internal struct StateReference
  {
    private readonly int parameterIndex;
    private readonly StateRunSpace stateRunSpace;
    private readonly StateRunSpace.ArrayIndex arrayIndex;
    /// <summary>
    /// The default value has a null run space, so Kind reports Unbound and every write is ignored.
    /// </summary>
    public static readonly StateReference Empty;

    public StateReference(FacilityStateReference dataProperty, IRunSpaceContext existingModelContext, ObjectRunSpace instanceContext, int paramIndex, ElementRunSpace runspaceContext)
    {
      this.parameterIndex = dataProperty.ParameterIndex();
      StateRunSpace resolved = dataProperty.ResolveStateRunSpace(existingModelContext, instanceContext, paramIndex, out ObjectRunSpace _, runspaceContext);
      this.stateRunSpace = resolved;
      // NoIndex stays for unresolved or scalar variables; an index is computed only when the
      // element has dimensions.
      this.arrayIndex = StateRunSpace.ArrayIndex.NoIndex;
      if (this.stateRunSpace == null || this.stateRunSpace.GetElementState().Element.GetDimensions() == 0U)
        return;
      IndexExpression[] indexExpressions = dataProperty.GetIndexExpressions();
      this.arrayIndex = this.stateRunSpace.ComputeNormalizedArrayIndex(indexExpressions, existingModelContext, instanceContext, this.stateRunSpace, dataProperty);
    }

    public StateReference(StateRunSpace stateRunSpace)
    {
      // Arrays are refused because this constructor has no index expressions from which to pick an
      // element.
      if (stateRunSpace.GetElementState().Element.GetDimensions() != 0U)
        throw new ArgumentException(string.Format("{0} is not a scalar variable.", (object) stateRunSpace.GetElementState().Element.Name), nameof (stateRunSpace));
      // -1 selects the whole value rather than a parameter.
      this.parameterIndex = -1;
      this.stateRunSpace = stateRunSpace;
      this.arrayIndex = StateRunSpace.ArrayIndex.NoIndex;
    }

    public ExpressionValue Value
    {
      get
      {
        if (this.stateRunSpace == null)
          return ExpressionValue.AnyValue;
        // Scalars read a parameter when parameterIndex is 0 or more, otherwise the variable's own
        // expression value.
        if (this.stateRunSpace.GetElementState().Element.GetDimensions() == 0U)
          return this.parameterIndex >= 0 ? this.stateRunSpace.GetParameter(this.parameterIndex) : this.stateRunSpace.ExpressionValue;
        // Arrays read the element at arrayIndex and ignore parameterIndex.
        return this.stateRunSpace.GetValueAt(this.arrayIndex, -1);
      }
      set
      {
        if (this.stateRunSpace == null)
          return;
        if (this.stateRunSpace.GetElementState().Element.GetDimensions() == 0U)
        {
          if (this.parameterIndex >= 0)
            this.stateRunSpace.SetParameter(this.parameterIndex, value);
          else
            this.stateRunSpace.ExpressionValue = value;
        }
        else
          this.stateRunSpace.SetValueAt(this.arrayIndex, -1, value);
      }
    }

    /// <summary>
    /// Uses the same dispatch as the Value setter but through the methods named
    /// WithoutRunSpaceNotifications.
    /// </summary>
    public void SetValueSilently(ExpressionValue value)
    {
      if (this.stateRunSpace == null)
        return;
      if (this.stateRunSpace.GetElementState().Element.GetDimensions() == 0U)
      {
        if (this.parameterIndex >= 0)
          this.stateRunSpace.SetParameterWithoutRunSpaceNotifications(this.parameterIndex, value);
        else
          this.stateRunSpace.SetExpressionValueWithoutRunSpaceNotifications(value);
      }
      else
        this.stateRunSpace.SetValueWithoutRunSpaceNotificationsAt(this.arrayIndex, -1, value);
    }

    public double NumericValue
    {
      get
      {
        return this.Value.GetNumber();
      }
      set
      {
        // Goes through Value so the same null check and scalar-or-array dispatch apply.
        this.Value = (ExpressionValue) value;
      }
    }

    public StateReference.IndexKind Kind
    {
      get
      {
        if (this.stateRunSpace == null)
          return StateReference.IndexKind.Unbound;
        // An array whose index is -1 counts as WholeArray; a single array element and a true
        // scalar both count as Scalar.
        return this.stateRunSpace.GetElementState().Element.GetDimensions() != 0U && this.arrayIndex.Index == -1 ? StateReference.IndexKind.WholeArray : StateReference.IndexKind.Scalar;
      }
    }

    public string DisplayName(IRunSpaceContext context)
    {
      string str = string.Empty;
      if (this.stateRunSpace != null)
      {
        str = this.stateRunSpace.Name;
        if (this.stateRunSpace.GetElementState().Element.GetDimensions() == 0U)
        {
          if (this.parameterIndex >= 0)
            str = str + "." + this.stateRunSpace.GetElementState().Element.Parameters[this.parameterIndex].Name;
        }
        else
          str += this.stateRunSpace.GetElementState().Element.FormatIndices(this.arrayIndex, this.stateRunSpace);
      }
      return str;
    }

    public UnitType Unit
    {
      get
      {
        // The unit comes from the parameter when one is selected, otherwise from the element state
        // itself.
        return this.stateRunSpace != null ? (this.parameterIndex >= 0 ? this.stateRunSpace.GetElementState().Element.GetUnitTypeForParameter(this.parameterIndex) : this.stateRunSpace.GetElementState().GetUnitType()) : UnitType.Unspecified;
      }
    }

    public bool IsContinuous2
    {
      get
      {
        return this.stateRunSpace != null && this.stateRunSpace.IsContinuous(this.parameterIndex);
      }
    }

    public StateRunSpace Variable
    {
      get
      {
        return this.stateRunSpace;
      }
    }

    public StateRunSpace.ArrayIndex Index
    {
      get
      {
        return this.arrayIndex;
      }
    }

    public int ArrayPosition
    {
      get
      {
        return this.parameterIndex;
      }
    }

    public double RateValue
    {
      get
      {
        // NaN when no run space is bound.
        return this.stateRunSpace?.GetRateValue(this.parameterIndex) ?? double.NaN;
      }
    }

    public void AddObserver(ContextAction snapshot)
    {
      // The subscription is keyed by this reference's array index, so RemoveObserver must be
      // called on a reference with the same index to match it.
      this.stateRunSpace?.SubscribeStateChange(snapshot, new StateRunSpace.ArrayIndex?(this.arrayIndex));
    }

    public void RemoveObserver(ContextAction newState)
    {
      this.stateRunSpace?.UnsubscribeStateChange(newState, new StateRunSpace.ArrayIndex?(this.arrayIndex));
    }

    public string Name
    {
      get
      {
        return this.stateRunSpace?.Name ?? string.Empty;
      }
    }

    public UnitConversionsSet Space
    {
      get
      {
        return this.stateRunSpace?.GetRunSpace().GetRunSpaceContext().GetUnitConversions();
      }
    }

    public string QualifiedName(IRunSpaceContext context)
    {
      // The run space's hierarchical name, a dot, then DisplayName; empty when unbound.
      return this.Variable == null ? string.Empty : this.Variable.GetRunSpace().HierarchicalName + "." + this.DisplayName(context);
    }

    public ExpressionResultType ResultType
    {
      get
      {
        return this.stateRunSpace?.ExpressionType ?? ExpressionResultType.Nothing;
      }
    }

    public ExpressionValue ToExpressionValue()
    {
      // Converts through the typed getter for the variable's declared result type; other types
      // give AnyValue.
      switch (this.ResultType)
      {
        case ExpressionResultType.Number:
          return new ExpressionValue(this.NumericValue);
        case ExpressionResultType.String:
          return new ExpressionValue(this.StringValue);
        case ExpressionResultType.ElementReference:
          return new ExpressionValue(this.ElementValue);
        case ExpressionResultType.ListReference:
          return new ExpressionValue(this.ListValue);
        case ExpressionResultType.StorageStockReservationReference:
          return new ExpressionValue(this.StockReservation);
        default:
          return ExpressionValue.AnyValue;
      }
    }

    public void SetExpressionValue(ExpressionValue value)
    {
      // Writes through the typed setter for the declared result type; values for other types are
      // ignored.
      switch (this.ResultType)
      {
        case ExpressionResultType.Number:
          this.NumericValue = value.GetNumber();
          break;
        case ExpressionResultType.String:
          this.SetStringValue(value.GetString());
          break;
        case ExpressionResultType.ElementReference:
          this.ElementValue = value.GetElement();
          break;
        case ExpressionResultType.ListReference:
          this.ListValue = value.GetList();
          break;
        case ExpressionResultType.StorageStockReservationReference:
          this.StockReservation = value.GetStorageReservation();
          break;
      }
    }

    public bool IsNumber
    {
      get
      {
        return this.ResultType == ExpressionResultType.Number;
      }
    }

    public bool IsAccumulator
    {
      get
      {
        return this.stateRunSpace is StringTableValue || this.stateRunSpace is StringArrayValue;
      }
    }

    public string StringValue
    {
      get
      {
        ExpressionValue expressionValue = this.Value;
        // A non-string stored value reads as null.
        return expressionValue.ResultType != ExpressionResultType.String ? null : expressionValue.GetString();
      }
    }

    public void SetStringValue(string value)
    {
      if (this.ResultType != ExpressionResultType.String)
        return;
      // Writes only when the variable is declared as a string.
      this.Value = new ExpressionValue(value);
    }

    public bool IsStatisticCell
    {
      get
      {
        return this.stateRunSpace is NullableDoubleDateStateVariable || this.stateRunSpace is NullableDoubleArrayTable || this.stateRunSpace is NullableDateTimeStateVariable || this.stateRunSpace is NullableDateTimeArrayTable;
      }
    }

    public DateTime? TimeValue
    {
      get
      {
        ExpressionValue expressionValue = this.Value;
        // A stored number is read as a clock time and converted to a date; NaN or a non-number
        // gives null.
        if (expressionValue.ResultType == ExpressionResultType.Number && this.stateRunSpace != null)
        {
          double num = (double) expressionValue;
          if (!double.IsNaN(num))
            return new DateTime?(this.stateRunSpace.GetRunSpace().GetTimeSource().ToDateTime(num));
        }
        return new DateTime?();
      }
      set
      {
        if (!this.IsStatisticCell || this.stateRunSpace == null)
          return;
        // Writes hours since the time source's start date, e.g. two days after the start stores
        // 48.0; null stores NaN, and only the four statistic-cell types accept writes.
        this.Value = (ExpressionValue) (!value.HasValue ? double.NaN : (value.Value - this.stateRunSpace.GetRunSpace().GetTimeSource().GetStartDateTime()).TotalHours);
      }
    }

    public ListReference2 ListValue
    {
      get
      {
        ExpressionValue expressionValue = this.Value;
        // A mismatched type reads as ListReference2.Empty rather than null.
        return expressionValue.ResultType != ExpressionResultType.ListReference ? ListReference2.Empty : expressionValue.GetList();
      }
      set
      {
        if (this.ResultType != ExpressionResultType.ListReference)
          return;
        this.Value = new ExpressionValue(value);
      }
    }

    public bool IsStockState
    {
      get
      {
        return this.stateRunSpace is ReferenceItem;
      }
    }

    public Marker StockReservation
    {
      get
      {
        ExpressionValue expressionValue = this.Value;
        return expressionValue.ResultType != ExpressionResultType.StorageStockReservationReference ? null : expressionValue.GetStorageReservation();
      }
      set
      {
        if (this.ResultType != ExpressionResultType.StorageStockReservationReference)
          return;
        this.Value = new ExpressionValue(value);
      }
    }

    public bool IsDelayState
    {
      get
      {
        return this.stateRunSpace is DelayState;
      }
    }

    public ElementRunSpace ElementValue
    {
      get
      {
        ExpressionValue expressionValue = this.Value;
        return expressionValue.ResultType != ExpressionResultType.ElementReference ? null : expressionValue.GetElement();
      }
      set
      {
        if (this.ResultType != ExpressionResultType.ElementReference)
          return;
        this.Value = new ExpressionValue(value);
      }
    }

    public ElementDefinitionBase ElementType
    {
      get
      {
        return (this.stateRunSpace?.GetElementState().Element as ElementReferenceProperty2)?.Definition();
      }
    }

    public BoxSpec TakeSnapshot()
    {
      // Only numeric values of Scalar kind, meaning a scalar or one array element, can be
      // snapshotted.
      if (this.Kind != StateReference.IndexKind.Scalar || !this.IsNumber)
        return BoxSpec.Empty;
      BoxSpec stateSnapshot = this.stateRunSpace.GetStateSnapshot(this.parameterIndex);
      if (this.stateRunSpace.GetElementState().Element.GetDimensions() != 0U)
        stateSnapshot = stateSnapshot.WithTopAndRight(this.NumericValue, this.NumericValue);
      return stateSnapshot;
    }

    public enum IndexKind
    {
      Scalar = 0,
      Unbound = 1,
      WholeArray = 2,
    }
  }
}
