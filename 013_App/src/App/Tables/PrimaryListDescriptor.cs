/*
 * Key-state list property with no name suffix, reading key values literally; b adds the key name
 * as display suffix.
 */
using App.Model;
using App.Properties;

namespace App.Tables
{
    internal class PrimaryListDescriptor : ViewListDescriptorBase
    {
        public PrimaryListDescriptor(TableKeyProperty fkStateDef, bool b) : base(fkStateDef, string.Empty, b) { }
        protected override Table2.ValueSource ViewType { get { return Table2.ValueSource.Literal; } }
    }
}
