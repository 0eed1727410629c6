using App.Model;

namespace App.Storage
{
    /// <summary>
    /// The value of an expression property of an object or step: the expression's text as the user
    /// entered it. The text is saved and read back as the property's value; compiling it against the
    /// model and evaluating it while a model runs is the other half of the class.
    /// </summary>
    internal partial class ExpressionProperty : PropertyInstance
    {
        public ExpressionProperty(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }

        /// <summary>
        /// The expression's text as entered.
        /// </summary>
        public string GetExpressionText()
        {
            return HXJ;
        }

        public string GetSourceText() => GetExpressionText();

        public string ExpressionText => GetExpressionText();

        public string Expression => GetExpressionText();

        /// <summary>True while the expression's text is the definition's default.</summary>
        public bool IsDefault() => HasDefaultValue;

        /// <summary>
        /// The expression's text as named in run-time error messages.
        /// </summary>
        public string bD()
        {
            return GetExpressionText();
        }
    }
}
