namespace ValueProviders
{
    using Dorvetec;

    /// <summary>
    /// A function defined in a model: a named expression that other expressions call, with the
    /// kind of value it returns and the description shown in the expression editor.
    /// </summary>
    internal class ExpressionFunctionItem
    {
        public ExpressionFunctionItem(string name)
        {
            Name = name ?? string.Empty;
            Description = string.Empty;
            ExpressionText = string.Empty;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>The expression the function returns.</summary>
        public string ExpressionText { get; set; }

        public ExpressionResultType ResultType { get; set; }

        public ExpressionResultType GetResultType() => ResultType;

        public override string ToString() => Name;
    }
}
