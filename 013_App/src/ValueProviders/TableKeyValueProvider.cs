using System.Collections.Generic;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Tables;

namespace ValueProviders
{
    /// <summary>
    /// Lists the string value of one column for each row in a table's name store, returning an
    /// empty array when the table or the column is null.
    /// </summary>
    internal class TableKeyValueProvider : IValueSource
    {
        private Table2 table;
        private PropertyDefinition column;

        public TableKeyValueProvider(Table2 table, PropertyDefinition column)
        {
            this.table = table;
            this.column = column;
        }

        public string[] GetValuesUnder(FacilityModel model)
        {
            List<string> values = new List<string>();
            if (table != null && column != null)
            {
                foreach (TableRow row in table.GetNameStore().GetRows())
                {
                    // column.Index selects the cell in each row; values follow GetRows order, and
                    // duplicates and empty strings are kept.
                    values.Add(row[column.Index].StringValue);
                }
            }
            return values.ToArray();
        }
    }
}
