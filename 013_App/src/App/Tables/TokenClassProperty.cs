/*
 * Property definition for a column that holds a token class. Its instances are BindingReference
 * objects on a table row, its grid name and description come from resource strings, and its value
 * choices come from a TokenNameValueProvider.
 */
using AddInContexts;
using App.Expressions2;
using App.Model;
using Dorvetec;
using Dorvetec.Containers;
using Targets;

namespace App.Tables
{
    [PropertyDefinitionName("TokenClassProperty")]
    internal class TokenClassProperty : PropertyDefinition
    {
        public TokenClassProperty(string name) : base(name)
        {
            duQ = "Token";
            duY = DataFormat.List;
        }

        public override PropertyInstance CreateInstance(TableRow row) => new BindingReference(this, row);

        public override string GetGridObjectClassName() => ResourceStrings.aQT();
        public override string GetGridObjectDescription() => ResourceStrings.aQs();

        /// <summary>
        /// A new provider is built each time ValueProvider is read.
        /// </summary>
        internal override IValueSource ValueProvider => new TokenNameValueProvider(NullString);
    }
}
