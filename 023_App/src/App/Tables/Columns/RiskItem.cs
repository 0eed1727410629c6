/*
 * Turns one target risk record into a chart bar for a single predicted-value kind. Start and end
 * are hour offsets from the model start, taken from the plan value and bounds according to that
 * kind. Label and color come from the matching risk probability and its record color, with fixed
 * grays or the cache's low-risk color as fallbacks. Identity joins the tested entity path, the
 * target path and the kind into one dotted key.
 */
using System;
using System.Drawing;
using Annotations;
using App.OwnerGantt;
using GanttHost = App.Interop.IModelResults;
using ITargetRiskRecord = App.Interop.IResultTarget;

namespace App.Tables.Columns
{
	internal class RiskItem : ModelItem
	{
		internal RiskItem(ITargetRiskRecord t, PredictedValueKind predictedTargetValueType, String testedEntityFullPathName, String testedEntityIds, GanttHost dataTablesCache)
			: base(t)
		{
			ConformancePeriodRecord = t;
			PredictedTargetValueType = predictedTargetValueType;
			TestedEntityFullPathName = testedEntityFullPathName;
			TestedEntityIds = testedEntityIds;
			DataTablesCache = dataTablesCache;
		}

		private readonly ITargetRiskRecord ConformancePeriodRecord;

		private readonly PredictedValueKind PredictedTargetValueType;

		private readonly String TestedEntityFullPathName;

		private readonly String TestedEntityIds;

		private readonly GanttHost DataTablesCache;

		public new PredictedValueKind GetItem()
		{
			return PredictedTargetValueType;
		}

		/// <summary>
		/// Returns the target's display name, not the record itself.
		/// </summary>
		public new String GetUserReference()
		{
			return ConformancePeriodRecord.TargetDisplayName;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public String Identity => String.Concat(TestedEntityFullPathName, ".", ConformancePeriodRecord.TargetFullPathName, ".", PredictedTargetValueType.ToString());

		[System.Reflection.Obfuscation(Exclude = true)]
		public DateTime StartTime
		{
			get
			{
				// Kinds not listed keep 0, as do NaN or infinite values, which puts the start at
				// the model start. For ActualRiskAbovePlan with plan 10 and upper bound 14, the
				// bar starts 10 hours in. ActualPlan and the single-bound kinds give a zero-length
				// bar.
				double value = 0;
				switch (PredictedTargetValueType)
				{
					case PredictedValueKind.ActualPlan:
						value = ConformancePeriodRecord.PlanValue;
						break;

					case PredictedValueKind.ActualRiskAboveUpperBound:
						value = ConformancePeriodRecord.UpperBound;
						break;

					case PredictedValueKind.ActualRiskAbovePlan:
						value = Math.Min(ConformancePeriodRecord.UpperBound, ConformancePeriodRecord.PlanValue);
						break;

					case PredictedValueKind.ActualRiskBelowLowerBound:
						value = ConformancePeriodRecord.LowerBound;
						break;

					case PredictedValueKind.ActualRiskBelowPlan:
						value = Math.Min(ConformancePeriodRecord.PlanValue, ConformancePeriodRecord.LowerBound);
						break;
				}

				if (Double.IsNaN(value) || Double.IsInfinity(value))
				{
					value = 0;
				}

				return DataTablesCache.ModelStartTime + HoursConverter.FromHours(value);
			}
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public DateTime EndTime
		{
			get
			{
				// Mirrors StartTime but uses Math.Max for the two ranged kinds, so the example
				// above ends 14 hours in, whichever of the two values is larger.
				double value = 0;
				switch (PredictedTargetValueType)
				{
					case PredictedValueKind.ActualPlan:
						value = ConformancePeriodRecord.PlanValue;
						break;

					case PredictedValueKind.ActualRiskAboveUpperBound:
						value = ConformancePeriodRecord.UpperBound;
						break;

					case PredictedValueKind.ActualRiskAbovePlan:
						value = Math.Max(ConformancePeriodRecord.UpperBound, ConformancePeriodRecord.PlanValue);
						break;

					case PredictedValueKind.ActualRiskBelowLowerBound:
						value = ConformancePeriodRecord.LowerBound;
						break;

					case PredictedValueKind.ActualRiskBelowPlan:
						value = Math.Max(ConformancePeriodRecord.PlanValue, ConformancePeriodRecord.LowerBound);
						break;
				}

				if (Double.IsNaN(value) || Double.IsInfinity(value))
				{
					value = 0;
				}

				return DataTablesCache.ModelStartTime + HoursConverter.FromHours(value);
			}
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override String Text
		{
			get
			{
				// Only the two bound kinds get a label; every other kind keeps NaN and gets an
				// empty string. A probability of 0.237 prints as "24".
				double value = Double.NaN;
				switch (PredictedTargetValueType)
				{
					case PredictedValueKind.ActualRiskAboveUpperBound:
						value = ConformancePeriodRecord.RiskBelowUpperBoundProbability;
						break;

					case PredictedValueKind.ActualRiskBelowLowerBound:
						value = ConformancePeriodRecord.RiskAboveLowerBoundProbability;
						break;
				}

				if (Double.IsNaN(value))
				{
					return String.Empty;
				}

				return String.Format("{0:F0}", value * 100);
			}
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override Color Color
		{
			get
			{
				double value = Double.NaN;
				Color color = Color.Empty;
				switch (PredictedTargetValueType)
				{
					case PredictedValueKind.ActualRiskAboveUpperBound:
					case PredictedValueKind.ActualRiskAbovePlan:
						value = ConformancePeriodRecord.RiskBelowUpperBoundProbability;
						color = ConformancePeriodRecord.RiskBelowUpperBoundProbabilityColor;
						break;

					case PredictedValueKind.ActualRiskBelowLowerBound:
					case PredictedValueKind.ActualRiskBelowPlan:
						value = ConformancePeriodRecord.RiskAboveLowerBoundProbability;
						color = ConformancePeriodRecord.RiskAboveLowerBoundProbabilityColor;
						break;

					// Plan bars are always light gray, returned before any probability is read.
					case PredictedValueKind.ActualPlan:
						return Color.LightGray;
				}

				// NaN covers both a missing probability and any kind not matched above.
				if (Double.IsNaN(value))
				{
					return Color.Gray;
				}

				// An empty record color means the record gave none, so the cache's low-risk color
				// is used instead.
				if (color != Color.Empty)
				{
					return color;
				}

				return DataTablesCache.TargetLowRiskColor;
			}
		}

		internal override LogEntryBuilder GetTooltipInfo()
		{
			return new LogEntryBuilder(ConformancePeriodRecord, PredictedTargetValueType, TestedEntityIds, DataTablesCache);
		}
	}
}
