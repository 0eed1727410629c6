/*
 * Attribute naming the table and column that a member refers to; the constructor sets both once.
 */
using System;

namespace BrideLin
{
    public class TableForeignKeyAttribute : Attribute
    {
        public TableForeignKeyAttribute(string toTableName, string toColumnName)
        {
            ToTableName = toTableName;
            ToColumnName = toColumnName;
        }
        public string ToTableName { get; }

        public string ToColumnName { get; }
    }
}
