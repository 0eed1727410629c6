using App.Expressions2;
using App.FunctionBases;
using App.Model;

namespace App.Facility
{
    /// <summary>
    /// Property type whose value names where a step keeps a reference it creates (a stock
    /// reservation reference): a variable of the model, of a token, table or agent, or another
    /// property of this type. Its choices come from an AutoCompleteProvider.
    /// </summary>
    internal class ContextEntry : PropertyDefinition
    {
        public ContextEntry(string name) : base(name)
        {
        }

        internal override IValueSource ValueProvider
        {
            get
            {
                return new AutoCompleteProvider(NullString, this);
            }
        }

        /// <summary>Each row holds a MarkerProperty, the kind the stock steps read the reservation through.</summary>
        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new MarkerProperty(this, row);
        }
    }
}
