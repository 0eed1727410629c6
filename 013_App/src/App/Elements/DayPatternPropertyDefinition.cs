/*
 * Defines a property whose value names a day pattern. Each row gets a ResourceValueColumn. The
 * choices come from a DayPatternValueProvider built anew on every read of ValueProvider. It lists
 * NullString first, then the environment's day patterns sorted, then the other day-pattern
 * properties sorted by name, never including this one.
 */
using System.Collections.Generic;
using App.Expressions2;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using ValueProviders;
using PropertyGrid;
using App.Model;
using AddInContexts;
using PropertyDefinitionNameAttribute = Dorvetec.Containers.PropertyDefinitionNameAttribute;

namespace App.Elements
{
    [PropertyDefinitionName("DayPatternProperty")]
    class DayPatternPropertyDefinition : PropertyDefinition, IDayPatternReferencePropertyDefinition, GalteZa.IDayPatternReferenceTableColumn
    {
        public DayPatternPropertyDefinition(string name) : base(name)
        {
            duQ = NullString;
            duY = DataFormat.List;
        }

        public override PropertyInstance CreateInstance(TableRow modelEntity)
        {
            return new ResourceValueColumn(this, modelEntity);
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.Gp();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.GQ();
        }

        public override GridItemList GetGridPropertyItemList(GridItemList parentCategory, PropertyGridContext node)
        {
            return this.a(parentCategory, node);
        }

        internal override IValueSource ValueProvider
        {
            get
            {
                // Passing NullString puts it at the head of the choices; a null here would leave
                // the list with no empty entry.
                return new DayPatternValueProvider(this, NullString);
            }
        }
    }
}
