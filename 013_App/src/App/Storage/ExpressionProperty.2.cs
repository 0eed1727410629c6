using App.Memory;
using Engine;

namespace App.Storage
{
    /// <summary>
    /// The rest of ExpressionProperty: the text compiled against the model when the value compiles.
    /// </summary>
    internal partial class ExpressionProperty
    {
        private IExpressionEvaluator compiledExpression;

        /// <summary>
        /// Checks the value and compiles the expression; null when it compiles, else the compiler's
        /// message. An expression that does not compile leaves nothing compiled.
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
    }
}
