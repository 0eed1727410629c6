/*
 * Computes a decoupled lead time for every inventory row and returns the results as the output
 * table bound to this importer. OpenData first loads the input tables and an empty output table
 * into _dataSet. It then adds primary keys and one relation so rows can be looked up with Find and
 * GetChildRows, and walks each inventory's component tree with an explicit stack. An inventory's
 * result is its own lead time plus the largest result among its component inventories that are not
 * decoupling points, so components must finish before their parents. The enum-based helpers at the
 * end turn enum values into table and column indexes, which works only after OpenData has built
 * _dataSet.
 */
namespace DdmrpCalculators
{
    using DdmrpCalculators.Properties;
    using GalteZa.Extensions;
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides utilities for the calculation of decoupled lead times.
    /// </summary>
    public class DecoupledLeadTimesCalculator : IGridDataImporter, IDisposable
    {
        /// <summary>
        /// Defines columns in the <see cref="Table.DecoupledLeadTimes"/> table.
        /// </summary>
        private enum DecoupledLeadTimesTableColumn
        {
            /// <summary>
            /// Values are used as column indexes, so their order must match the RequiredColumns of
            /// the output entry in _tableInfo.
            /// </summary>
            InventoryName,
            DecoupledLeadTime
        }

        /// <summary>
        /// Defines columns in the <see cref="Table.Inventories"/> table.
        /// </summary>
        private enum InventoriesTableColumn
        {
            /// <summary>
            /// GetDataColumn uses these values as column indexes, so this order must stay equal to
            /// the order of the Inventories RequiredColumns in _tableInfo.
            /// </summary>
            InventoryName,
            MaterialName,
            SiteObjectName,
            Manufactured,
            DecouplingPoint,
            LeadTime
        }

        /// <summary>
        /// Defines columns in the <see cref="Table.Materials"/> table.
        /// </summary>
        private enum MaterialsTableColumn
        {
            MaterialName
        }

        /// <summary>
        /// Defines columns in the <see cref="Table.ProductStructure"/> table.
        /// </summary>
        private enum ProductStructureTableColumn
        {
            /// <summary>
            /// The order matches the ProductStructure RequiredColumns, since the values are used as
            /// column indexes.
            /// </summary>
            ParentMaterialName,
            ComponentMaterialName
        }

        /// <summary>
        /// Defines tables used in the calculator.
        /// </summary>
        private enum Table
        {
            /// <summary>
            /// Values are used as indexes into _dataSet.Tables, which holds tables in the order of
            /// _tableInfo, so both lists must keep the same order.
            /// </summary>
            Materials,
            ProductStructure,
            Inventories,
            DecoupledLeadTimes
        }

        /// <summary>
        /// Holds a dataset containing the calculator's tables.
        /// </summary>
        private DataSet _dataSet;

        /// <summary>
        /// Defines input and output tables used in the calculator.
        /// </summary>
        private readonly TableInfo[] _tableInfo = new TableInfo[]
        {
            new TableInfo
            {
                // Tables are created and added in this array's order. The output entry gets its
                // columns but no rows from the local table, and OpenData fills it.
                TableName = Resources.TableName_Materials,
                TableType = TableType.Input,
                RequiredColumns = new GridDataColumnInfo[]
                {
                    new GridDataColumnInfo { Name = Resources.TableColumnName_MaterialName, Type = typeof(string) },
                }
            },
            new TableInfo
            {
                TableName = Resources.TableName_ProductStructure,
                TableType = TableType.Input,
                RequiredColumns = new GridDataColumnInfo[]
                {
                    new GridDataColumnInfo { Name = Resources.TableColumnName_ParentMaterialName, Type = typeof(string) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_ComponentMaterialName, Type = typeof(string) },
                }
            },
            new TableInfo
            {
                TableName = Resources.TableName_Inventories,
                TableType = TableType.Input,
                RequiredColumns = new GridDataColumnInfo[]
                {
                    new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_MaterialName, Type = typeof(string) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_SiteObjectName, Type = typeof(string) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_Manufactured, Type = typeof(bool) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_DecouplingPoint, Type = typeof(bool) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_LeadTime, Type = typeof(double) }
                }
            },
            new TableInfo
            {
                TableName = Resources.TableName_DecoupledLeadTimes,
                TableType = TableType.Output,
                RequiredColumns = new GridDataColumnInfo[]
                {
                    new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_DecoupledLeadTime, Type = typeof(double) }
                }
            },
        };

        /// <summary>
        /// The context is not stored; all state is built by OpenData.
        /// </summary>
        public DecoupledLeadTimesCalculator(IGridDataImporterContext context)
        {
        }

        /// <summary>
        /// No summary text is given.
        /// </summary>
        public string GetDataSummary(IGridDataSummaryContext context)
        {
            return string.Empty;
        }

        public OpenImportDataResult OpenData(IGridDataOpenImportDataContext context)
        {
            // Only a binding to the decoupled lead times table is accepted, compared ordinally and
            // ignoring case; any other table name fails before any data is read.
            if (string.Compare(context.TableName, Resources.TableName_DecoupledLeadTimes, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return OpenImportDataResult.Failed(string.Format(Resources.Error_InvalidImportBinding, Resources.TableName_DecoupledLeadTimes));
            }

            // Builds _dataSet from the local tables, and every later step, including GetDataTable
            // and GetDataColumn, needs it. A missing table, a missing column or a type mismatch
            // ends the import here with that message.
            if (!context.TryCreateDataSetFromLocalTables(_tableInfo, out _dataSet, out string failureMessage))
            {
                return OpenImportDataResult.Failed(failureMessage);
            }

            // Primary keys let Rows.Find look rows up below; Inventories is keyed by material and
            // site, so Find must receive those two values in that order. Rows that repeat a key
            // make adding the constraint fail, and the || chain stops at the first failure with
            // its message.
            if (!GetDataTable(Table.Materials).TryAddUniqueConstraint(new DataColumn[] { GetDataColumn(MaterialsTableColumn.MaterialName) },
                                                                      isPrimaryKey: true,
                                                                      out UniqueConstraint _,
                                                                      out failureMessage) ||
                !GetDataTable(Table.Inventories).TryAddUniqueConstraint(new DataColumn[]
                                                                        {
                                                                            GetDataColumn(InventoriesTableColumn.MaterialName),
                                                                            GetDataColumn(InventoriesTableColumn.SiteObjectName)
                                                                        },
                                                                        isPrimaryKey: true,
                                                                        out UniqueConstraint _,
                                                                        out failureMessage) ||
                !GetDataTable(Table.DecoupledLeadTimes).TryAddUniqueConstraint(new DataColumn[] { GetDataColumn(DecoupledLeadTimesTableColumn.InventoryName) },
                                                                               isPrimaryKey: true,
                                                                               out UniqueConstraint _,
                                                                               out failureMessage))
            {
                return OpenImportDataResult.Failed(failureMessage);
            }

            // This is the only relation added, so _dataSet.Relations[0] in the traversal refers to
            // it; it links each material row to the product structure lines where that material is
            // the parent.
            if (!_dataSet.TryAddRelation(new DataColumn[] { GetDataColumn(MaterialsTableColumn.MaterialName) },
                                         new DataColumn[] { GetDataColumn(ProductStructureTableColumn.ParentMaterialName) },
                                         out DataRelation _,
                                         out failureMessage))
            {
                return OpenImportDataResult.Failed(failureMessage);
            }

            var inventoryDataRows = GetDataTable(Table.Inventories).Rows;
            // Finished inventory rows mapped to their decoupled lead time; a row is added here
            // only after its output row has been written.
            var resultDictionary = new Dictionary<DataRow, int>();
            // Expanded inventory rows mapped to their component inventory rows. A row that is here
            // but not yet in resultDictionary is still waiting on its components, which is what
            // the cycle test relies on.
            var childRowDictionary = new Dictionary<DataRow, DataRow[]>();
            // An explicit depth-first stack replaces recursion; a row stays on it until all of its
            // components are finished.
            var stack = new Stack<DataRow>();

            // Each inventory row that is not already finished starts a traversal, so every row
            // ends with exactly one output row even when no other row uses it as a component.
            for (int i = 0; i < inventoryDataRows.Count; ++i)
            {
                if (!resultDictionary.ContainsKey(inventoryDataRows[i]))
                {
                    stack.Push(inventoryDataRows[i]);

                    while (stack.Count > 0)
                    {
                        // Peek rather than Pop, because the row is visited twice: once to push its
                        // components and again to compute its result after they are done.
                        var inventory = stack.Peek();

                        // A row pushed more than once may already have been finished through
                        // another parent.
                        if (resultDictionary.ContainsKey(inventory))
                        {
                            stack.Pop();
                            continue;
                        }

                        // The first visit expands the row. On the second visit TryGetValue returns
                        // the cached components, and this block is skipped.
                        if (!childRowDictionary.TryGetValue(inventory, out DataRow[] childRows))
                        {
                            try
                            {
                                // A manufactured inventory's components are found from its
                                // material row, then that material's product structure lines,
                                // then, for each line, the inventory of the component material at
                                // the same site. A non-manufactured inventory has none. Key
                                // comparisons follow the data set's case-insensitive setting.
                                childRows = Convert.ToBoolean(inventory[GetDataColumn(InventoriesTableColumn.Manufactured)])
                                            ? GetDataTable(Table.Materials).Rows
                                                                           .Find(inventory[GetDataColumn(InventoriesTableColumn.MaterialName)])
                                                                           .GetChildRows(_dataSet.Relations[0])
                                                                           .Select(componentMaterial =>
                                                                           {
                                                                               // Key values are given in key order: component
                                                                               // material first, then site.
                                                                               var componentInventory = GetDataTable(Table.Inventories).Rows
                                                                                                                                       .Find(new object[]
                                                                                                                                             {
                                                                                                                                                 componentMaterial[GetDataColumn(ProductStructureTableColumn.ComponentMaterialName)],
                                                                                                                                                 inventory[GetDataColumn(InventoriesTableColumn.SiteObjectName)]
                                                                                                                                             });

                                                                               // Every component must have an inventory at the
                                                                               // parent's site; the catch below turns the thrown
                                                                               // message into a failure result.
                                                                               if (componentInventory == null)
                                                                               {
                                                                                   throw new Exception(string.Format(Resources.Error_UnableToFindComponentInventory,
                                                                                                                     inventory[GetDataColumn(InventoriesTableColumn.InventoryName)],
                                                                                                                     componentMaterial[GetDataColumn(ProductStructureTableColumn.ComponentMaterialName)],
                                                                                                                     inventory[GetDataColumn(InventoriesTableColumn.SiteObjectName)]));
                                                                               }

                                                                               return componentInventory;
                                                                           })
                                                                           .ToArray()
                                            : new DataRow[0];
                            }
                            catch (Exception e)
                            {
                                // Any exception during the lookup, including the one thrown above,
                                // ends the whole import with its message and no result table.
                                return OpenImportDataResult.Failed(e.Message);
                            }

                            // Only components without a result are pushed; finished ones are read
                            // straight from resultDictionary when the parent is computed.
                            for (int j = 0; j < childRows.Length; ++j)
                            {
                                var childRow = childRows[j];

                                if (!resultDictionary.ContainsKey(childRow))
                                {
                                    // The row itself, or a component that is already expanded but
                                    // has no result yet (an ancestor of the row), signals a cycle; one
                                    // listed earlier in the same rows signals a repeated component line.
                                    if (childRow == inventory || childRowDictionary.ContainsKey(childRow) || Array.IndexOf(childRows, childRow, 0, j) >= 0)
                                    {
                                        return OpenImportDataResult.Failed(string.Format(Resources.Error_CircularOrDuplicateReferenceDetected,
                                                                                         childRow[GetDataColumn(InventoriesTableColumn.MaterialName)],
                                                                                         GetDataTable(Table.ProductStructure).TableName));
                                    }

                                    // The component is pushed above the parent, so it is finished
                                    // before the parent reaches the top again.
                                    stack.Push(childRow);
                                }
                            }

                            // The row is recorded before it is computed, so the second visit skips
                            // expansion and the cycle test sees this row as in progress.
                            childRowDictionary.Add(inventory, childRows);
                        }

                        // If any component was pushed, it is now on top and this row waits.
                        // Otherwise, or when the row surfaces again, every component has a result
                        // and the row can be computed.
                        if (inventory == stack.Peek())
                        {
                            // The lead time is read through its text and must parse as a whole
                            // non-negative number, so a stored 4 is accepted and 2.5 fails the
                            // import.
                            if (!inventory.TryConvertToNonNegativeInteger(GetDataColumn(InventoriesTableColumn.LeadTime),
                                                                          out int inventoryLeadTime,
                                                                          out failureMessage))
                            {
                                return OpenImportDataResult.Failed(failureMessage);
                            }

                            int maxChildDecoupledLeadTime = 0;

                            // Components that are decoupling points are skipped, so the chain of
                            // lead times stops at them. For example, with its own lead time 2, a
                            // component with result 3 and a decoupling-point component with result
                            // 5, the maximum is 3.
                            for (int j = 0; j < childRows.Length; ++j)
                            {
                                var childRow = childRows[j];

                                if (!Convert.ToBoolean(childRow[GetDataColumn(InventoriesTableColumn.DecouplingPoint)]))
                                {
                                    int childDecoupledLeadTime = resultDictionary[childRow];

                                    if (childDecoupledLeadTime > maxChildDecoupledLeadTime)
                                    {
                                        maxChildDecoupledLeadTime = childDecoupledLeadTime;
                                    }
                                }
                            }

                            var inventoryName = Convert.ToString(inventory[GetDataColumn(InventoriesTableColumn.InventoryName)]);
                            // Continuing the example, 2 + 3 = 5; a row with no counted components
                            // keeps its own lead time.
                            var decoupledLeadTime = inventoryLeadTime + maxChildDecoupledLeadTime;

                            // Values follow the output column order, and the int result is stored
                            // in the double column.
                            GetDataTable(Table.DecoupledLeadTimes).Rows.Add(new object[] { inventoryName, decoupledLeadTime });

                            // Recording the result before popping lets any copies of this row
                            // still deeper on the stack be skipped by the check at the top of the
                            // loop.
                            resultDictionary.Add(inventory, decoupledLeadTime);
                            stack.Pop();
                        }
                    }
                }
            }

            // The records wrap the output table, which now holds one row per inventory.
            return new OpenImportDataResult
            {
                Result = GridDataOperationResult.Success,
                Records = new GridDataRecords(GetDataTable(Table.DecoupledLeadTimes))
            };
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Looks the table up by index, which relies on Table matching the order of _tableInfo;
        /// this works only after OpenData has set _dataSet.
        /// </summary>
        private DataTable GetDataTable(Table table)
        {
            return _dataSet.Tables[(int)table];
        }

        /// <summary>
        /// Each overload picks its table and uses the enum value as the column index.
        /// </summary>
        private DataColumn GetDataColumn(MaterialsTableColumn column)
        {
            return _dataSet.Tables[(int)Table.Materials].Columns[(int)column];
        }

        private DataColumn GetDataColumn(ProductStructureTableColumn column)
        {
            return _dataSet.Tables[(int)Table.ProductStructure].Columns[(int)column];
        }

        private DataColumn GetDataColumn(InventoriesTableColumn column)
        {
            return _dataSet.Tables[(int)Table.Inventories].Columns[(int)column];
        }

        private DataColumn GetDataColumn(DecoupledLeadTimesTableColumn column)
        {
            return _dataSet.Tables[(int)Table.DecoupledLeadTimes].Columns[(int)column];
        }
    }
}
