namespace App.Elements
{
    using App.Model;
    using App.Tables;

    /// <summary>
    /// The definition of an exit point of a process step (its normal exit or its alternate one):
    /// each step made from the definition gets its exit as a Connector, which links the step to the
    /// entry point of the step that follows it.
    /// </summary>
    internal class ExcludedItemB : PropertyDefinition
    {
        public ExcludedItemB(string name) : base(name)
        {
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new Connector(this, row);
        }
    }
}
