/*
 * Holds three separate property sets: overall, per table and per column. Each is created empty
 * with the object. Several getters and interface properties expose each set, and all of them
 * return the same instances. Default is one shared instance with empty sets, used as a fallback
 * where no real schema is available.
 */
using App.Definitions;
using GalteZa.Extensions;

namespace App.Support
{
    internal class GridDataSchema : IGridDataSchema
    {
        public AddInPropertySet GetOverallProperties()
        {
            return overallProperties;
        }

        public AddInPropertySet GetTableProperties()
        {
            return tableProperties;
        }

        public AddInPropertySet GetColumnProperties()
        {
            return columnProperties;
        }

        /// <summary>
        /// A, a and B forward to the overall, table and column getters respectively.
        /// </summary>
        public AddInPropertySet A() => GetOverallProperties();

        public AddInPropertySet a() => GetTableProperties();

        public AddInPropertySet B() => GetColumnProperties();

        public AddInPropertySet GetTablePropertySet() => GetTableProperties();

        public AddInPropertySet GetColumnPropertySet() => GetColumnProperties();

        public IAddInProperties OverallProperties
        {
            get
            {
                return GetOverallProperties();
            }
        }

        public IAddInProperties PerTableProperties
        {
            get
            {
                return GetTableProperties();
            }
        }

        public IAddInProperties PerColumnProperties
        {
            get
            {
                return GetColumnProperties();
            }
        }

        private readonly AddInPropertySet overallProperties = new AddInPropertySet();
        private readonly AddInPropertySet tableProperties = new AddInPropertySet();
        private readonly AddInPropertySet columnProperties = new AddInPropertySet();

        /// <summary>
        /// A single instance shared by every caller that falls back to it.
        /// </summary>
        public static readonly GridDataSchema Default = new GridDataSchema();
    }
}
