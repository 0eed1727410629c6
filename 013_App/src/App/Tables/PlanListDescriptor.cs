/*
 * Key-state list property named with the _Plan suffix, reading key values as computed; b adds the
 * key name as display suffix.
 */
using App.Model;
using App.Properties;

namespace App.Tables
{
    internal class PlanListDescriptor : ViewListDescriptorBase
    {
        public PlanListDescriptor(TableKeyProperty fkStateDef, bool b) : base(fkStateDef, PlanSuffix, b) { }
        protected override Table2.ValueSource ViewType { get { return Table2.ValueSource.Computed; } }
        public static readonly string PlanSuffix = "_Plan";
    }
}
