namespace AddInContexts {

    /// <summary>
    /// Pairs a label with an expression value kind.
    /// </summary>
    internal struct LabelAndKind {
        
        public readonly string Label;

        public readonly global::Engine.ExpressionValue Kind;

        public LabelAndKind(string label, global::Engine.ExpressionValue kind) {
            this.Label = label;
            this.Kind = kind;
        }
    }
}
