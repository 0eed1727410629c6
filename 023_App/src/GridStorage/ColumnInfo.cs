/*
 * Binds one value into a prepared SQLite statement at a fixed index through a supplied callback,
 * so callers only pass the value. SetValue calls the callback only when a statement is present.
 */
using System;
using Microsoft.Data.Sqlite;

namespace GridStorage
{
    internal readonly struct ColumnInfo
    {
        private readonly Action<SQLitePCL.sqlite3_stmt, int, object> setValue;
        private readonly SQLitePCL.sqlite3_stmt statement;
        private readonly int propertyIndex;

        public ColumnInfo(Action<SQLitePCL.sqlite3_stmt, int, object> setValue, SQLitePCL.sqlite3_stmt statement, int propertyIndex)
        {
            this.setValue = setValue;
            this.statement = statement;
            this.propertyIndex = propertyIndex;
        }

        private Action<SQLitePCL.sqlite3_stmt, int, object> ValueSetter => this.setValue;

        private SQLitePCL.sqlite3_stmt Statement => this.statement;

        public int PropertyIndex => this.propertyIndex;

        public void SetValue(object value)
        {
            if (this.Statement != null)
            {
                this.ValueSetter(this.Statement, this.PropertyIndex, value);
            }
        }

        /// <summary>
        /// Empty has no statement and index -1, so SetValue on it does nothing and its no-op
        /// callback is never reached.
        /// </summary>
        public static readonly ColumnInfo Empty = new ColumnInfo(static (sqlite3_stmt, propertyIndex, value) => { }, null, -1);
    }
}
