/*
 * Keeps a step expression's source text together with what ExpressionCompiler.Compile produced
 * from it in the constructor: the compiled evaluator, or null, plus the error text. When
 * compilation yielded no evaluator, the display text falls back to the raw text and Evaluate
 * returns 0.0.
 */
namespace App.Tables
{
    using App.Elements;
    using App.Facility;
    using App.Memory;
    using AutoCompleteProviders;
    using Engine;

    using Dorvetec.DorvetecEnums;

    abstract partial class StepBase
    {
        private class ExpressionHolder
        {
            string expressionText;
            string errorText;

            IExpressionEvaluator expression;

            internal ExpressionHolder(FacilityModel context, string pExpression)
            {
                expressionText = pExpression;
                expression = ExpressionCompiler.Compile(expressionText, context, false, false, true, out errorText);
            }

            internal string GetDisplayText()
            {
                return expression?.ToString() ?? expressionText;
            }

            internal string GetErrorText()
            {
                return errorText;
            }

            internal IExpressionEvaluator GetExpression()
            {
                return expression;
            }

            internal double Evaluate(ObjectRunSpace runSpace)
            {
                if (expression != null)
                {
                    // The run space must be an ElementRunSpace, because its context supplies the
                    // unit conversions; any other run space type makes the cast throw.
                    return (double)expression.GetExpressionValue(null, runSpace, null, default(UnitType), 0, ((ElementRunSpace)runSpace).GetRunSpaceContext().GetUnitConversions(), true,
                        new ThrowingErrorSink());
                }

                return 0.0;
            }
        }
    }
}
