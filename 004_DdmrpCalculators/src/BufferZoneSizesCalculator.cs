/*
 * Computes daily red, yellow and green buffer zone sizes for each inventory marked as a decoupling
 * point, reading five input tables and filling one output table. OpenData does all the work. It
 * rejects any binding other than the buffer zone sizes table, loads the tables described by
 * _tableInfo into _dataSet, and adds key constraints and relations keyed on inventory name. It
 * then reads the start date and day count from the settings. For each decoupling inventory it
 * gathers lead time, demand, buffer profile and adjustment factors, and writes one output row per
 * day. The enums and the GetDataTable and GetDataColumn helpers turn positions in _tableInfo into
 * tables and columns, so they only work once OpenData has assigned _dataSet.
 */
using DdmrpCalculators.Properties;
using GalteZa.Extensions;
using System;
using System.Data;
using System.Linq;
using TimeUnit = GalteZa.TimeUnit;

namespace DdmrpCalculators
{
   public class BufferZoneSizesCalculator : IGridDataImporter
   {
      /// <summary>
      /// Assigned by OpenData when the local tables are loaded; every table and column helper below
      /// reads through it.
      /// </summary>
      private DataSet _dataSet;

      /// <summary>
      /// The five input tables and the one output table, in a fixed order. The Table enum follows
      /// the order of the entries, and each column enum follows the order of its RequiredColumns
      /// array. Reordering anything here means reordering the matching enum as well.
      /// </summary>
      private readonly TableInfo[] _tableInfo = 
         {
            new TableInfo
            {
               TableName = Resources.TableName_Inventories,
               TableType = TableType.Input,
               RequiredColumns = new[]
                  {
                     new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_DecouplingPoint, Type = typeof(bool) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_EstimatedAdu, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_MinimumOrderQuantity, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_DesiredOrderCycle, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_BufferProfileKey, Type = typeof(string) }
                  }
            },
            new TableInfo
            {
               TableName = Resources.TableName_AverageDailyUsage,
               TableType = TableType.Input,
               RequiredColumns = new[]
                  {
                     new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_Date, Type = typeof(DateTime) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_Adu, Type = typeof(double) }
                  }
            },
            new TableInfo
            {
               TableName = Resources.TableName_DecoupledLeadTimes,
               TableType = TableType.Input,
               RequiredColumns = new[]
                  {
                     new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_DecoupledLeadTime, Type = typeof(double) }
                  }
            },
            new TableInfo
            {
               TableName = Resources.TableName_PlannedAdjustmentFactors,
               TableType = TableType.Input,
               RequiredColumns = new[]
                  {
                     new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_StartDate, Type = typeof(DateTime) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_EndDate, Type = typeof(DateTime) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_DemandAdjustmentFactor, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_RedZoneAdjustmentFactor, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_YellowZoneAdjustmentFactor, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_GreenZoneAdjustmentFactor, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_LeadTimeAdjustmentFactor, Type = typeof(double) }
                  }
            },
            new TableInfo
            {
               TableName = Resources.TableName_BufferProfiles,
               TableType = TableType.Input,
               RequiredColumns = new[]
                  {
                     new GridDataColumnInfo { Name = Resources.TableColumnName_Key, Type = typeof(string) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_LeadTimeFactor, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_VariabilityFactor, Type = typeof(double) }
                  }
            },
            new TableInfo
            {
               TableName = Resources.TableName_BufferZoneSizes,
               TableType = TableType.Output,
               RequiredColumns = new[]
                  {
                     new GridDataColumnInfo { Name = Resources.TableColumnName_InventoryName, Type = typeof(string) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_Date, Type = typeof(DateTime) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_RedZoneSize, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_YellowZoneSize, Type = typeof(double) },
                     new GridDataColumnInfo { Name = Resources.TableColumnName_GreenZoneSize, Type = typeof(double) }
                  }
            }
         };

      /// <summary>
      /// Each value's number is the table's position in _tableInfo and is used directly as an index
      /// into _dataSet.Tables.
      /// </summary>
      private enum Table { Inventories, AverageDailyUsage, DecoupledLeadTimes, PlannedAdjustmentFactors, BufferProfiles, BufferZoneSizes }

      /// <summary>
      /// Each column enum's values are positions in the matching RequiredColumns array and are cast
      /// to column indexes by GetDataColumn.
      /// </summary>
      private enum InventoriesTableColumn { InventoryName, DecouplingPoint, EstimatedAdu, MinimumOrderQuantity, DesiredOrderCycle, BufferProfileKey }

      private enum AverageDailyUsageTableColumn { InventoryName, Date, Adu }

      private enum DecoupledLeadTimesTableColumn { InventoryName, DecoupledLeadTime }

      private enum PlannedAdjustmentFactorsTableColumn { InventoryName, StartDate, EndDate, DemandAdjustmentFactor, RedZoneAdjustmentFactor, YellowZoneAdjustmentFactor, GreenZoneAdjustmentFactor, LeadTimeAdjustmentFactor }

      private enum BufferProfilesTableColumn { Key, LeadTimeFactor, VariabilityFactor }

      private enum BufferZoneSizesTableColumn { InventoryName, Date, RedZoneSize, YellowZoneSize, GreenZoneSize }

      /// <summary>
      /// The context is not kept; all state is built in OpenData.
      /// </summary>
      public BufferZoneSizesCalculator(IGridDataImporterContext context)
      {
      }

      /// <summary>
      /// Formats the two settings for display. A setting whose value is null or empty is shown as
      /// Default, since Convert.ToString turns null into an empty string.
      /// </summary>
      public string GetDataSummary(IGridDataSummaryContext context)
      {
         var calculationStartDate = Convert.ToString(context.Settings.Properties["CalculationStartDate"].Value);
         var numberOfDays = Convert.ToString(context.Settings.Properties["NumberOfDays"].Value);

         return string.Format("{0} = {1}, {2} = {3}", Resources.DisplayName_BufferZoneSizesCalculator_CalculationStartDate, string.IsNullOrEmpty(calculationStartDate) ? "Default" : calculationStartDate, Resources.DisplayName_BufferZoneSizesCalculator_NumberOfDays, string.IsNullOrEmpty(numberOfDays) ? "Default" : numberOfDays);
      }

      public OpenImportDataResult OpenData(IGridDataOpenImportDataContext context)
      {
         // Only the buffer zone sizes output table can be bound, with the name compared ignoring
         // case; any other name fails before any data is read.
         if(string.Compare(context.TableName, Resources.TableName_BufferZoneSizes, StringComparison.OrdinalIgnoreCase) != 0)
         {
            return OpenImportDataResult.Failed(string.Format(Resources.Error_InvalidImportBinding, Resources.TableName_BufferZoneSizes));
         }

         if(!IGridDataOpenImportDataContextExtensions.TryCreateDataSetFromLocalTables(context, _tableInfo, out _dataSet, out var failureMessage))
         {
            return OpenImportDataResult.Failed(failureMessage);
         }

         // Duplicate inventory names or buffer profile keys end the import with the constraint's
         // failure message. Rows.Find further down looks up BufferProfiles rows by the table's
         // primary key.
         if(!DataTableExtensions.TryAddUniqueConstraint(GetDataTable(Table.Inventories), new[] { GetDataColumn(InventoriesTableColumn.InventoryName) }, true, out _, out failureMessage) || !DataTableExtensions.TryAddUniqueConstraint(GetDataTable(Table.BufferProfiles), new[] { GetDataColumn(BufferProfilesTableColumn.Key) }, true, out _, out failureMessage))
         {
            return OpenImportDataResult.Failed(failureMessage);
         }

         // These relations link each inventory to its usage, lead time and adjustment rows by
         // name. The loop reaches them as Relations[0], [1] and [2], so they must be added in
         // exactly this order.
         if(!DataSetExtensions.TryAddRelation(_dataSet, new[] { GetDataColumn(InventoriesTableColumn.InventoryName) }, new[] { GetDataColumn(AverageDailyUsageTableColumn.InventoryName) }, out _, out failureMessage) || !DataSetExtensions.TryAddRelation(_dataSet, new[] { GetDataColumn(InventoriesTableColumn.InventoryName) }, new[] { GetDataColumn(DecoupledLeadTimesTableColumn.InventoryName) }, out _, out failureMessage) || !DataSetExtensions.TryAddRelation(_dataSet, new[] { GetDataColumn(InventoriesTableColumn.InventoryName) }, new[] { GetDataColumn(PlannedAdjustmentFactorsTableColumn.InventoryName) }, out _, out failureMessage))
         {
            return OpenImportDataResult.Failed(failureMessage);
         }

         // Both values come from the settings together with the run setup; if either cannot be
         // read, the import fails with that message.
         if(!IGridDataOverallSettingsExtensions.TryGetCalculationStartDatePropertyValue(context.Settings, context.RunSetup, out var calculationStartDate, out failureMessage) || !IGridDataOverallSettingsExtensions.TryGetNumberOfDaysPropertyValue(context.Settings, context.RunSetup, out var numberOfDays, out failureMessage))
         {
            return OpenImportDataResult.Failed(failureMessage);
         }

         var inventoriesTableRows = GetDataTable(Table.Inventories).Rows;

         for(var i = 0; i < inventoriesTableRows.Count; i++)
         {
            var inventoriesTableRow = inventoriesTableRows[i];
            var inventoryName = Convert.ToString(inventoriesTableRow[GetDataColumn(InventoriesTableColumn.InventoryName)]);

            // Inventories that are not decoupling points produce no output rows at all.
            if(Convert.ToBoolean(inventoriesTableRow[GetDataColumn(InventoriesTableColumn.DecouplingPoint)]))
            {
               int decoupledLeadTime;

               try
               {
                  // Sums all of this inventory's lead time rows as non-negative integers. With no
                  // rows the lead time is 0, which makes the red and yellow zones 0. A bad value
                  // is thrown out of the lambda as an exception so that the catch can return its
                  // message.
                  decoupledLeadTime = inventoriesTableRow.GetChildRows(_dataSet.Relations[1]).Select(dataRow => { if(!DataRowExtensions.TryConvertToNonNegativeInteger(dataRow, GetDataColumn(DecoupledLeadTimesTableColumn.DecoupledLeadTime), out var value, out failureMessage)) { throw new Exception(failureMessage); }; return value; }).Sum();
               }
               catch(Exception exception)
               {
                  return OpenImportDataResult.Failed(exception.Message);
               }

               // Estimated ADU and minimum order quantity are read as non-negative doubles, while
               // the desired order cycle must convert to a non-negative integer.
               if(!DataRowExtensions.TryConvertToNonNegativeDouble(inventoriesTableRow, GetDataColumn(InventoriesTableColumn.EstimatedAdu), out var estimatedAdu, out failureMessage) || !DataRowExtensions.TryConvertToNonNegativeDouble(inventoriesTableRow, GetDataColumn(InventoriesTableColumn.MinimumOrderQuantity), out var minimumOrderQuantity, out failureMessage) || !DataRowExtensions.TryConvertToNonNegativeInteger(inventoriesTableRow, GetDataColumn(InventoriesTableColumn.DesiredOrderCycle), out var desiredOrderCycle, out failureMessage))
               {
                  return OpenImportDataResult.Failed(failureMessage);
               }

               // Both factors stay 0 when the profile key has no match. Base and variable stock,
               // and so the red zone, then become 0, and the green zone falls back to the order
               // quantity or order cycle term.
               var bufferProfileLeadTimeFactor = 0.0;
               var bufferProfileVariabilityFactor = 0.0;
               var bufferProfileTableRow = GetDataTable(Table.BufferProfiles).Rows.Find(inventoriesTableRow[GetDataColumn(InventoriesTableColumn.BufferProfileKey)]);

               if(bufferProfileTableRow != null)
               {
                  if(!DataRowExtensions.TryConvertToNonNegativeDouble(bufferProfileTableRow, GetDataColumn(BufferProfilesTableColumn.LeadTimeFactor), out bufferProfileLeadTimeFactor, out failureMessage) || !DataRowExtensions.TryConvertToNonNegativeDouble(bufferProfileTableRow, GetDataColumn(BufferProfilesTableColumn.VariabilityFactor), out bufferProfileVariabilityFactor, out failureMessage))
                  {
                     return OpenImportDataResult.Failed(failureMessage);
                  }
               }

               double[] dailyDemands = null;

               try
               {
                  // Builds one demand per day. A NaN placeholder for every day of the window is
                  // followed by this inventory's usage rows, rows dated outside the window are
                  // dropped, and the rest are grouped by date. The aggregate skips the NaN seed
                  // and placeholder, so real values are summed and a day with none stays NaN and
                  // takes the estimated ADU. Example: rows of 3 and 4 on one day give NaN, NaN, 3,
                  // 7. Because placeholders come first and GroupBy keeps first-appearance order,
                  // element i2 is the demand for the start date plus i2 days.
                  dailyDemands = Enumerable.Range(0, numberOfDays).Select(j => new Tuple<DateTime, double>(calculationStartDate.AddDays(j), double.NaN)).Concat(inventoriesTableRow.GetChildRows(_dataSet.Relations[0]).Select(dataRow => { var dateTime = DataRowExtensions.ConvertToDate(dataRow, GetDataColumn(AverageDailyUsageTableColumn.Date)); if(!DataRowExtensions.TryConvertToNonNegativeDouble(dataRow, GetDataColumn(AverageDailyUsageTableColumn.Adu), out var value, out failureMessage)) { throw new Exception(failureMessage); } return new Tuple<DateTime, double>(dateTime, value); })).Where(tuple => tuple.Item1.CompareTo(calculationStartDate) >= 0 && tuple.Item1.CompareTo(calculationStartDate.AddDays(numberOfDays)) < 0).GroupBy(tuple => tuple.Item1).Select(grouping => grouping.Aggregate(double.NaN, (sum, next) => double.IsNaN(sum) ? next.Item2 : sum + next.Item2)).Select(value => double.IsNaN(value) ? estimatedAdu : value).ToArray();
               }
               catch(Exception exception)
               {
                  return OpenImportDataResult.Failed(exception.Message);
               }

               PlannedAdjustmentFactors[] plannedAdjustmentFactors = null;

               try
               {
                  // Swaps start and end when they are given reversed. It keeps only periods that
                  // overlap the window from the start date to its last day inclusive. Example:
                  // with a start on the 1st and 10 days, a period from the 8th to the 20th is
                  // kept, and one ending the day before the start is dropped.
                  plannedAdjustmentFactors = inventoriesTableRow.GetChildRows(_dataSet.Relations[2]).Select(dataRow => { var startDate = DataRowExtensions.ConvertToDate(dataRow, GetDataColumn(PlannedAdjustmentFactorsTableColumn.StartDate)); var endDate = DataRowExtensions.ConvertToDate(dataRow, GetDataColumn(PlannedAdjustmentFactorsTableColumn.EndDate)); if(startDate.CompareTo(endDate) > 0) { var tempDate = endDate; endDate = startDate; startDate = tempDate; }; if(!DataRowExtensions.TryConvertToNonNegativeDouble(dataRow, GetDataColumn(PlannedAdjustmentFactorsTableColumn.DemandAdjustmentFactor), out var demandFactor, out failureMessage) || !DataRowExtensions.TryConvertToNonNegativeDouble(dataRow, GetDataColumn(PlannedAdjustmentFactorsTableColumn.RedZoneAdjustmentFactor), out var redZoneFactor, out failureMessage) || !DataRowExtensions.TryConvertToNonNegativeDouble(dataRow, GetDataColumn(PlannedAdjustmentFactorsTableColumn.YellowZoneAdjustmentFactor), out var yellowZoneFactor, out failureMessage) || !DataRowExtensions.TryConvertToNonNegativeDouble(dataRow, GetDataColumn(PlannedAdjustmentFactorsTableColumn.GreenZoneAdjustmentFactor), out var greenZoneFactor, out failureMessage) || !DataRowExtensions.TryConvertToNonNegativeDouble(dataRow, GetDataColumn(PlannedAdjustmentFactorsTableColumn.LeadTimeAdjustmentFactor), out var leadTimeFactor, out failureMessage)) { throw new Exception(failureMessage); }; return new PlannedAdjustmentFactors(startDate, endDate, demandFactor, redZoneFactor, yellowZoneFactor, greenZoneFactor, leadTimeFactor); }).Where(p => calculationStartDate.CompareTo(p.EndDate) <= 0 && p.StartDate.CompareTo(calculationStartDate.AddDays(numberOfDays - 1)) <= 0).ToArray();
               }
               catch(Exception exception)
               {
                  return OpenImportDataResult.Failed(exception.Message);
               }

               // Every decoupling inventory gets exactly numberOfDays output rows; with zero days
               // none are written and the import still succeeds.
               for(var i2 = 0; i2 < numberOfDays; i2++)
               {
                  var date = calculationStartDate.AddDays(i2);
                  var demandFactor = 1.0;
                  var redZoneFactor = 1.0;
                  var yellowZoneFactor = 1.0;
                  var greenZoneFactor = 1.0;
                  var leadTimeFactor = 1.0;

                  // Scans from the last kept period back, so when periods overlap, the one later
                  // in the table wins. A day covered by no period keeps every factor at 1.0.
                  for(var j = plannedAdjustmentFactors.Length - 1; j >= 0; j--)
                  {
                     var plannedAdjustmentFactor = plannedAdjustmentFactors[j];

                     if(date.CompareTo(plannedAdjustmentFactor.StartDate) >= 0 && date.CompareTo(plannedAdjustmentFactor.EndDate) <= 0)
                     {
                        demandFactor = plannedAdjustmentFactor.DemandAdjustmentFactor;
                        redZoneFactor = plannedAdjustmentFactor.RedZoneAdjustmentFactor;
                        yellowZoneFactor = plannedAdjustmentFactor.YellowZoneAdjustmentFactor;
                        greenZoneFactor = plannedAdjustmentFactor.GreenZoneAdjustmentFactor;
                        leadTimeFactor = plannedAdjustmentFactor.LeadTimeAdjustmentFactor;

                        break;
                     }
                  }

                  // Example: daily demand 10, both adjustment factors 1, lead time 5, profile lead
                  // time factor 0.5, variability 0.4, order quantity 30 and order cycle 7 give
                  // base stock 25, variable stock 10, red 35, yellow 50, and green max(30, 70, 25)
                  // = 70.
                  var demand = dailyDemands[i2] * demandFactor;
                  var plannedLeadTime = decoupledLeadTime * leadTimeFactor;
                  var baseStock = demand * plannedLeadTime * bufferProfileLeadTimeFactor;
                  var variableStock = baseStock * bufferProfileVariabilityFactor;
                  // Math.Round without a mode rounds midpoints to the even neighbour, so 36.5
                  // becomes 36 and 37.5 becomes 38.
                  var redZoneSize = Math.Round((baseStock + variableStock) * redZoneFactor);
                  var yellowZoneSize = Math.Round(demand * plannedLeadTime * yellowZoneFactor);
                  var greenZoneSize = Math.Round(Math.Max(Math.Max(minimumOrderQuantity, demand * desiredOrderCycle), demand * plannedLeadTime * bufferProfileLeadTimeFactor) * greenZoneFactor);

                  // Values follow the BufferZoneSizesTableColumn order. The written date drops the
                  // time part of the start date, while the factor matching above compares against
                  // the full start date value.
                  GetDataTable(Table.BufferZoneSizes).Rows.Add(inventoryName, calculationStartDate.Date.AddDays(i2), redZoneSize, yellowZoneSize, greenZoneSize);
               }
            }
         }

         // The records wrap the same output table the rows were added to, together with the start
         // date and a one-day step.
         return new OpenImportDataResult { Result = GridDataOperationResult.Succeeded, Records = new GridDataRecords(GetDataTable(Table.BufferZoneSizes)), TimeIndexedGridDataInfo = new TimeIndexedGridDataInfo(true, calculationStartDate, 1, TimeUnit.Days) };
      }

      public void Dispose()
      {
      }

      /// <summary>
      /// Maps a Table value to a table by position; it can only be called after OpenData has
      /// assigned _dataSet.
      /// </summary>
      private DataTable GetDataTable(Table table)
      {
         return _dataSet.Tables[(int)table];
      }

      /// <summary>
      /// Each overload pairs a column enum with the hard-coded index of its table, which must equal
      /// that table's Table enum value.
      /// </summary>
      private DataColumn GetDataColumn(InventoriesTableColumn column)
      {
         return _dataSet.Tables[0].Columns[(int)column];
      }

      private DataColumn GetDataColumn(AverageDailyUsageTableColumn column)
      {
         return _dataSet.Tables[1].Columns[(int)column];
      }

      private DataColumn GetDataColumn(DecoupledLeadTimesTableColumn column)
      {
         return _dataSet.Tables[2].Columns[(int)column];
      }

      private DataColumn GetDataColumn(PlannedAdjustmentFactorsTableColumn column)
      {
         return _dataSet.Tables[3].Columns[(int)column];
      }

      private DataColumn GetDataColumn(BufferProfilesTableColumn column)
      {
         return _dataSet.Tables[4].Columns[(int)column];
      }

      private DataColumn GetDataColumn(BufferZoneSizesTableColumn column)
      {
         return _dataSet.Tables[5].Columns[(int)column];
      }
   }
}
