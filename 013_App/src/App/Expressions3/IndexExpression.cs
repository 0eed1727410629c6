/*
 * Holds the text of an index expression, compiles it once against a model property, and turns its
 * value into a 1-based array position. ResolveIndex evaluates the compiled expression on each call
 * and checks the result against one dimension's size, giving -1 for anything unusable.
 */
using App.Facility;
using App.Memory;
using App.Model;
using AddInContexts;
using AutoCompleteProviders;
using Engine;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using FacilityStateReference = App.Facility.StateReference;

namespace App.Expressions3
{
  internal struct IndexExpression
  {
    private readonly string expression;
    private readonly IExpressionEvaluator compiledValue;
    private readonly string errorMessage;

    public IndexExpression(string expression, FacilityModel fromModel, FacilityStateReference fromDataProperty)
    {
      this.expression = expression;
      this.errorMessage = null;
      this.compiledValue = null;
      // Empty text leaves compiledValue null and records an error, so ResolveIndex always returns
      // -1.
      if (string.IsNullOrEmpty(this.expression))
      {
        this.errorMessage = ResourceStrings.EmptyIndexExpression();
      }
      else
      {
        string warnings;
        this.compiledValue = ExpressionCompiler.CompileWithProperty(expression, fromModel, (PropertyInstance) fromDataProperty, false, true, true, out warnings);
        // Compiler warnings become the error message; a successful compile can still carry text
        // here.
        this.errorMessage = warnings;
      }
    }

    public string Text
    {
      get
      {
        IExpressionEvaluator evaluator = this.CompiledValue;
        // Shows the compiled form's text when available, otherwise the raw source.
        return evaluator != null ? evaluator.ToString() : this.expression;
      }
    }

    public readonly IExpressionEvaluator CompiledValue
    {
      get
      {
        return this.compiledValue;
      }
    }

    public readonly string ErrorMessage
    {
      get
      {
        return this.errorMessage;
      }
    }

    public int ResolveIndex(int index, IRunSpaceContext existingModelContext, ObjectRunSpace instanceContext, StateRunSpace stateRunSpace, App.Bindings.IRuleReporter bindingExtensionContext)
    {
      if (!string.IsNullOrEmpty(this.expression) && this.CompiledValue != null)
      {
        ExpressionValue expressionValue = this.CompiledValue.GetExpressionValue(existingModelContext, instanceContext, null, UnitType.Unspecified, 0, instanceContext?.GetRunSpaceContext().GetUnitConversions(), false, bindingExtensionContext);
        int num = -1;
        if (expressionValue.ResultType == ExpressionResultType.Number)
          num = (int) (double) expressionValue;
        // The valid range is 1 to the dimension size inclusive, e.g. size 4 accepts 1 through 4.
        if (num < 1 || (long) num > (long) stateRunSpace.GetElementState().Element.GetDimensionSize((uint) index, stateRunSpace))
          return -1;
        return num;
      }
      return -1;
    }
  }
}
