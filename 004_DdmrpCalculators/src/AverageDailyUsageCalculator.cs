/*
 * Computes average daily usage per inventory item as a grid importer. OpenData checks that it is
 * bound to the output table, loads the Inventories and Demand input tables into a DataSet, links
 * them by inventory name, and appends one row per item per day to the AverageDailyUsage output
 * table. Each non-Manual item gets a gap-free daily demand array covering its past horizon, the
 * calculation days and its forward horizon. Running window sums over that array give past, forward
 * or weighted blended averages. The enum-indexed helpers read _dataSet, so they work only after
 * OpenData has filled it.
 */
using System;
using System.Data;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using Resources = DdmrpCalculators.Properties.Resources;

namespace DdmrpCalculators
{
    public class AverageDailyUsageCalculator : IGridDataImporter
    {
        /// <summary>
        /// The context is not kept; all inputs come from the context passed to OpenData.
        /// </summary>
        public AverageDailyUsageCalculator(IGridDataImporterContext context) { }

        /// <summary>
        /// Builds a one-line description of the two settings, showing Default for any value that
        /// converts to a null or empty string; the keys must match those added in the definition's
        /// DefineSchema.
        /// </summary>
        public string GetDataSummary(IGridDataSummaryContext context)
        {
            var calculationStartDateString = Convert.ToString(context.Settings.Properties["CalculationStartDate"].Value);
            var numberOfDaysString = Convert.ToString(context.Settings.Properties["NumberOfDays"].Value);

            return string.Format("{0} = {1}, {2} = {3}",
                Resources.DisplayName_AverageDailyUsageCalculator_CalculationStartDate, string.IsNullOrEmpty(calculationStartDateString) ? "Default" : calculationStartDateString,
                Resources.DisplayName_AverageDailyUsageCalculator_NumberOfDays, string.IsNullOrEmpty(numberOfDaysString) ? "Default" : numberOfDaysString
            );
        }

        /// <summary>
        /// Handles inventory rows in table order and appends each item's days in date order; the
        /// first failure for any item stops the whole run with a failed result.
        /// </summary>
        public OpenImportDataResult OpenData(IGridDataOpenImportDataContext context)
        {
            // Table was bound to calculator output as import method.
            if (string.Compare(context.TableName, Resources.TableName_AverageDailyUsage, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return OpenImportDataResult.Failed(string.Format(Resources.Error_InvalidImportBinding, Resources.TableName_AverageDailyUsage));
            }

            // Load data set.
            if (!context.TryCreateDataSetFromLocalTables(_tableInfo, out _dataSet, out var failureMessage))
            {
                // The out call assigns _dataSet, which every later GetDataTable and GetDataColumn
                // call reads; its failure message is returned unchanged.
                return OpenImportDataResult.Failed(failureMessage);
            }

            // Add constraint to Inventories.InventoryName so that we know the combination is valid, then add a relation from Inventories to Demand.
            if (!GetDataTable(Table.Inventories).TryAddUniqueConstraint(new[] { GetDataColumn(InventoriesTableColumn.InventoryName) }, true, out _, out failureMessage) ||
                !_dataSet.TryAddRelation(
                    new[] { GetDataColumn(InventoriesTableColumn.InventoryName) },
                    new[] { GetDataColumn(DemandTableColumn.InventoryName) },
                    out _,
                    out failureMessage))
            {
                // The unique key makes each inventory name identify one row, and the relation lets
                // GetChildRows below collect each item's demand rows by name; if either call
                // fails, the run stops.
                return OpenImportDataResult.Failed(failureMessage);
            }

            // Parse settings.
            if (!context.Settings.TryGetCalculationStartDatePropertyValue(context.RunSetup, out var calculationStartDate, out failureMessage) ||
                !context.Settings.TryGetNumberOfDaysPropertyValue(context.RunSetup, out var numberOfDays, out failureMessage))
            {
                // The first setting that fails to parse supplies the returned message, and because
                // || short-circuits, the second is then not parsed.
                return OpenImportDataResult.Failed(failureMessage);
            }

            // Iterate through all inventory rows.
            var inventoryRows = GetDataTable(Table.Inventories).Rows;
            // Each iteration handles one inventory item on its own, and its output rows are added
            // before the next item starts.
            for (var inventoryIndex = 0; inventoryIndex < inventoryRows.Count; inventoryIndex++)
            {
                var inventoryDataRow = inventoryRows[inventoryIndex];
                var inventoryName = Convert.ToString(inventoryDataRow[GetDataColumn(InventoriesTableColumn.InventoryName)]);

                // Get calculation-specific data.
                if (!inventoryDataRow.TryConvertToAduCalculationType(GetDataColumn(InventoriesTableColumn.AduCalculationType), out var aduCalculationType, out failureMessage))
                {
                    // A value that does not convert fails the whole run rather than skipping the
                    // row.
                    return OpenImportDataResult.Failed(failureMessage);
                }

                // Skip over Manual calculations.
                if (aduCalculationType == AduCalculationType.Manual)
                {
                    // Manual items produce no output rows at all.
                    continue;
                }

                // Parse horizons for use in Past or Forward calculations
                var pastHorizon = 0;
                // A horizon the chosen type does not use stays 0, so the same demand array layout
                // and offsets serve all three types.
                var forwardHorizon = 0;
                // && binds tighter than ||, so each horizon is parsed only for the types that use
                // it; requiring a positive integer keeps the later divisions by pastHorizon and
                // forwardHorizon away from zero.
                if (((aduCalculationType == AduCalculationType.Past) || (aduCalculationType == AduCalculationType.Blended)) && !inventoryDataRow.TryConvertToPositiveInteger(GetDataColumn(InventoriesTableColumn.PastHorizon), out pastHorizon, out failureMessage) ||
                    ((aduCalculationType == AduCalculationType.Forward) || (aduCalculationType == AduCalculationType.Blended)) && !inventoryDataRow.TryConvertToPositiveInteger(GetDataColumn(InventoriesTableColumn.ForwardHorizon), out forwardHorizon, out failureMessage))
                {
                    return OpenImportDataResult.Failed(failureMessage);
                }

                // Parse weights if we're performing a blended calculation.
                var pastWeight = 0d;
                // Weights stay 0 for non-blended types, which never read them.
                var forwardWeight = 0d;
                if (aduCalculationType == AduCalculationType.Blended)
                {
                    // Requiring positive weights keeps the blended denominator pastWeight +
                    // forwardWeight above zero.
                    if (!inventoryDataRow.TryConvertToPositiveDouble(GetDataColumn(InventoriesTableColumn.PastWeight), out pastWeight, out failureMessage) ||
                        !inventoryDataRow.TryConvertToPositiveDouble(GetDataColumn(InventoriesTableColumn.ForwardWeight), out forwardWeight, out failureMessage))
                    {
                        return OpenImportDataResult.Failed(failureMessage);
                    }
                }

                // Tabulate demand quantities by day for the given inventory item.
                double[] demand = null;
                // Exceptions raised while reading demand rows, including the one thrown for a bad
                // quantity, become a failed result in the catch below.
                try
                {
                    // Builds pastHorizon + numberOfDays + forwardHorizon - 1 daily totals, where
                    // index 0 is calculationStartDate minus pastHorizon days. One NaN placeholder
                    // per day comes first, so GroupBy, which keeps first-seen order, yields days
                    // in date order even when demand rows are unsorted. The NaN-seeded aggregate
                    // takes the first real quantity in place of NaN and sums the rest, and days
                    // with no demand stay NaN and become 0. Example: pastHorizon 3, numberOfDays 5
                    // and forwardHorizon 0 give 7 entries, for start-3 through start+3.
                    demand = Enumerable.Range(0, pastHorizon + numberOfDays + forwardHorizon - 1)
                        .Select(j => new Tuple<DateTime, double>(calculationStartDate.AddDays(j - pastHorizon), double.NaN)) // includes any blank entries in data so that they'll ultimately come out as zero demand
                        .Concat(inventoryDataRow
                            .GetChildRows(_dataSet.Relations[0])
                            .Select(dataRow =>
                            {
                                // The Where below drops demand rows dated before the first
                                // placeholder day or on or after start + numberOfDays +
                                // forwardHorizon - 1, so only days inside the array are counted.
                                var date = dataRow.ConvertToDate(GetDataColumn(DemandTableColumn.Date));
                                if (!dataRow.TryConvertToNonNegativeDouble(GetDataColumn(DemandTableColumn.Quantity), out var quantity, out failureMessage))
                                {
                                    // The lambda captures failureMessage; throwing carries it out
                                    // of the lazy LINQ chain, which runs during ToArray, to the
                                    // catch below.
                                    throw new Exception(failureMessage);
                                }

                                return new Tuple<DateTime, double>(date, quantity);
                            })
                            .Where(tuple => (tuple.Item1.CompareTo(calculationStartDate.AddDays(-pastHorizon)) >= 0) && (tuple.Item1.CompareTo(calculationStartDate.AddDays(numberOfDays + forwardHorizon - 1)) < 0)))
                        .GroupBy(tuple => tuple.Item1)
                        .Select(grouping => grouping.Aggregate(double.NaN, (sum, next) => double.IsNaN(sum) ? next.Item2 : sum + next.Item2))
                        .Select(value => double.IsNaN(value) ? 0 : value) // convert nonexistent entries to zero demand
                        .ToArray();
                }
                catch (Exception exception)
                {
                    return OpenImportDataResult.Failed(exception.Message);
                }

                // Go through demand quantities and add calculations.
                switch (aduCalculationType)
                {
                    // Past: each day's ADU is the mean of the pastHorizon days before it, kept as
                    // a sliding sum.
                    case AduCalculationType.Past:
                        // Indices 0 to pastHorizon-1 are the pastHorizon days before the start
                        // date, which is the window for day 0.
                        var pastInitialValue = Enumerable.Range(0, pastHorizon).Sum(j => demand[j]);
                        for (var dayIndex = 0; dayIndex < numberOfDays; dayIndex++)
                        {
                            var averageDailyUsage = pastInitialValue / pastHorizon;
                            // Values must follow the output column order InventoryName, Date, Adu;
                            // .Date drops any time of day from the start date.
                            GetDataTable(Table.AverageDailyUsage).Rows.Add(new object[] { inventoryName, calculationStartDate.Date.AddDays(dayIndex), averageDailyUsage });

                            // The window for dayIndex+1 drops demand[dayIndex] and adds
                            // demand[dayIndex+pastHorizon]. The check skips only the update after
                            // the last day, where that index would fall past the array. With
                            // pastHorizon 3 and 7 entries, day 4 gives 4+3 = 7, which is not below
                            // 7.
                            if (dayIndex + pastHorizon < demand.Length)
                            {
                                pastInitialValue += -demand[dayIndex] + demand[dayIndex + pastHorizon];
                            }
                        }

                        break;

                    // Forward: each day's ADU is the mean of forwardHorizon days starting on that
                    // day; pastHorizon is 0 here, so the offsets reduce to dayIndex.
                    case AduCalculationType.Forward:
                        // The first window covers the start date and the following
                        // forwardHorizon-1 days.
                        var forwardInitialValue = Enumerable.Range(pastHorizon, forwardHorizon).Sum(j => demand[j]);
                        for (var dayIndex = 0; dayIndex < numberOfDays; dayIndex++)
                        {
                            var averageDailyUsage = forwardInitialValue / forwardHorizon;
                            GetDataTable(Table.AverageDailyUsage).Rows.Add(new object[] { inventoryName, calculationStartDate.Date.AddDays(dayIndex), averageDailyUsage });

                            // Slides the window one day forward; as in the Past case, only the
                            // update after the last day is skipped. With forwardHorizon 3 and
                            // numberOfDays 5 there are 7 entries, and day 4 gives 0+4+3 = 7.
                            if (pastHorizon + dayIndex + forwardHorizon < demand.Length)
                            {
                                forwardInitialValue += -demand[pastHorizon + dayIndex] + demand[pastHorizon + dayIndex + forwardHorizon];
                            }
                        }

                        break;

                    // Blended keeps both sliding sums and weights their averages; it reuses the
                    // variables declared in the Past and Forward sections, since all switch
                    // sections share one scope.
                    case AduCalculationType.Blended:
                        pastInitialValue = Enumerable.Range(0, pastHorizon).Sum(j => demand[j]);
                        forwardInitialValue = Enumerable.Range(pastHorizon, forwardHorizon).Sum(j => demand[j]);
                        for (var dayIndex = 0; dayIndex < numberOfDays; dayIndex++)
                        {
                            var pastAverageDailyUsage = pastInitialValue / pastHorizon;
                            var forwardAverageDailyUsage = forwardInitialValue / forwardHorizon;
                            // Example: a past average of 10 and a forward average of 20, with
                            // weights 1 and 3, give (10 + 60) / 4 = 17.5.
                            var averageDailyUsage = ((pastAverageDailyUsage * pastWeight) + (forwardAverageDailyUsage * forwardWeight)) / (pastWeight + forwardWeight);

                            GetDataTable(Table.AverageDailyUsage).Rows.Add(new object[] { inventoryName, calculationStartDate.Date.AddDays(dayIndex), averageDailyUsage });

                            // The forward window reaches furthest into the array, so its bound
                            // guards both updates.
                            if (pastHorizon + dayIndex + forwardHorizon < demand.Length)
                            {
                                pastInitialValue += -demand[dayIndex] + demand[dayIndex + pastHorizon];
                                forwardInitialValue += -demand[pastHorizon + dayIndex] + demand[pastHorizon + dayIndex + forwardHorizon];
                            }
                        }

                        break;
                }
            }

            // We're done, return the output table as the view.
            return new OpenImportDataResult
            {
                Result = GridDataOperationResult.Success,
                Records = new GridDataRecords(GetDataTable(Table.AverageDailyUsage)),
                TimeIndexedGridDataInfo = new TimeIndexedGridDataInfo(true, calculationStartDate, 1, TimeUnit.Days),
            };
        }

        public void Dispose() { }

        /// <summary>
        /// Table values index tables by position, so the enum must follow the order of _tableInfo.
        /// </summary>
        private DataTable GetDataTable(Table table)
        {
            return _dataSet.Tables[(int)table];
        }

        /// <summary>
        /// Column enum values index columns by position, so each enum must follow the order of its
        /// table's RequiredColumns.
        /// </summary>
        private DataColumn GetDataColumn(InventoriesTableColumn column)
        {
            return _dataSet.Tables[0].Columns[(int)column];
        }

        private DataColumn GetDataColumn(DemandTableColumn column)
        {
            return _dataSet.Tables[1].Columns[(int)column];
        }

        private DataColumn GetDataColumn(AverageDailyUsageTableColumn column)
        {
            return _dataSet.Tables[2].Columns[(int)column];
        }

        private enum Table { Inventories, Demand, AverageDailyUsage }
        private enum InventoriesTableColumn { InventoryName, AduCalculationType, PastHorizon, ForwardHorizon, PastWeight, ForwardWeight }
        private enum DemandTableColumn { InventoryName, Date, Quantity }
        private enum AverageDailyUsageTableColumn { InventoryName, Date, Adu }

        /// <summary>
        /// Assigned by OpenData and null until then.
        /// </summary>
        private DataSet _dataSet;
        /// <summary>
        /// Horizons and weights are declared as double columns and converted per row in OpenData to
        /// positive integers or doubles; the third entry is the output table that OpenData fills
        /// and returns.
        /// </summary>
        private readonly TableInfo[] _tableInfo = {
            new TableInfo
            {
                TableName = Resources.TableName_Inventories,
                TableType = TableType.Input,
                RequiredColumns = new[]
                {
                    new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_AduCalculationType, Type = typeof(string) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_PastHorizon, Type = typeof(double) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_ForwardHorizon, Type = typeof(double) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_PastWeight, Type = typeof(double) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_ForwardWeight, Type = typeof(double) },
                },
            },
            new TableInfo
            {
                TableName = Resources.TableName_Demand,
                TableType = TableType.Input,
                RequiredColumns = new[]
                {
                    new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_Date, Type = typeof(DateTime) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_Quantity, Type = typeof(double) },
                },
            },
            new TableInfo
            {
                TableName = Resources.TableName_AverageDailyUsage,
                TableType = TableType.Output,
                RequiredColumns = new[]
                {
                    new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_Date, Type = typeof(DateTime) },
                    new GridDataColumnInfo { Name = Resources.TableColumnName_Adu, Type = typeof(double) },
                },
            },
        };
    }
}
