/*
 * Wraps a resource-usage record as a Gantt bar whose kind decides what it shows. Summary uses the
 * owner's text and colours, and Detail uses the resource's name and colour. Any other kind labels
 * the bar "owner - resource". An open end time is replaced by the model end, and optional
 * sub-ranges are clamped to the bar's span once, when the item is built.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using App.Interop;
using GalteZa;
using Dorvetec.DorvetecEnums;
using TooltipBuilder = Annotations.LogEntryBuilder;

namespace Timeline
{
	class UsageItem : ScheduleItemBase
	{
		private readonly GalteZa.IResourceUsageRecord record;
		private readonly IModelResults results;
		private readonly GanttItemKind kind;
		private readonly TimeRange[] subRanges;

		internal UsageItem(GalteZa.IResourceUsageRecord record, IModelResults results, GanttItemKind kind, IEnumerable<TimeRange> ranges = null)
			: base(record)
		{
			this.record = record;
			this.results = results;
			this.kind = kind;
			if (ranges != null)
			{
				// ToArray runs the clamp now, through StartTime and EndTime, so record and results
				// must be set first; without ranges GetSubRanges returns null.
				subRanges = ranges.Select(ClampToItem).ToArray();
			}
		}

		/// <summary>
		/// Returns true only for Detail items.
		/// </summary>
		public bool GetRecord()
		{
			return kind == GanttItemKind.Detail;
		}

		public GalteZa.IResourceUsageRecord GetUserReference()
		{
			return record;
		}

		[Obfuscation(Exclude = true)]
		public DateTime StartTime
		{
			get { return record.StartTime; }
		}

		[Obfuscation(Exclude = true)]
		public DateTime EndTime
		{
			get
			{
				if (record.EndTime == DateTime.MaxValue)
					return results.ModelEndTime;

				return record.EndTime;
			}
		}

		[Obfuscation(Exclude = true),Browsable(false)]
		public override bool IsCompleted
		{
			get { return record.EndTime != DateTime.MaxValue; }
		}

		[Obfuscation(Exclude = true)]
		public override string Text
		{
			get
			{
				// Summary shows the owner item text, or the owner name when that text is null;
				// Detail shows the resource name.
				if (kind == GanttItemKind.Summary)
					return record.OwnerItemText ?? record.OwnerName;
				else if (kind == GanttItemKind.Detail)
					return record.ResourceName;
				else
					return string.Format("{0} - {1}", record.OwnerName, record.ResourceName);
			}
		}

		public TimeRange[] GetSubRanges()
		{
			return subRanges;
		}

		internal override TooltipBuilder GetTooltipInfo()
		{
			return new TooltipBuilder(record, results);
		}

		[Obfuscation(Exclude = true)]
		public override Color Color
		{
			get
			{
				if (kind == GanttItemKind.Summary)
					return record.OwnerColor;
				else
					return record.ResourceColor;
			}
		}

		[Obfuscation(Exclude = true)]
		public override Color BorderColor
		{
			get
			{
				// Only Summary has its own border colour; other kinds reuse the resource fill
				// colour.
				if (kind == GanttItemKind.Summary)
					return record.OwnerBorderColor;
				else
					return record.ResourceColor;
			}
		}

		private TimeRange ClampToItem(TimeRange range)
		{
			// Example: a bar from 08:00 to 12:00 clamps a range from 07:00 to 13:00 to
			// 08:00-12:00; a range already inside is kept as it is.
			var start = range.GetStart();
			if (start < StartTime)
				start = StartTime;

			var end = range.GetEnd();
			if (end > EndTime)
				end = EndTime;

			return new TimeRange(start, end);
		}
	}
}
