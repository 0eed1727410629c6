/*
 * Exposes a foreign-key relation as a row's list property; GetListFor asks the editor for the rows
 * linked through the key column, whose HXb is the related table.
 */
using System.ComponentModel;
using App.Properties;
using App.Tables;

namespace App.Model
{
    internal class TableListDescriptor : App.Expressions3.ListDescriptorBase
    {
        private readonly ForeignKeyProperty keyColumn;

        public TableListDescriptor(ForeignKeyProperty keyColumn, bool asRelated) : this(keyColumn, asRelated, false) { }

        /// <summary>
        /// filterToSimpleValues puts the key column name in the display suffix; a null key column
        /// yields an empty base name.
        /// </summary>
        public TableListDescriptor(ForeignKeyProperty keyColumn, bool asRelated, bool filterToSimpleValues)
            : base(BuildName(keyColumn?.HXb?.Name ?? string.Empty, asRelated ? keyColumn?.Name: null), filterToSimpleValues ? keyColumn?.Name: null) { this.keyColumn = keyColumn; }

        /// <summary>
        /// With table Orders and key Customer, a related descriptor is named Orders__Customer;
        /// otherwise it is just Orders.
        /// </summary>
        private static string BuildName(string str1, string str2) { return string.IsNullOrEmpty(str2) ? str1 : (str1 + "__" + str2); }

        protected override IBindingList GetListFor(TableEditor generatedWorld, TableRow me)
        {
            return generatedWorld.GetEditor(me, this.keyColumn);
        }

        public override Table2 Table
        {
            get { return this.keyColumn.HXb; }
        }
    }
}
