namespace App.Elements
{
    using App.Model;

    /// <summary>
    /// The definition of the entry point of a process step: each step made from the definition
    /// gets its entry as an EntryPointPropertyInstance, which holds the exits of the steps linked
    /// to it.
    /// </summary>
    internal class EntryPointPropertyDefinition : PropertyDefinition
    {
        public EntryPointPropertyDefinition(string name) : base(name)
        {
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new EntryPointPropertyInstance(this, row);
        }
    }
}
