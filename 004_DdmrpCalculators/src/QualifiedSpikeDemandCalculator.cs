/*
 * Computes a daily qualified spike demand for every inventory flagged as a decoupling point, over
 * a run of days from the calculation start date, and returns it as a time-indexed output grid.
 * OpenData builds a DataSet from the four input tables and the output table described in
 * _tableInfo, and links the input tables by inventory name. It then reads the start date and day
 * count from the settings. For each decoupling inventory it sums the lead times, builds per-day
 * arrays of order quantities and red zone sizes, and slides a horizon window over the orders. Any
 * failed conversion or check ends the call with a failed result that carries the message, and
 * GetDataTable and GetDataColumn only work once OpenData has filled the DataSet.
 */
using System;
using System.Data;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;

namespace DdmrpCalculators
{
    public class QualifiedSpikeDemandCalculator : IGridDataImporter
    {
        /// <summary>
        /// Filled by OpenData through TryCreateDataSetFromLocalTables and null until then, so the
        /// lookup helpers below depend on OpenData having run first.
        /// </summary>
        private DataSet _dataSet;

        /// <summary>
        /// Required tables and their typed columns: four inputs and the QualifiedSpikeDemand
        /// output. The Table enum and the per-table column enums address tables and columns by
        /// position, so the order of these entries and of their columns must stay in step with
        /// those enums.
        /// </summary>
        private readonly TableInfo[] _tableInfo =
        {
            new TableInfo
            {
                TableName = Properties.Resources.TableName_Inventories,
                TableType = TableType.Input,
                RequiredColumns = new[]
                {
                    new GridDataColumnInfo
                    {
                        // Every input table has InventoryName as its first column, and it is the
                        // key that the relations in OpenData join on.
                        Name = Properties.Resources.TableColumnName_InventoryName,
                        Type = typeof (string)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_DecouplingPoint,
                        Type = typeof (bool)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_SpikeHorizonFactor,
                        Type = typeof (double)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_SpikeHorizonConstant,
                        Type = typeof (double)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_SpikeThresholdFactor,
                        Type = typeof (double)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_SpikeThresholdConstant,
                        Type = typeof (double)
                    }
                }
            },
            new TableInfo
            {
                TableName = Properties.Resources.TableName_SalesOrders,
                TableType = TableType.Input,
                RequiredColumns = new[]
                {
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_InventoryName,
                        Type = typeof (string)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_DueDate,
                        Type = typeof (DateTime)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_Quantity,
                        Type = typeof (double)
                    }
                }
            },
            new TableInfo
            {
                TableName = Properties.Resources.TableName_DecoupledLeadTimes,
                TableType = TableType.Input,
                RequiredColumns = new[]
                {
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_InventoryName,
                        Type = typeof (string)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_DecoupledLeadTime,
                        Type = typeof (double)
                    }
                }
            },
            new TableInfo
            {
                TableName = Properties.Resources.TableName_BufferZoneSizes,
                TableType = TableType.Input,
                RequiredColumns = new[]
                {
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_InventoryName,
                        Type = typeof (string)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_Date,
                        Type = typeof (DateTime)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_RedZoneSize,
                        Type = typeof (double)
                    }
                }
            },
            new TableInfo
            {
                TableName = Properties.Resources.TableName_QualifiedSpikeDemand,
                TableType = TableType.Output,
                RequiredColumns = new[]
                {
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_InventoryName,
                        Type = typeof (string)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_Date,
                        Type = typeof (DateTime)
                    },
                    new GridDataColumnInfo
                    {
                        Name = Properties.Resources.TableColumnName_Quantity,
                        Type = typeof (double)
                    }
                }
            }
        };

        /// <summary>
        /// The context is not used, and all the work happens in OpenData.
        /// </summary>
        public QualifiedSpikeDemandCalculator(IGridDataImporterContext context)
        {}

        /// <summary>
        /// Builds a one-line summary of the two settings. Convert.ToString turns a null value into
        /// an empty string, so a missing setting and an empty one both show as Default.
        /// </summary>
        public string GetDataSummary(IGridDataSummaryContext context)
        {
            var calculationStartDateString = Convert.ToString(context.Settings.Properties["CalculationStartDate"].Value);
            var numberOfDaysString = Convert.ToString(context.Settings.Properties["NumberOfDays"].Value);
            return $"{Properties.Resources.DisplayName_QualifiedSpikeDemandCalculator_CalculationStartDate} = {(string.IsNullOrEmpty(calculationStartDateString) ? "Default" : calculationStartDateString)}, {Properties.Resources.DisplayName_QualifiedSpikeDemandCalculator_NumberOfDays} = {(string.IsNullOrEmpty(numberOfDaysString) ? "Default" : numberOfDaysString)}";
        }

        public OpenImportDataResult OpenData(IGridDataOpenImportDataContext context)
        {
            string failureMessage;
                // Only a binding to the output table is accepted, and the name comparison is
                // ordinal and ignores case.
                if (string.Compare(context.TableName, Properties.Resources.TableName_QualifiedSpikeDemand, StringComparison.OrdinalIgnoreCase) != 0) 
            {
                return OpenImportDataResult.Failed(string.Format(Properties.Resources.Error_InvalidImportBinding, Properties.Resources.TableName_QualifiedSpikeDemand));
            }
            // On success _dataSet holds one DataTable for each _tableInfo entry, which the
            // enum-based helpers then index.
            if (!context.TryCreateDataSetFromLocalTables(_tableInfo, out _dataSet, out failureMessage)) 
            {
                return OpenImportDataResult.Failed(failureMessage);
            }
            // Inventory names must be unique so that each inventory row can be the single parent
            // in the relations added next.
            if (!GetDataTable(Table.Inventories).TryAddUniqueConstraint(new [] {GetDataColumn(InventoriesTableColumn.InventoryName)}, true, out _, out failureMessage))
            {
                return OpenImportDataResult.Failed(failureMessage);
            }
            // Adds three relations from Inventories.InventoryName, in this order: to sales orders,
            // to decoupled lead times, then to buffer zone sizes. The loop later reads them by
            // position as Relations[0], [1] and [2], so reordering these calls changes which child
            // rows are read. The || chain stops at the first failure and leaves its message in
            // failureMessage.
            if (!_dataSet.TryAddRelation(new[] { GetDataColumn(InventoriesTableColumn.InventoryName)}, new []{GetDataColumn(SalesOrdersTableColumn.InventoryName)}, out _, out failureMessage) 
                || !_dataSet.TryAddRelation(new [] { GetDataColumn(InventoriesTableColumn.InventoryName)}, new []{GetDataColumn(DecoupledLeadTimesTableColumn.InventoryName)}, out _, out failureMessage)
                || !_dataSet.TryAddRelation(new [] { GetDataColumn(InventoriesTableColumn.InventoryName)}, new []{GetDataColumn(BufferZoneSizesTableColumn.InventoryName)}, out _, out failureMessage))
            {
                return OpenImportDataResult.Failed(failureMessage);
            }
            DateTime calculationStartDate;
            int numberOfDays;
            // Both settings are resolved against the run setup, and the second is only read if the
            // first succeeds.
            if (!context.Settings.TryGetCalculationStartDatePropertyValue(context.RunSetup, out calculationStartDate, out failureMessage)
                || !context.Settings.TryGetNumberOfDaysPropertyValue(context.RunSetup, out numberOfDays, out failureMessage))
            {
                return OpenImportDataResult.Failed(failureMessage);
            }
            var inventoriesTable = GetDataTable(Table.Inventories);
            var inventoriesRows = inventoriesTable.Rows;
            for (var i = 0; i < inventoriesRows.Count; i++)
            {
                var inventoriesRow = inventoriesRows[i];
                var inventoryName = Convert.ToString(inventoriesRow[GetDataColumn(InventoriesTableColumn.InventoryName)]);
                // Inventories that are not flagged as decoupling points produce no output rows.
                if (Convert.ToBoolean(inventoriesRow[GetDataColumn(InventoriesTableColumn.DecouplingPoint)]))
                {
                    var decoupledLeadTime = 0;
                    try
                    {
                        // The decoupled lead time is the sum of all matching DecoupledLeadTimes
                        // rows, each of which must be a non-negative integer, and an inventory
                        // with no such rows gets 0. A bad value throws inside the lambda, which
                        // stops Sum, and the catch below turns it into a failed result.
                        decoupledLeadTime = inventoriesRow.GetChildRows(_dataSet.Relations[1]).Select(dataRow =>
                            {
                                int result;
                                string localFailureMessage;
            
                                if (!dataRow.TryConvertToNonNegativeInteger(GetDataColumn(DecoupledLeadTimesTableColumn.DecoupledLeadTime), out result, out localFailureMessage))
                                {
                                    throw new Exception(localFailureMessage);
                                }
                                return result;
                            }
                        ).Sum();
                    }
                    catch (Exception e)
                    {
                        return OpenImportDataResult.Failed(e.Message);
                    }
                    double spikeHorizonFactor;
                    int spikeHorizonConstant;
                    double spikeThresholdFactor;
                    double spikeThresholdConstant;
                    // The horizon constant must be a non-negative integer and the other three must
                    // be non-negative doubles. The first conversion that fails sets
                    // failureMessage.
                    if (!inventoriesRow.TryConvertToNonNegativeDouble(GetDataColumn(InventoriesTableColumn.SpikeHorizonFactor), out spikeHorizonFactor, out failureMessage)
                        || !inventoriesRow.TryConvertToNonNegativeInteger(GetDataColumn(InventoriesTableColumn.SpikeHorizonConstant), out spikeHorizonConstant, out failureMessage)
                        || !inventoriesRow.TryConvertToNonNegativeDouble(GetDataColumn(InventoriesTableColumn.SpikeThresholdFactor), out spikeThresholdFactor, out failureMessage)
                        || !inventoriesRow.TryConvertToNonNegativeDouble(GetDataColumn(InventoriesTableColumn.SpikeThresholdConstant), out spikeThresholdConstant, out failureMessage))
                    {
                        return OpenImportDataResult.Failed(failureMessage);
                    }
                    // Horizon length in days, rounded with Math.Round's default round-half-to-even
                    // rule. Example: lead time 10, factor 0.5 and constant 2 give 7, while lead
                    // time 10, factor 0.25 and constant 0 give 2.5, which rounds to 2.
                    var orderSpikeHorizon = (int) Math.Round(decoupledLeadTime * spikeHorizonFactor + spikeHorizonConstant);
                    double[] salesOrders = null;
                    try
                    {
                        // Makes one slot per day from start+1 to start+numberOfDays+H-1, where H
                        // is orderSpikeHorizon, so index k holds the orders due on start+k+1. NaN
                        // placeholders for every day come first and GroupBy keeps first-seen key
                        // order, so matching order dates fold into those slots in ascending date
                        // order. Example: numberOfDays 5 and H 3 give 7 placeholders, start+1 to
                        // start+7, and the filter keeps dates from start+1 up to but not including
                        // start+8.
                        salesOrders = Enumerable.Range(1, numberOfDays + orderSpikeHorizon - 1).Select(j => Tuple.Create(calculationStartDate.AddDays(j), double.NaN))
                        .Concat(inventoriesRow.GetChildRows(_dataSet.Relations[0]).Select(dataRow =>
                            {
                                var date = dataRow.ConvertToDate(GetDataColumn(SalesOrdersTableColumn.DueDate));
                                double result;
                                string localFailureMessage;
                                if (!dataRow.TryConvertToNonNegativeDouble(GetDataColumn(SalesOrdersTableColumn.Quantity), out result, out localFailureMessage))
                                {
                                    throw new Exception(localFailureMessage);
                                }
                                return Tuple.Create(date, result);
                            }
                        ))
                        .Where(tuple => tuple.Item1.CompareTo(calculationStartDate.AddDays(1)) >= 0 && tuple.Item1.CompareTo(calculationStartDate.AddDays(numberOfDays + orderSpikeHorizon)) < 0)
                        .GroupBy(tuple => tuple.Item1)
                        .Select(grouping => grouping.Aggregate(double.NaN, (sum, next) => double.IsNaN(sum) ? next.Item2 : sum + next.Item2))
                        .Select(value => double.IsNaN(value) ? 0 :value)
                        .ToArray();
                    }
                    catch (Exception e)
                    {
                        return OpenImportDataResult.Failed(e.Message);
                    }
                    double[] redZoneSize = null;
                    try
                    {
                        // Uses the same pattern for red zone sizes but starts on the start date
                        // itself: index j holds the summed red zone size for start+j. There are
                        // exactly numberOfDays slots, and days with no rows are set to 0.
                        redZoneSize = Enumerable.Range(0, numberOfDays).Select(j => Tuple.Create(calculationStartDate.AddDays(j), double.NaN))
                        .Concat(inventoriesRow.GetChildRows(_dataSet.Relations[2]).Select(dataRow =>
                        {
                            var date = dataRow.ConvertToDate(GetDataColumn(BufferZoneSizesTableColumn.Date));
                            double result;
                            string localFailureMessage;
                            if (!dataRow.TryConvertToNonNegativeDouble(GetDataColumn(BufferZoneSizesTableColumn.RedZoneSize), out result, out localFailureMessage))
                            {
                                throw new Exception(localFailureMessage);
                            }
                            return Tuple.Create(date, result);
                        }
                        ))
                        .Where(tuple => tuple.Item1.CompareTo(calculationStartDate) >= 0 && tuple.Item1.CompareTo(calculationStartDate.AddDays(numberOfDays)) < 0)
                        .GroupBy(tuple => tuple.Item1)
                        .Select(grouping => grouping.Aggregate(double.NaN, (sum, next) => double.IsNaN(sum) ? next.Item2 : sum + next.Item2))
                        .Select(value => double.IsNaN(value) ? 0 : value)
                        .ToArray();
                    }
                    catch (Exception e)
                    {
                        return OpenImportDataResult.Failed(e.Message);
                    }
                    // NaN never equals any threshold, so the first day always takes the full-sum
                    // branch.
                    var prevOrderSpikeThreshold = double.NaN;
                    var prevQualifiedSpikeDemand = double.NaN;
                    for (var j = 0; j < numberOfDays; j++)
                    {
                        // The threshold for day j depends on that day's red zone size. Day j's
                        // window covers salesOrders indices j to j+H-1, meaning orders due from
                        // start+j+1 to start+j+H. The highest index reached, numberOfDays+H-2, is
                        // the last slot of salesOrders.
                        var orderSpikeThreshold = redZoneSize[j] * spikeThresholdFactor + spikeThresholdConstant;
                        double qualifiedSpikeDemand;
                        if (orderSpikeThreshold != prevOrderSpikeThreshold)
                        {
                            // Recomputes the whole window whenever the threshold changes. Only
                            // orders strictly greater than the threshold count, and the total is
                            // rounded.
                            qualifiedSpikeDemand = Math.Round(Enumerable.Range(j, orderSpikeHorizon).Select(k => salesOrders[k] > orderSpikeThreshold ? salesOrders[k] : 0).Sum());
                        }
                        else
                        {
                            // With an unchanged threshold the window slides by one day: it drops
                            // index j-1 if that order qualified and adds the new last index j-1+H
                            // if that one qualifies. Example with H 3, threshold 50 and orders 10,
                            // 60, 70, 20, 80: day 0 sums 60 and 70 to 130. Day 1 drops 10 and adds
                            // 20, neither of which counts, so it stays 130. Day 2 drops 60 and
                            // adds 80, giving 150.
                            qualifiedSpikeDemand = prevQualifiedSpikeDemand - (salesOrders[j - 1] > orderSpikeThreshold ? salesOrders[j - 1] : 0) + (salesOrders[j - 1 + orderSpikeHorizon] > orderSpikeThreshold ? salesOrders[j - 1 + orderSpikeHorizon] : 0);
                        }
                        // Values are added by position in the output table's column order:
                        // inventory name, then the date with its time of day cleared, then the
                        // quantity.
                        GetDataTable(Table.QualifiedSpikeDemand).Rows.Add(inventoryName, calculationStartDate.Date.AddDays(j), qualifiedSpikeDemand);
                        // Both values carry over to the next day so that it can choose between
                        // sliding and recomputing.
                        prevOrderSpikeThreshold = orderSpikeThreshold;
                        prevQualifiedSpikeDemand = qualifiedSpikeDemand;
                    }
                }
            }
            // The rows of every decoupling inventory sit in the one output table, and the time
            // index starts at the calculation start date with one-day steps.
            return new OpenImportDataResult
            {
                Result = GridDataOperationResult.Success,
                Records = new GridDataRecords(GetDataTable(Table.QualifiedSpikeDemand)),
                TimeIndexedGridDataInfo = new TimeIndexedGridDataInfo(true, calculationStartDate, 1, TimeUnit.Days)
            };
        }

        public void Dispose()
        {}

        /// <summary>
        /// Casts the enum to a table position in _dataSet, so it only works after OpenData has
        /// created the DataSet.
        /// </summary>
        private DataTable GetDataTable(Table table) => _dataSet.Tables[(int) table];

        /// <summary>
        /// Each overload finds a column by its enum position within the matching table.
        /// </summary>
        private DataColumn GetDataColumn(InventoriesTableColumn column) => _dataSet.Tables[(int) Table.Inventories].Columns[(int) column];
        
        private DataColumn GetDataColumn(SalesOrdersTableColumn column) => _dataSet.Tables[(int) Table.SalesOrders].Columns[(int) column];
        
        private DataColumn GetDataColumn(DecoupledLeadTimesTableColumn column) => _dataSet.Tables[(int) Table.DecoupledLeadTimes].Columns[(int) column];
        
        private DataColumn GetDataColumn(BufferZoneSizesTableColumn column) => _dataSet.Tables[(int) Table.BufferZoneSizes].Columns[(int) column];
        
        private DataColumn GetDataColumn(QualifiedSpikeDemandTableColumn column) => _dataSet.Tables[(int) Table.QualifiedSpikeDemand].Columns[(int) column];

        /// <summary>
        /// Column positions in the BufferZoneSizes table, in the same order as its _tableInfo
        /// entry.
        /// </summary>
        private enum BufferZoneSizesTableColumn
        {
            InventoryName,
            Date,
            RedZoneSize
        }

        /// <summary>
        /// Column positions in the DecoupledLeadTimes table, in the same order as its _tableInfo
        /// entry.
        /// </summary>
        private enum DecoupledLeadTimesTableColumn
        {
            InventoryName,
            DecoupledLeadTime
        }

        /// <summary>
        /// Column positions in the Inventories table, in the same order as its _tableInfo entry.
        /// </summary>
        private enum InventoriesTableColumn
        {
            InventoryName,
            DecouplingPoint,
            SpikeHorizonFactor,
            SpikeHorizonConstant,
            SpikeThresholdFactor,
            SpikeThresholdConstant
        }

        /// <summary>
        /// Column positions in the output table, which Rows.Add in OpenData also relies on.
        /// </summary>
        private enum QualifiedSpikeDemandTableColumn
        {
            InventoryName,
            Date,
            Quantity
        }

        /// <summary>
        /// Column positions in the SalesOrders table, in the same order as its _tableInfo entry.
        /// </summary>
        private enum SalesOrdersTableColumn
        {
            InventoryName,
            DueDate,
            Quantity
        }

        /// <summary>
        /// Table positions in _dataSet, in the same order as the entries of _tableInfo.
        /// </summary>
        private enum Table
        {
            Inventories,
            SalesOrders,
            DecoupledLeadTimes,
            BufferZoneSizes,
            QualifiedSpikeDemand
        }
    }
}
