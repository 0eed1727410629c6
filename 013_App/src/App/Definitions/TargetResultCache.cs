/*
 * Caches per-row, per-target results for one table. Each result has three parts: UpdateRows fills
 * the interactive, plan and observation parts for the Upper, Range and Lower bounds, and
 * ResetUpper, ResetRange and ResetLower clear them separately. Entries sit in a list indexed like
 * the table's rows, so InsertRow, RemoveRow and A must follow the table's row edits to keep each
 * entry under its row. Each bound also records the row that was active when its results were
 * computed, which GetRowError compares with the parent's pending counts. BuildSummaries turns plan
 * bounds into summary entries, and WriteRowResults and ReadRowResults store one row at a time as
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AddInContexts;
using App.Facility;
using App.Model;
using App.Tables;
using Csv;
using Parsing;
using Dorvetec.Containers;
using Targets;

namespace App.Definitions
{
	internal class TargetResultCache
	{
		internal TargetResultCache(Table2 table)
		{
			TableTargetSummaryManager = table;
		}

		public TargetResult GetResult(int row, TableTarget target)
		{
			lock (lockObject)
			{
				TargetResult summary;
				// Out-of-range rows and targets with no stored result both fall through to
				// TargetResult.Initial; for example, row 5 of a three-row cache gives Initial.
				if (row >= 0 && row < objTargetSummaries.Count && objTargetSummaries[row].Results.TryGetValue(target, out summary))
					return summary;
			}
			return TargetResult.Initial;
		}

		public TargetResult GetTargetResult(int row, TableTarget target) => GetResult(row, target);

		public void ClearRows()
		{
			objTargetSummaries.Clear();
		}

		/// <summary>
		/// Strips the plan part from every result and marks Range inactive; the interactive and
		/// observation parts are kept. ResetLower and ResetUpper do the same for observations and
		/// interactive parts.
		/// </summary>
		public void ResetRange()
		{
			foreach (var s in objTargetSummaries)
				s.PromoteResults();
			targetAggregationCurrentRow = -1;
		}

		public void ResetLower()
		{
			foreach (var s in objTargetSummaries)
				s.ExpireResults();
			targetOutliersCurrentRow = -1;
		}

		public void ResetUpper()
		{
			foreach (var s in objTargetSummaries)
				s.RevertResults();
			targetPerformanceCurrentRow = -1;
		}

		/// <summary>
		/// Each bound has its own active-row field, the same field its Reset method sets back to
		/// -1.
		/// </summary>
		private void SetCurrentRowFor(ResultBound bound, int i)
		{
			switch (bound)
			{
				case ResultBound.Upper:
					targetPerformanceCurrentRow = i;
					break;
				case ResultBound.Range:
					targetAggregationCurrentRow = i;
					break;
				case ResultBound.Lower:
					targetOutliersCurrentRow = i;
					break;
			}
		}

		/// <summary>
		/// Gets the active row for the upper bound results.  -1 if not activated.
		/// </summary>
		public int UpperBoundIndex => targetPerformanceCurrentRow;

		/// <summary>
		/// Gets the active row for the range results.  -1 if not activated.
		/// </summary>
		public int RangeIndex => targetAggregationCurrentRow;

		/// <summary>
		/// Gets the active row for the lower bound results.  -1 if not activated.
		/// </summary>
		public int LowerBoundIndex => targetOutliersCurrentRow;

		/// <summary>
		/// Updates the target results for each row in the table.
		/// </summary>
		/// <param name="row">The row that is currently active. -1 if it is not active.</param>
		public bool UpdateColumn(ObjectRunSpace parameters, ResultBound bound, int row)
		{
			return UpdateRows(bound, row, delegate (TableTarget target, int rowIndex)
			{
				return target.ComputeTableResult(TableTargetSummaryManager, rowIndex, parameters);
			},
			delegate (Table2 table)
			{
				// The dynamic row count comes from the process at the table's run index; null
				// parameters or a null ObjectProcesses gives 0, leaving the table's own row count
				// to decide.
				return parameters?.ObjectProcesses?[table.GetRunIndex()].GetRowCount() ?? 0;
			});
		}

		/// <summary>
		/// Updates the target results for each row in the table.
		/// </summary>
		/// <param name="row">The row that is currently active. -1 if it is not active.</param>
		public bool UpdateRows(ResultBound bound, int row, Func<TableTarget, int, ResultItem> getSummaryFunc, Func<Table2, int> getDynamicRowCount)
		{
			bool summariesUpdated = false;
			lock (lockObject)
			{
				SetCurrentRowFor(bound, row);
				int tableCount = TableTargetSummaryManager.GetNameStore().GetBindingList().Count;
				int maxDynamicRowCount = 0;
				if (TableTargetSummaryManager.IsTopLevel())
					maxDynamicRowCount = getDynamicRowCount == null ? 0 : getDynamicRowCount(TableTargetSummaryManager);
				// Example: 4 table rows and a dynamic count of 10 give 10 cached rows, and entries
				// 4 to 9 are created empty. A table that is not top-level ignores the dynamic
				// count.
				int rowCount = Math.Max(tableCount, maxDynamicRowCount);
				for (int i = 0; i < rowCount; ++i)
				{
					RowResults ts = null;
					if (i < objTargetSummaries.Count)
						ts = objTargetSummaries[i];
					else
					{
						ts = new RowResults();
						objTargetSummaries.Add(ts);
					}

					TableTargetSummaryManager.GetScopeContext().ForEachTarget(delegate (TableTarget target)
					{
						TargetResult outputSummary = TargetResult.Initial;
						// A target with no stored result starts from Initial tagged with that
						// target, so only the current bound's part is filled and the other parts
						// are kept.
						if (!ts.Results.TryGetValue(target, out outputSummary))
						{
							outputSummary = TargetResult.Initial.WithTarget(target);
						}

						ResultItem newSummary = getSummaryFunc(target, i);
						// Upper stores the above and within values, Range stores all five values,
						// and Lower stores the above and below values.
						switch (bound)
						{
							case ResultBound.Upper:
								outputSummary = outputSummary.WithInteractive(newSummary.AboveBounds, newSummary.WithinBounds);
								break;
							case ResultBound.Range:
								outputSummary = outputSummary.WithPlan(newSummary.AboveBounds, newSummary.WithinBounds, newSummary.BelowBounds, newSummary.NoValue, newSummary.ValueSum);
								break;
							case ResultBound.Lower:
								outputSummary = outputSummary.WithObservation(newSummary.AboveBounds, newSummary.BelowBounds);
								break;
						}
						ts.Results[target] = outputSummary;
						// Stays false when rowCount is zero or the table has no targets, telling
						// the caller nothing was written.
						summariesUpdated = true;
					});
				}
			}
			return summariesUpdated;
		}

		internal string GetRowError(TableRow rowValue, string columnName)
		{
			if (TableTargetSummaryManager?.Parent == null)
				return null;
			// A cell is flagged when three things hold: its bound has an active row, that row
			// differs from the parent's pending count for the bound, and the column belongs to
			// that bound. For example, UpperBoundIndex 3 against GetPendingCountA returning 5
			// flags only the performance-readable columns.
			if (UpperBoundIndex != -1 && TableTargetSummaryManager.Parent.GetPendingCountA() != UpperBoundIndex && ColumnNameParser.TargetPerformanceColumnNameIsPerformanceReadable(columnName)
			 || RangeIndex != -1 && TableTargetSummaryManager.Parent.GetPendingCountC() != RangeIndex && ColumnNameParser.TargetAggregationColumnIsAggregationReadable(columnName)
			 || LowerBoundIndex != -1 && TableTargetSummaryManager.Parent.GetPendingCountD() != LowerBoundIndex && ColumnNameParser.TargetOutliersColumnIsOutlierReadable(columnName))
			{
				return ResourceStrings.RowNotActiveMessage();
			}

			return null;
		}

		internal object GetCellValue(TableRow rowValue, string columnName)
		{
			bool isProbabilityColumn = false;
			string targetName = null;
			// A name matched by the first parser leaves isProbabilityColumn false and is formatted
			// by FormatObservationSummary. A name matched only by the second parser sets it true
			// and uses FormatProportionSummary.
			targetName = ColumnNameParser.GetTargetNameFromProbabilityColumn(columnName);
			if (targetName == null)
			{
				targetName = ColumnNameParser.GetTargetNameFromPercentOfTimeInStateColumn(columnName);
				isProbabilityColumn = true;
			}

			// No matching name, a row beyond the cache, an unknown target or a missing result all
			// lead to null.
			if (targetName != null && rowValue.Row < objTargetSummaries.Count)
			{
				var targetSummaries = objTargetSummaries[rowValue.Row];
				var target = TableTargetSummaryManager.GetScopeContext().GetTargets().GetTargetFromName(targetName);
				if (target != null)
				{
					TargetResult summary = TargetResult.Initial;
					if (targetSummaries.Results.TryGetValue(target, out summary))
					{
						if (isProbabilityColumn)
						{
							return summary.FormatProportionSummary(TableTargetSummaryManager.Parent.Runtime.GetSettings().GetIntervalType());
						}
						else
						{
							return summary.FormatObservationSummary(TableTargetSummaryManager.Parent.Runtime.GetSettings().GetIntervalType(), TableTargetSummaryManager.Parent.Runtime.UnitConversions, target);
						}
					}
				}
			}
			return null;
		}

		internal bool MatchesIndices(int upperRow, int rangeRow, int lowerRow)
		{
			// True when any one index matches, not all three; with nothing active, the arguments
			// (-1, 5, 5) match through the upper index.
			return UpperBoundIndex == upperRow ||
				RangeIndex == rangeRow ||
				LowerBoundIndex == lowerRow;
		}

		internal void NotifyRowsChanged()
		{
			TableTargetSummaryManager.GetNameStore().GetBindingList().ResetBindings();
		}

		private void EnsureCollectionCapacity()
		{
			int rowCount = TableTargetSummaryManager.GetNameStore().GetBindingList().Count;

			// Only grows the list to the table's row count with empty entries; a longer list is
			// not trimmed.
			if (objTargetSummaries.Count >= rowCount)
			{
				return;
			}
			else
			{
				lock (lockObject)
				{
					objTargetSummaries.Capacity = rowCount;
					while (objTargetSummaries.Count < rowCount)
						objTargetSummaries.Add(new RowResults());
					return;
				}
			}
		}

		internal void OnTargetChanged(TableTarget property, int changes)
		{
			// The target and change count are not used; the call only grows the cache.
			EnsureCollectionCapacity();
		}

		internal void InsertRow(TableRow row)
		{
			// Tables without targets keep no results, so no entry is inserted.
			if (TableTargetSummaryManager.GetScopeContext().GetTargets().Count == 0)
				return;

			var index = row.Row;
			lock (lockObject)
			{
				// An index equal to Count appends; an index beyond Count is ignored.
				if (index >= 0 && index <= objTargetSummaries.Count)
				{
					var currentSummaries = new RowResults();
					objTargetSummaries.Insert(index, currentSummaries);
				}
			}
		}

		internal void RemoveRow(TableRow row)
		{
			int index = row.Row;

			lock (lockObject)
			{
				if (index >= 0 && index < objTargetSummaries.Count)
					objTargetSummaries.RemoveAt(index);
			}
		}

		internal void ResetAll()
		{
			lock (lockObject)
			{
				objTargetSummaries.Clear();
			}
		}

		/// <summary>
		/// Moves count rows' results from fromIndex to toIndex, as the table's rows moved. Returns
		/// true when any results were moved, so the rows' indexes must be refreshed.
		/// </summary>
		public bool A(int fromIndex, int toIndex, int count)
		{
			lock (lockObject)
			{
				if (fromIndex < 0 || count <= 0 || fromIndex >= objTargetSummaries.Count)
					return false;
				// Example: with [r0, r1, r2, r3, r4], A(1, 3, 2) takes [r1, r2], leaving [r0, r3,
				// r4]. It then inserts at 3, giving [r0, r3, r4, r1, r2]. toIndex is applied after
				// the removal and clamped to the shorter list, and a count past the end is cut
				// down to the rows that exist.
				int taken = Math.Min(count, objTargetSummaries.Count - fromIndex);
				List<RowResults> block = objTargetSummaries.GetRange(fromIndex, taken);
				objTargetSummaries.RemoveRange(fromIndex, taken);
				objTargetSummaries.InsertRange(Math.Max(0, Math.Min(toIndex, objTargetSummaries.Count)), block);
				return true;
			}
		}

		internal IEnumerable<TableTargetPerformanceSummaryResult> BuildSummaries()
		{
			List<TableTargetPerformanceSummaryResult> results = new List<TableTargetPerformanceSummaryResult>();
			// Each target gets eight entries: a total and a percent for each of above, within,
			// below and no value. A percent divides by every cached row, including rows with no
			// result for that target. With 4 rows, 1 above, 2 within and 1 missing, above is 25
			// and within is 50, so the percents sum to 75. With no rows the division is 0/0 and
			// gives NaN.
			TableTargetSummaryManager.GetScopeContext().ForEachTarget(delegate (TableTarget p)
			{
				Tuple<int, int, int, int> sum = objTargetSummaries.Aggregate(new Tuple<int, int, int, int>(0, 0, 0, 0), (res, s) => CountBounds(res, s, p));
				results.Add(new TableTargetPerformanceSummaryResult(TableTargetSummaryManager, p, BoundsType.AboveBounds, TableTargetPerformanceSummaryStatistics.Total, sum.Item1));
				results.Add(new TableTargetPerformanceSummaryResult(TableTargetSummaryManager, p, BoundsType.AboveBounds, TableTargetPerformanceSummaryStatistics.Percent, (double)sum.Item1 / (double)objTargetSummaries.Count * 100.0));
				results.Add(new TableTargetPerformanceSummaryResult(TableTargetSummaryManager, p, BoundsType.WithinBounds, TableTargetPerformanceSummaryStatistics.Total, sum.Item2));
				results.Add(new TableTargetPerformanceSummaryResult(TableTargetSummaryManager, p, BoundsType.WithinBounds, TableTargetPerformanceSummaryStatistics.Percent, (double)sum.Item2 / (double)objTargetSummaries.Count * 100.0));
				results.Add(new TableTargetPerformanceSummaryResult(TableTargetSummaryManager, p, BoundsType.BelowBounds, TableTargetPerformanceSummaryStatistics.Total, sum.Item3));
				results.Add(new TableTargetPerformanceSummaryResult(TableTargetSummaryManager, p, BoundsType.BelowBounds, TableTargetPerformanceSummaryStatistics.Percent, (double)sum.Item3 / (double)objTargetSummaries.Count * 100.0));
				results.Add(new TableTargetPerformanceSummaryResult(TableTargetSummaryManager, p, BoundsType.NoValue, TableTargetPerformanceSummaryStatistics.Total, sum.Item4));
				results.Add(new TableTargetPerformanceSummaryResult(TableTargetSummaryManager, p, BoundsType.NoValue, TableTargetPerformanceSummaryStatistics.Percent, (double)sum.Item4 / (double)objTargetSummaries.Count * 100.0));
			});
			return results;
		}

		/// <summary>
		/// Returns a new tuple with one count raised by the row's plan bound; a missing result or
		/// any other bound value leaves the counts unchanged.
		/// </summary>
		private static Tuple<int, int, int, int> CountBounds(Tuple<int, int, int, int> counts, RowResults row, TableTarget target)
		{
			int above = counts.Item1;
			int within = counts.Item2;
			int below = counts.Item3;
			int noValue = counts.Item4;
			TargetResult result;
			if (row.Results.TryGetValue(target, out result))
			{
				switch (result.PlanBounds)
				{
					case BoundsType.AboveBounds:
						above++;
						break;
					case BoundsType.WithinBounds:
						within++;
						break;
					case BoundsType.BelowBounds:
						below++;
						break;
					case BoundsType.NoValue:
						noValue++;
						break;
				}
			}
			return new Tuple<int, int, int, int>(above, within, below, noValue);
		}

		internal void WriteRowResults(XmlWriter writer, Table2 table, int row)
		{
			if (row >= objTargetSummaries.Count)
				return;

			RowResults summaries = objTargetSummaries[row];
			// A row with no stored results writes nothing.
			if (summaries == null || summaries.Results.Count == 0)
				return;

			TargetResult sds;
			// The element is opened only at the first result that has a plan or is modified, so a
			// row whose results are all initial writes no empty element.
			bool startedElement = false;
			// Walks the targets of the table passed in, so only results keyed by those targets are
			// written.
			foreach (TableTarget prop in table.GetScopeContext().GetTargets())
			{
				if (summaries.Results.TryGetValue(prop, out sds))
				{
					if (sds.HasPlan() || sds.IsModified())
					{
						if (!startedElement)
						{
							writer.WriteStartElement(ResultsElementName);
							startedElement = true;
						}

						sds.WriteXml(writer, prop);
					}
				}
			}

			if (startedElement)
			{
				writer.WriteEndElement();
			}
		}

		internal bool ReadRowResults(XmlReader reader, LoadContext readContext, Table2 table, int row)
		{
			return reader.ReadToMatchingElementWithAttributes(ResultsElementName, (XmlHelper.ElementReadAction)null, delegate (XmlReader innerReader)
			{
				var s = TargetResult.ReadXml(reader, readContext, table);
				// Empty results are not stored and report false; otherwise the list grows to row +
				// 1 entries, so the result lands at its row index.
				if (!s.IsEmpty())
				{
					while (objTargetSummaries.Count < (row + 1))
						objTargetSummaries.Add(new RowResults());

					objTargetSummaries[row].Results[s.Target] = s;
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// Chooses which result part UpdateRows writes and which active-row field it records.
		/// </summary>
		public enum ResultBound
		{
			Upper,
			Range,
			Lower,
		}

		private class RowResults
		{
			/// <summary>
			/// Keyed by target; each value holds that target's interactive, plan and observation
			/// parts for this row.
			/// </summary>
			public readonly Dictionary<TableTarget, TargetResult> Results = new Dictionary<TableTarget, TargetResult>();

			public void PromoteResults()
			{
				// Loops over a copy, so the dictionary is not written while it is being
				// enumerated.
				foreach (var ts in new List<KeyValuePair<TableTarget, TargetResult>>(Results))
				{
					Results[ts.Key] = ts.Value.WithoutPlan();
				}
			}

			public void ExpireResults()
			{
				foreach (var ts in new List<KeyValuePair<TableTarget, TargetResult>>(Results))
				{
					Results[ts.Key] = ts.Value.WithoutObservations();
				}
			}

			public void RevertResults()
			{
				foreach (var ts in new List<KeyValuePair<TableTarget, TargetResult>>(Results))
				{
					Results[ts.Key] = ts.Value.WithoutInteractive();
				}
			}
		}

		private Table2 TableTargetSummaryManager;
		/// <summary>
		/// Guards objTargetSummaries in lookups, updates, row edits and A.
		/// </summary>
		private object lockObject = new object();
		private const int UNACTIVATED_ROW = -1;
		/// <summary>
		/// One entry per table row, in row order.
		/// </summary>
		private List<RowResults> objTargetSummaries = new List<RowResults>();
		private int targetAggregationCurrentRow = UNACTIVATED_ROW;
		private int targetPerformanceCurrentRow = UNACTIVATED_ROW;
		private int targetOutliersCurrentRow = UNACTIVATED_ROW;
		internal const string ResultsElementName = "TargetResults";
	}
}
