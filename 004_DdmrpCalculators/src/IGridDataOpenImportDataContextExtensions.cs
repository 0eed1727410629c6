/*
 * Builds a calculator's DataSet from the host's local tables. TryCreateDataSetFromLocalTables
 * creates one DataTable per TableInfo through TryCreateDataTableFromLocalTable and stops at the
 * first failure, passing its message on. Each table gets exactly the required columns, whose
 * source columns are matched by name and type. Rows are copied only for input tables.
 */
namespace DdmrpCalculators
{
    using DdmrpCalculators.Properties;
    using GalteZa.Extensions;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Provides extensions to the <see cref="IGridDataOpenImportDataContext"/> class.
    /// </summary>
    public static class IGridDataOpenImportDataContextExtensions
    {
        /// <summary>
        /// Tries to create a data set from the local tables.
        /// </summary>
        /// <param name="context">The <see cref="IGridDataOpenImportDataContext"/> context.</param>
        /// <param name="tableInfo">An array of table info describing the local tables.</param>
        /// <param name="dataSet">Returns the newly created data set.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the data set was created; otherwise, <see langword="false"/>.</returns>
        public static bool TryCreateDataSetFromLocalTables(this IGridDataOpenImportDataContext context, TableInfo[] tableInfo, out DataSet dataSet, out string failureMessage)
        {
            // Invariant locale and case-insensitive comparison apply to every table added, so key
            // lookups and constraints ignore letter case; for example, "Steel" and "STEEL" count
            // as the same key.
            dataSet = new DataSet("DataSet") { Locale = System.Globalization.CultureInfo.InvariantCulture, CaseSensitive = false };
            failureMessage = null;

            // Tables are added in tableInfo order, so callers can address them by index.
            for (int i = 0; i < tableInfo.Length; ++i)
            {
                if (!context.TryCreateDataTableFromLocalTable(tableInfo[i], out DataTable table, out failureMessage))
                {
                    return false;
                }

                dataSet.Tables.Add(table);
            }

            return true;
        }

        /// <summary>
        /// Tries to create a data table from a local table.
        /// </summary>
        /// <param name="context">The <see cref="IGridDataOpenImportDataContext"/> context.</param>
        /// <param name="tableInfo">The <see cref="TableInfo"/> describing the local table.</param>
        /// <param name="dataTable">Returns the newly created <see cref="DataTable"/>.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the data table was created; otherwise, <see langword="false"/>.</returns>
        public static bool TryCreateDataTableFromLocalTable(this IGridDataOpenImportDataContext context, TableInfo tableInfo, out DataTable dataTable, out string failureMessage)
        {
            // Columns follow the RequiredColumns order and types, so indexes into this table match
            // the TableInfo entry.
            dataTable = new DataTable(tableInfo.TableName);

            for (int i = 0; i < tableInfo.RequiredColumns.Length; ++i)
            {
                dataTable.Columns.Add(tableInfo.RequiredColumns[i].Name, tableInfo.RequiredColumns[i].Type);
            }

            failureMessage = null;

            // The records object is disposed when the block ends, whether the method succeeds or
            // fails.
            using (var localTableRecords = context.GetLocalTableRecords(dataTable.TableName))
            {
                // A null result means the host has no local table with this name.
                if (localTableRecords == null)
                {
                    failureMessage = string.Format(Resources.Error_UnableToFindTable, dataTable.TableName);
                    return false;
                }

                var tableRecordsColumns = localTableRecords.Records.Columns.ToArray();
                var tableRecordsColumnIndexMapping = new Dictionary<DataColumn, int>();

                for (int i = 0; i < tableRecordsColumns.Length; ++i)
                {
                    string name = tableRecordsColumns[i].Name;
                    // Nullable source types are unwrapped, so a nullable double column matches a
                    // required double.
                    Type type = Nullable.GetUnderlyingType(tableRecordsColumns[i].Type) ?? tableRecordsColumns[i].Type;
                    // Source columns whose names match no required column are ignored.
                    DataColumn matchingColumn = dataTable.Columns[name];

                    if (matchingColumn != null)
                    {
                        // A name match with a different type fails at once, for example an int
                        // column where double is required.
                        if (type != matchingColumn.DataType)
                        {
                            failureMessage = string.Format(Resources.Error_ColumnDataTypeMismatch,
                                                           type.ToString(),
                                                           dataTable.TableName,
                                                           matchingColumn.ColumnName,
                                                           matchingColumn.DataType.ToString());

                            return false;
                        }

                        // Maps each required column to its position in the source record for the
                        // copy below.
                        tableRecordsColumnIndexMapping.Add(matchingColumn, i);

                        // Once all required columns are matched, the remaining source columns are
                        // not checked.
                        if (tableRecordsColumnIndexMapping.Count == tableInfo.RequiredColumns.Length)
                        {
                            break;
                        }
                    }
                }

                // At least one required column had no source column; the first unmatched one in
                // table order is reported.
                if (tableRecordsColumnIndexMapping.Count < tableInfo.RequiredColumns.Length)
                {
                    for (int i = 0; i < dataTable.Columns.Count; ++i)
                    {
                        DataColumn column = dataTable.Columns[i];

                        if (!tableRecordsColumnIndexMapping.ContainsKey(column))
                        {
                            failureMessage = string.Format(Resources.Error_UnableToFindTableColumn, dataTable.TableName, column.ColumnName);
                            return false;
                        }
                    }
                }

                // Output tables keep only their columns; the calculator adds their rows.
                if (tableInfo.TableType == TableType.Input)
                {
                    foreach (var localRecord in localTableRecords.Records)
                    {
                        var row = dataTable.NewRow();

                        for (int i = 0; i < dataTable.Columns.Count; ++i)
                        {
                            // Values are read by source position, and null becomes DBNull so the
                            // cell is empty.
                            row[i] = localRecord.GetNativeObject(tableRecordsColumnIndexMapping[dataTable.Columns[i]]) ?? DBNull.Value;
                        }

                        dataTable.Rows.Add(row);
                    }
                }
            }

            return true;
        }
    }
}
