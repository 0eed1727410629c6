/*
 * Describes a property whose value is picked from a list of external nodes. It creates
 * ExternalNodeProperty instances for a table row and supplies the grid class name, the description
 * and the item list.
 */
using AddInContexts;
using App.Expressions2;
using App.Model;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Containers;
using ValueProviders;

namespace App.Properties
{
    [PropertyDefinitionName("ExternalNodeProperty")]
    internal class ExternalNodePropertyDefinition : PropertyDefinition
    {
        public ExternalNodePropertyDefinition(string name) : base(name)
        {
            this.duQ = NullString;
            this.duY = DataFormat.List;
        }

        [System.Reflection.Obfuscation(Exclude=true)]
        public override string GetGridObjectClassName() => 
            ResourceStrings.pA();

        public override string GetGridObjectDescription() => 
            ResourceStrings.Pz();

        public override PropertyInstance CreateInstance(TableRow row) => 
            new ExternalNodeProperty(this, row);

        /// <summary>
        /// A new provider is built on each read. It is seeded with NullString, so that entry leads
        /// the choice list whenever it is not null.
        /// </summary>
        internal override IValueSource ValueProvider =>
            new ExternalNodeValueProvider(NullString);

        public override GridItemList GetGridPropertyItemList(GridItemList list, PropertyGridContext context) => 
            this.a(list, context);
    }
}
