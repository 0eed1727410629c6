/*
 * Holds the settings for querying the tables of one data source: a name, a paging offset and
 * limit, sync or async query callbacks, and per-table caches. GetTable lazily builds a TableView
 * for a table name from a copy of this context renamed to that table, then caches it. Copies share
 * the same cache dictionaries, so views and schemas stored through one copy are seen by every copy
 * made from it.
 */
using Dorvetec.DorvetecEnums;
using BrideLin;
using BrideLin.DTO;
using BrideLin.Enum;
using BrideLin.Queries;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RecordExport
{
    class TableQueryContext
    {
        public delegate IQuery<TableRowDataDTO> TableRowQueryFactory(string name, TableRowRange range, bool count, bool getSchema, ColumnSort[] sort, ColumnFilterExpression filter, string[] errorColumns, string[] selectedColumns);

        public Func<IQuery, QueryResult<object>> QueryFunc { get; set; } = default;
        public Func<IQuery, Task<QueryResult<object>>> AsyncQueryFunc { get; set; } = default;

        public DataSource GetSource() { return source; }
        public void SetSource(DataSource value) { source = value; }
        private DataSource source;

        /// <summary>
        /// Required and init-only, so it must be given in the object initializer and cannot change
        /// afterwards; the same holds for QueryFactory.
        /// </summary>
        public required string Name
        {
            get => name;
            init => name = value;
        }
        private readonly string name;

        public int? GetOffset() { return offset; }
        public void SetOffset(int? value) { offset = value; }
        private int? offset = default;
        public int? GetLimit() { return limit; }
        public void SetLimit(int? value) { limit = value; }
        private int? limit = default;

        public string Key2 { get; set; } = default;

        public required TableRowQueryFactory QueryFactory
        {
            get => queryFactory;
            init => queryFactory = value;
        }
        private readonly TableRowQueryFactory queryFactory;

        public string Label2 { get; set; } = default;

        public bool GetIsLoaded() { return isLoaded; }
        public void SetIsLoaded(bool value) { isLoaded = value; }
        private bool isLoaded = default;

        /// <summary>
        /// Copies every setting under the new name except the loaded flag, which starts false; the
        /// tables and schemas dictionaries are shared by reference rather than duplicated.
        /// </summary>
        public TableQueryContext CloneWithName(string suffix)
        {
            var ds = new TableQueryContext { Name = suffix, QueryFactory = this.QueryFactory };
            ds.SetOffset(this.GetOffset());
            ds.SetLimit(this.GetLimit());
            ds.Key2 = this.Key2;
            ds.QueryFunc = this.QueryFunc;
            ds.AsyncQueryFunc = this.AsyncQueryFunc;
            ds.SetSource(this.GetSource());
            ds.SetTables(this.GetTables());
            ds.SetSchemas(this.GetSchemas());
            ds.Label2 = this.Label2;
            return ds;
        }

        private Dictionary<string, TableView> GetTables() { return tables; }
        private void SetTables(Dictionary<string, TableView> value) { tables = value; }
        private Dictionary<string, TableView> tables = new Dictionary<string, TableView>();

        public Dictionary<string, TableSchemaDTO> GetSchemas() { return schemas; }
        public void SetSchemas(Dictionary<string, TableSchemaDTO> value) { schemas = value; }
        private Dictionary<string, TableSchemaDTO> schemas = new Dictionary<string, TableSchemaDTO>();

        /// <summary>
        /// Returns the cached view for the table and creates it on the first request; each new name
        /// adds an entry to the dictionary that clones share.
        /// </summary>
        public TableView GetTable(string tableName)
        {
            if (!GetTables().TryGetValue(tableName, out var schema))
            {
                var connector = CloneWithName(tableName);

                // The sync callback wins when both are set. The async path blocks the caller until
                // creation completes, and with neither callback the view is made with a null
                // function.
                if (connector.QueryFunc != null)
                {
                    schema = TableView.Create(
                        connector.QueryFunc,
                        connector);
                }
                else if (connector.AsyncQueryFunc != null)
                {
                    schema = TableView.CreateAsync(
                        connector.AsyncQueryFunc,
                        connector, null, null).GetAwaiter().GetResult();
                }
                else
                {
                    schema = TableView.Create(null, connector);
                }
                GetTables()[tableName] = schema;
            }
            return schema;
        }
    }
}
