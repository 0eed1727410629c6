/*
 * Key-state list property with no name or display suffix, reading key values as computed.
 */
using App.Model;
using App.Properties;

namespace App.Tables
{
    internal class ActiveListDescriptor : ViewListDescriptorBase
    {
        public ActiveListDescriptor(TableKeyProperty tableState) : base(tableState, string.Empty, false) { }
        protected override Table2.ValueSource ViewType { get { return Table2.ValueSource.Computed; } }
    }
}
