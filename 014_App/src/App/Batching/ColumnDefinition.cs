/*
 * Immutable pair of a column name and its CLR type, passed around in arrays for table creation,
 * row writes and row reads.
 */
using System;

namespace App.Batching
{
    internal class ColumnDefinition
    {
        private readonly string name;
        private readonly Type columnType;

        public ColumnDefinition(string name, Type columnType)
        {
            this.name = name;
            this.columnType = columnType;
        }

        public string GetName() => this.name;
        public Type GetColumnType() => this.columnType;
    }
}
