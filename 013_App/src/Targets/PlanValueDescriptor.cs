/*
 * Shows a state column's plan value: the name gets the _Plan suffix, and values come from the
 * owner table's child collection through a, with the row index and column.
 */
using App.Expressions3;
using App.Model;
using App.Tables;

namespace Targets
{
    internal class PlanValueDescriptor : StateValueDescriptorBase
    {
        public PlanValueDescriptor(StateVariable2 col, IUnitContext indexes) : base(col, indexes, PlanSuffix) { }
        protected internal override object GetValueFrom(TableDefinition world, int inRecordIndex, StateVariable2 column)
        {
            return world.Engine.GetOwnerTable().GetChildCollection().a(inRecordIndex, column);
        }

        public static readonly string PlanSuffix = "_Plan";
    }
}
