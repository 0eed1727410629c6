/*
 * Shows a state column's primary value under the plain column name, reading it from the owner
 * table's child collection through A.
 */
using App.Expressions3;
using App.Model;
using App.Tables;

namespace Targets
{
    internal class PrimaryValueDescriptor : StateValueDescriptorBase
    {
        public PrimaryValueDescriptor(StateVariable2 col, IUnitContext indexes) : base(col, indexes, string.Empty) { }
        protected internal override object GetValueFrom(TableDefinition world, int inRecordIndex, StateVariable2 column)
        {
            return world.Engine.GetOwnerTable().GetChildCollection().A(inRecordIndex, column);
        }
    }
}
