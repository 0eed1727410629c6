using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using AutoCompleteProviders;
using Dorvetec.DorvetecEnums;
using Engine;

namespace App.Storage
{
    /// <summary>
    /// The rest of ExpressionProperty: the text compiled against the model (checked when the value
    /// compiles) and evaluated for a run space while the model runs.
    /// </summary>
    internal partial class ExpressionProperty
    {
        private IExpressionEvaluator compiledExpression;

        /// <summary>
        /// Checks the value and compiles the expression; null when it compiles, else the compiler's
        /// message. An expression that does not compile leaves nothing to evaluate.
        /// </summary>
        public override string CompileValue()
        {
            compiledExpression = null;
            string error = base.CompileValue();
            if (error != null || string.IsNullOrWhiteSpace(HXJ))
                return error;
            compiledExpression = ExpressionCompiler.Compile(HXJ, HXm, true, true, true, out error);
            return compiledExpression == null ? error : null;
        }

        /// <summary>
        /// The expression's value for the given run context and object run space; AnyValue when
        /// the expression did not compile.
        /// </summary>
        public ExpressionValue F(IRunSpaceContext context, ObjectRunSpace objectRunSpace)
        {
            if (compiledExpression == null)
                return ExpressionValue.AnyValue;
            return compiledExpression.GetExpressionValue(context, objectRunSpace, null, UnitType.Unspecified, 0, null, false, null);
        }
    }
}
