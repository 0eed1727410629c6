/*
 * Offers a histogram of a numeric column or state variable of the table selected in the grid view.
 * HarvestValuesHandler lists one menu entry per eligible column and state, each carrying that
 * object as its value under the same command id. ExecuteHandler takes the object back, reads its
 * value from every row that passes the view's filter, and computes count, mean, standard
 * deviation, min, max and quartiles. The sorted values, a bin count and these statistics, labelled
 * with the filter text, go to the host window's histogram display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Commands;
using App.Elements2;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Support2;
using App.Tables;
using Commands;
using NumericDataType = Dorvetec.DorvetecEnums.NumericDataType;
using StatisticConfidenceIntervalType = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType;
using DorvetecCommand = Dorvetec.Subdermal.DorvetecCommand;

namespace App.Edits
{
    internal class ShowHistogramCommand : CommandBase
    {
        public ShowHistogramCommand() : base(DorvetecCommand.ShowHistogramForTableColumn) { }

        public override string LongDescription => LocalizedStrings.ShowHistogramForTableColumnLongDescription;

        public override CommandItem.ValueHandler HarvestValuesHandler => (ctx) =>
        {
            var hv = new List<IMenuItem>();

            TablesViewModel rsh = ctx.GetCommandManager().GetController().GetGridDataViewForType9();
            // With no grid view or no selected table, the list stays empty.
            if (rsh != null && rsh.GetSelectedTable() != null)
            {
                // Add columns as entries
                foreach (NumericPropertyDefinition c in rsh.GetSelectedTable().GetScopeContext().GetColumns().OfType<NumericPropertyDefinition>().Where(c => c.GetType() == typeof(NumericPropertyDefinition) && (c.GetDataType() == NumericDataType.Integer || c.GetDataType() == NumericDataType.Real)))
                {
                    string description = c.Name;
                    // The entry text is the name alone, or the description followed by the name in
                    // brackets; for example, description Wait time and name WT give Wait time
                    // (WT).
                    if (!string.IsNullOrWhiteSpace(c.Description))
                        description = c.Description + " (" + c.Name + ")";

                    hv.Add(new CommandMenuItem(description, DorvetecCommand.ShowHistogramForTableColumn, c));
                }

                // Add state columns as entries
                foreach (StateVariable2 c in rsh.GetSelectedTable().GetScopeContext().GetStates().Where(a => a.DataType == NumericDataType.Real || a.DataType == NumericDataType.Integer))
                {
                    string description = c.Name;
                    if (!string.IsNullOrWhiteSpace(c.Description))
                        description = c.Description + " (" + c.Name + ")";

                    // The description becomes the checkbox text
                    hv.Add(new CommandMenuItem(description, DorvetecCommand.ShowHistogramForTableColumn, c));
                }
            }
            return hv;
        };

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            // Enabled whenever the grid view exists, even with no table selected; the other
            // handlers check the table themselves.
            ctx.SetEnabled(ctx.GetCommandManager().GetController().GetGridDataViewForType9() != null);
        };

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            TablesViewModel rsh = ctx.GetCommandManager().GetController().GetGridDataViewForType9();
            if (rsh == null)
            {
                return;
            }

            IEnumerable<double>? enumerable = null;
            Table2? dataTable = null;
            string? columnDescription = null;

            // The current value is the column or state attached to the chosen entry. Any other
            // value leaves enumerable null, and the handler returns without showing anything.
            if (ctx.GetCurrentValue() is PropertyDefinition column)
            {
                dataTable = column.ParentTable;
                if (dataTable is null)
                {
                    return;
                }

                System.Collections.IEnumerable? enumerator = rsh.GetFilteredRows(dataTable);
                if (enumerator is null)
                {
                    return;
                }

                columnDescription = column.Name;

                // Each row's cell at the column index is cast to NumericProperty and read as a
                // real. The Select is lazy, so the rows are read when ToArray runs.
                enumerable = enumerator.OfType<TableRow>().Select(
                  delegate (TableRow r)
                  {
                      return ((NumericProperty)r[column.ColumnIndex]!).GetRealValue();
                  });
            }
            else if (ctx.GetCurrentValue() is StateVariable2 prop)
            {
                dataTable = prop.GetContainingTable();
                if (dataTable is null)
                {
                    return;
                }

                System.Collections.IEnumerable? enumerator = rsh.GetFilteredRows(dataTable);
                if (enumerator is null)
                {
                    return;
                }

                columnDescription = prop.Name;

                enumerable = enumerator.OfType<TableRow>().Select(r =>
                {
                    // State values come from the table's child collection by row index: doubles
                    // pass through, ints are widened, and any other value becomes NaN.
                    object o = dataTable.GetChildCollection().GetValue(r.RowIndex, prop);
                    if (o is double dOut)
                        return dOut;
                    else if (o is int iOut)
                        return iOut;
                    else
                        return double.NaN;
                });
            }

            if (enumerable is null)
            {
                return;
            }

            double[] array = enumerable.ToArray();
            // The sorted array is both passed to ConfidenceCalculator and shown in the histogram.
            Array.Sort(array);
            double sum = 0.0;
            int count = 0;
            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;
            foreach (double value in array)
            {
                sum += value;
                count++;
                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }

            // With no rows, count is 0 and 0.0/0.0 makes the mean NaN, while min and max keep
            // their infinite starting values.
            double mean = sum / (double)count;
            // Requests no confidence interval and the 0.25 and 0.75 quantiles, which appear below
            // as the 25% and 75% rows.
            ConfidenceCalculator.ConfidenceResult tableStatistics = ConfidenceCalculator.Calculate(array, count, mean, StatisticConfidenceIntervalType.None, 0.25, 0.75);
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(LocalizedStrings.Histogram_Filter(), rsh.GetFilterText(dataTable)),
                new KeyValuePair<string, string>(LocalizedStrings.Histogram_Count(), count.ToString()),
                new KeyValuePair<string, string>(LocalizedStrings.Histogram_Mean(), mean.ToString()),
                new KeyValuePair<string, string>(LocalizedStrings.Histogram_StdDev(), tableStatistics.StandardDeviation.Value.ToString()),
                new KeyValuePair<string, string>(LocalizedStrings.Histogram_Min(), min.ToString()),
                new KeyValuePair<string, string>("25%", tableStatistics.LowerQuartile.ToString()),
                new KeyValuePair<string, string>("50%", tableStatistics.Median.ToString()),
                new KeyValuePair<string, string>("75%", tableStatistics.UpperQuartile.ToString()),
                new KeyValuePair<string, string>(LocalizedStrings.Histogram_Max(), max.ToString())
            };
            // The bin count grows with the log of the sample size. For example, 100 values give 1
            // + 3.322 × 2 = 7.644, truncated to 7. An empty array counts as one value, giving 1
            // bin.
            int numBins = (int)(1.0 + 3.322 * Math.Log10((double)Math.Max(1, array.Length)));
            // The title is formatted from the table name and the column or state name; if there is
            // no host window, nothing is shown.
            ctx.GetCommandManager().GetController().GetHostWindow()?.ShowHistogram(array, numBins, list, string.Format(LocalizedStrings.Histogram_Title(), dataTable.Name, columnDescription));
        };
    }
}
