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

        public AutoCompleteChoice(string text, AutoCompleteChoiceType type, int iconIndex, string description)
            : this(text, type, iconIndex, description, null)
        {
        }

        public string Text { get; }

        /// <summary>The text the choice is found by among the others.</summary>
        public string Id => Text;

        public string A() => Text;

        public AutoCompleteChoiceType Type { get; private set; }

        public int IconIndex { get; private set; }

        /// <summary>The icon index, which tells the kind of entry (-1 for a namespace not yet given one).</summary>
        public int B() => IconIndex;

        public string Description { get; private set; }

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

        public string C() => Description;

        /// <summary>Gives the choice a kind (a namespace entry taking over the function of the same name).</summary>
        public void A(AutoCompleteChoiceType type)
        {
            Type = type;
        }

        /// <summary>Gives the choice a description (one left blank takes the function's of the same name).</summary>
        public void a(string description)
        {
            Description = description ?? string.Empty;
        }

        public bool IsExpressionItem => isExpressionItem;

        public bool HasMembers => hasMembers;

        public bool D() => HasMembers;

        /// <summary>True for a choice listed as an entry of its own (a namespace only leads to its members).</summary>
        public bool c() => IsExpressionItem;

        /// <summary>True when the choice refers back to what is being edited (a value that names its own table).</summary>
        public bool CreatesSelfReferenceLoop { get; set; }

        /// <summary>True for a choice the editor offers but the reference of the public interface leaves out.</summary>
        public bool ExcludeFromPublicInterface { get; set; }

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
