/*
 * Keeps one set of query settings and caches a QueryTable per table name, building each on first
 * request. GetTable looks the name up in a shared dictionary; on a miss it copies the current
 * settings under that name with CloneWithName and builds the table from the copy. Clones receive
 * the same cache and schema dictionaries by reference, so every clone reads and fills one common
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;
using BrideLin.Queries;

namespace Querying
{
    internal class TableQueryCache {
        public delegate IQuery<TableRowDataDTO> TableRowQueryDelegate(
            string tableName, 
            TableRowRange range, 
            bool firstFlag,
            bool secondFlag,
            ColumnSort[] sort, 
            ColumnFilterExpression filter, 
            string[] errorColumns, 
            string[] selectedColumns);

        public Func<IQuery, QueryResult<object>> SyncQuery { get; set; }
        public Func<IQuery, Task<QueryResult<object>>> AsyncQuery { get; set; }
        public FileAttributeFlags GetOwner() {
            return owner;
        }

        public void SetOwner(FileAttributeFlags value) {
            owner = value;
        }
        private FileAttributeFlags owner;
        public string TableName { get ; set ; }
        public int? GetRowLimit() {
            return rowLimit;
        }

        public void SetRowLimit(int? value) {
            rowLimit = value;
        }
        private int? rowLimit;
        public int? GetRowOffset() {
            return rowOffset;
        }

        public void SetRowOffset(int? value) {
            rowOffset = value;
        }
        private int? rowOffset;
        public string Alias { get; set; }
        public TableRowQueryDelegate RowQueryFactory { get ; set ; }
        private Dictionary<string, QueryTable> GetTableCache() {
            return tableCache;
        }

        private void SetTableCache(Dictionary<string, QueryTable> value) {
            tableCache = value;
        }
        /// <summary>
        /// Keyed by table name. CloneWithName passes this same instance on, so a table added
        /// through any clone is found by all of them.
        /// </summary>
        private Dictionary<string, QueryTable> tableCache = new();
        public Dictionary<string, TableSchemaDTO> GetSchemas() {
            return schemas;
        }

        public void SetSchemas(Dictionary<string, TableSchemaDTO> value) {
            schemas = value;
        }
        /// <summary>
        /// Also handed to clones by reference rather than copied, so a change made through one is
        /// seen by all.
        /// </summary>
        private Dictionary<string, TableSchemaDTO> schemas = new();
        public string Caption { get; set; }
        public bool GetIsEnabled() {
            return isEnabled;
        }

        public void SetIsEnabled(bool value) {
            isEnabled = value;
        }
        private bool isEnabled;

        /// <summary>
        /// Copies the delegates, alias, caption, row limits and owner, but substitutes the given
        /// name for TableName.
        /// </summary>
        public TableQueryCache CloneWithName(string name) {
            TableQueryCache clone = new() {
                TableName = name,
                SyncQuery = SyncQuery,
                AsyncQuery = AsyncQuery,
                Alias = Alias,
                Caption = Caption,
                RowQueryFactory = RowQueryFactory,
            };
            clone.SetRowLimit(GetRowLimit());
            clone.SetRowOffset(GetRowOffset());
            clone.SetOwner(GetOwner());
            clone.SetTableCache(GetTableCache());
            clone.SetSchemas(GetSchemas());
            return clone;
        }

        /// <summary>
        /// A repeated name returns the cached instance, and the delegates are not called again for
        /// it.
        /// </summary>
        public QueryTable GetTable(string name) {
            QueryTable table;
            if (!(GetTableCache().TryGetValue(name, out table))) {
                TableQueryCache clone = (CloneWithName(name));
                // The synchronous query wins when both are set. Otherwise the asynchronous one is
                // awaited by blocking on its result, and if neither is set, null is passed in.
                table = clone.SyncQuery != null ?
                    QueryTable.A(clone.SyncQuery, clone) :
                    clone.AsyncQuery != null ?
                    QueryTable.A(clone.AsyncQuery, clone, null, null).GetAwaiter().GetResult() :
                    QueryTable.A(null, clone);
                // Storing the result makes later calls for this name return this same object.
                GetTableCache()[name] = table;
            }
            return table;
        }
    }
}
