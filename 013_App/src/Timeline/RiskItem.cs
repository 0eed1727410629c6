/*
 * Draws one risk marker for a result target on the timeline. The risk level picks which of the
 * target's plan value, upper bound and lower bound give the bar's start and end. These values are
 * offsets converted to time and added to the model start time. The level also picks the
 * probability shown as text and the colour. Identity joins the key prefix, the target's full path
 * and the level. The tooltip is built from the same target, level and text.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using App.Interop;
using GalteZa;
using Dorvetec.DorvetecEnums;
using TooltipBuilder = Annotations.LogEntryBuilder;

namespace Timeline
{
	class RiskItem : ScheduleItemBase
	{
		private readonly IResultTarget target;
		private readonly ResultRiskLevel level;
		private readonly string keyPrefix;
		private readonly string tooltipText;
		private readonly IModelResults results;

		internal RiskItem(IResultTarget target, ResultRiskLevel level, string keyPrefix, string tooltipText, IModelResults results)
			: base(target)
		{
			this.target = target;
			this.level = level;
			this.keyPrefix = keyPrefix;
			this.tooltipText = tooltipText;
			this.results = results;
		}

		public ResultRiskLevel GetRecord()
		{
			return level;
		}

		public string GetUserReference()
		{
			return target.TargetDisplayName;
		}

		[Obfuscation(Exclude = true)]
		public string Identity
		{
			get { return keyPrefix + "." + target.TargetFullPathName + "." + level; }
		}

		[Obfuscation(Exclude = true)]
		public DateTime StartTime
		{
			get
			{
				// None, Lower and Upper give a zero-length mark at one value; Middle and All span
				// two values, with this getter taking the smaller and EndTime the larger. Example:
				// Middle with upper bound 8 and plan 10 starts at 8.
				var start = 0D;
				switch (level)
				{
					case ResultRiskLevel.None:
						start = target.PlanValue;
						break;
					case ResultRiskLevel.Lower:
						start = target.UpperBound;
						break;
					case ResultRiskLevel.Middle:
						start = Math.Min(target.UpperBound, target.PlanValue);
						break;
					case ResultRiskLevel.Upper:
						start = target.LowerBound;
						break;
					case ResultRiskLevel.All:
						start = Math.Min(target.PlanValue, target.LowerBound);
						break;
				}
				// A NaN or infinite value, or a level not listed, leaves offset 0, which puts the
				// point at the model start time.
				if (double.IsNaN(start) || double.IsInfinity(start))
					start = 0;
				return results.ModelStartTime + TransformScopes.TimeSpanConverter.ToTimeSpan(start);
			}
		}

		[Obfuscation(Exclude = true)]
		public DateTime EndTime
		{
			get
			{
				var start = 0D;
				switch (level)
				{
					case ResultRiskLevel.None:
						start = target.PlanValue;
						break;
					case ResultRiskLevel.Lower:
						start = target.UpperBound;
						break;
					case ResultRiskLevel.Middle:
						// With upper bound 8 and plan 10 this ends at 10, so Middle spans 8 to 10.
						start = Math.Max(target.UpperBound, target.PlanValue);
						break;
					case ResultRiskLevel.Upper:
						start = target.LowerBound;
						break;
					case ResultRiskLevel.All:
						start = Math.Max(target.PlanValue, target.LowerBound);
						break;
				}
				if (double.IsNaN(start) || double.IsInfinity(start))
					start = 0;
				return results.ModelStartTime + TransformScopes.TimeSpanConverter.ToTimeSpan(start);
			}
		}

		[Obfuscation(Exclude = true)]
		public override string Text
		{
			get
			{
				// Only Lower and Upper have a label; other levels keep NaN and show an empty
				// string.
				var probability = double.NaN;
				switch (level)
				{
					case ResultRiskLevel.Lower:
						probability = target.RiskBelowUpperBoundProbability;
						break;
					case ResultRiskLevel.Upper:
						probability = target.RiskAboveLowerBoundProbability;
						break;
				}
				if (double.IsNaN(probability))
				{
					return string.Empty;
				}
				// The probability is read as a fraction: 0.456 becomes 45.6 and shows as 46.
				return string.Format("{0:F0}", probability * 100);
			}
		}

		[Obfuscation(Exclude = true)]
		public override Color Color
		{
			get
			{
				var probability = double.NaN;
				var color = Color.Empty;
				// Lower and Middle use the below-upper-bound probability and colour; Upper and All
				// use the above-lower-bound ones.
				switch (level)
				{
					case ResultRiskLevel.Lower:
					case ResultRiskLevel.Middle:
						probability = target.RiskBelowUpperBoundProbability;
						color = target.RiskBelowUpperBoundProbabilityColor;
						break;
					case ResultRiskLevel.Upper:
					case ResultRiskLevel.All:
						probability = target.RiskAboveLowerBoundProbability;
						color = target.RiskAboveLowerBoundProbabilityColor;
						break;
					case ResultRiskLevel.None:
						return Color.LightGray;
				}
				// The checks run in order: a missing probability gives Gray, then the target's own
				// colour is used when set, and only then the results' low-risk colour.
				if (double.IsNaN(probability))
					return Color.Gray;

				if (color != Color.Empty)
					return color;

				
				return results.TargetLowRiskColor;
			}
		}

		internal override TooltipBuilder GetTooltipInfo()
		{
			return new TooltipBuilder(target, level, tooltipText, results);
		}
	}
}
