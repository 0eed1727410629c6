/*
 * Wraps a resource usage record for the chart and picks its label and colors by view kind: owner,
 * resource or entity. Open-ended records, whose end is DateTime.MaxValue, are drawn up to the
 * model end time and report not completed. Optional extra time ranges are clipped to the usage
 * span once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Annotations;
using GalteZa;
using GanttHost = App.Interop.IModelResults;

namespace App.Tables.Columns
{
	internal class ResourceUsageItem : ModelItem
	{
		internal ResourceUsageItem(IResourceUsageRecord r, GanttHost dataTablesCache, UsageViewKind objectType, IEnumerable<TimeRange> additionalDataSeries = null)
			: base(r)
		{
			UsageRecord = r;
			DataTablesCache = dataTablesCache;
			ObjectType = objectType;

			// The clipping reads StartTime and EndTime, which need the record and cache fields
			// assigned above; ToArray runs the clipping now rather than lazily.
			if (additionalDataSeries != null)
			{
				AdditionalDataSeries = additionalDataSeries.Select(AdjustDataPeriodForViewing).ToArray();
			}
		}

		private readonly IResourceUsageRecord UsageRecord;

		private readonly GanttHost DataTablesCache;

		private readonly UsageViewKind ObjectType;

		private readonly TimeRange[] AdditionalDataSeries;

		/// <summary>
		/// Hides the base GetItem and answers only whether this is the entity view.
		/// </summary>
		public new bool GetItem()
		{
			return ObjectType == UsageViewKind.Entity;
		}

		public new IResourceUsageRecord GetUserReference()
		{
			return UsageRecord;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public DateTime StartTime => UsageRecord.StartTime;

		[System.Reflection.Obfuscation(Exclude = true)]
		public DateTime EndTime => UsageRecord.EndTime == DateTime.MaxValue ? DataTablesCache.ModelEndTime : UsageRecord.EndTime;

		[System.Reflection.Obfuscation(Exclude = true)]
		[Browsable(false)]
		public override bool IsCompleted => UsageRecord.EndTime != DateTime.MaxValue;

		[System.Reflection.Obfuscation(Exclude = true)]
		public override string Text
		{
			get
			{
				if (ObjectType == UsageViewKind.Owner)
				{
					return UsageRecord.OwnerItemText ?? UsageRecord.OwnerName;
				}
				else if (ObjectType == UsageViewKind.Resource)
				{
					return UsageRecord.ResourceName;
				}
				else
				{
					// The entity view and any other kind show "owner - resource".
					return String.Format("{0} - {1}", UsageRecord.OwnerName, UsageRecord.ResourceName);
				}
			}
		}

		/// <summary>
		/// Null when no extra ranges were given.
		/// </summary>
		public TimeRange[] GetClippedParts()
		{
			return AdditionalDataSeries;
		}

		internal override LogEntryBuilder GetTooltipInfo()
		{
			return new LogEntryBuilder(UsageRecord, DataTablesCache);
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override Color Color
		{
			get
			{
				if (ObjectType == UsageViewKind.Owner)
				{
					return UsageRecord.OwnerColor;
				}
				else
				{
					return UsageRecord.ResourceColor;
				}
			}
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public override Color BorderColor
		{
			get
			{
				if (ObjectType == UsageViewKind.Owner)
				{
					return UsageRecord.OwnerBorderColor;
				}
				else
				{
					// Views other than owner use the resource color for the border too, so fill
					// and border match.
					return UsageRecord.ResourceColor;
				}
			}
		}

		/// <summary>
		/// For a usage from 08:00 to 12:00, a range from 06:00 to 10:00 becomes 08:00 to 10:00. A
		/// range that lies wholly after the usage comes out with its start past its end.
		/// </summary>
		private TimeRange AdjustDataPeriodForViewing(TimeRange inputData)
		{
			DateTime startTime = inputData.Start();
			if (startTime < StartTime)
			{
				startTime = StartTime;
			}

			DateTime endTime = inputData.End();
			if (endTime > EndTime)
			{
				endTime = EndTime;
			}

			return new TimeRange(startTime, endTime);
		}
	}
}
