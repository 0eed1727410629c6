/*
 * Mutable structs: ItemPair holds primary and secondary items, and StepContext adds a source and a
 * label.
 */
namespace Licensing
{
    internal struct ItemPair
    {
        public ParameterGrid.qb Primary;
        public ParameterGrid.qb Secondary;
    }

    internal struct StepContext
    {
        public Q.Qz Source;
        public ItemPair Pair;
        public string Label;
    }
}
