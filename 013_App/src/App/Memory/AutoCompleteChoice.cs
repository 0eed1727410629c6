namespace App.Memory
{
    using Dorvetec;

    /// <summary>
    /// One entry of the expression editor's completion list: the text offered, what kind of thing it
    /// names (a property, a state, a function, a table, …), its icon, and the help shown beside it.
    /// </summary>
    internal class AutoCompleteChoice
    {
        private bool isExpressionItem;
        private bool hasMembers;
        private bool hasStatisticMembers;
        private bool isStatistic;
        private bool isBuiltIn;
        private bool overloaded;

        public AutoCompleteChoice(string text, AutoCompleteChoiceType type, int iconIndex, string description, string detail)
        {
            Text = text ?? string.Empty;
            Type = type;
            IconIndex = iconIndex;
            Description = description ?? string.Empty;
            Detail = detail;
        }

        public string Text { get; }

        public AutoCompleteChoiceType Type { get; }

        public int IconIndex { get; private set; }

        public string Description { get; }

        /// <summary>Further help (a signature, the description of what the choice names), or null.</summary>
        public string Detail { get; }

        /// <summary>Marks the choice as one that can stand in an expression.</summary>
        public void A(bool value) => SetIsExpressionItem(value);

        public void A(int iconIndex)
        {
            IconIndex = iconIndex;
        }

        /// <summary>Marks the choice as having members (a dot after it offers more choices).</summary>
        public void a(bool value) => SetHasMembers(value);

        public void B(bool value) => SetIsBuiltIn(value);

        public string C() => Detail;

        public bool IsExpressionItem => isExpressionItem;

        public bool HasMembers => hasMembers;

        public bool HasStatisticMembers => hasStatisticMembers;

        public bool IsStatistic => isStatistic;

        public bool IsBuiltIn => isBuiltIn;

        public bool IsOverloaded => overloaded;

        public void SetIsExpressionItem(bool value) => isExpressionItem = value;

        public void SetHasMembers(bool value) => hasMembers = value;

        public void SetHasStatisticMembers(bool value) => hasStatisticMembers = value;

        public void SetIsStatistic(bool value) => isStatistic = value;

        public void SetIsBuiltIn(bool value) => isBuiltIn = value;

        public void SetBuiltIn(bool value) => isBuiltIn = value;

        public void SetOverloaded(bool value) => overloaded = value;

        public override string ToString() => Text;
    }
}
