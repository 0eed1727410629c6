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
    }
}
