/*
 * Wraps a state observation as one segment of a TimelineRow. The observation has a value and a
 * rate per hour. ValueAtStart and ValueAtEnd turn these into the segment's two end values, which
 * TimelineRow folds into its min/max range. String state values take their colour from
 * StateColors, and the offset starts as NaN until SetOffset is called.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using App.Interop;
using GalteZa;
using Dorvetec.DorvetecEnums;
using TooltipBuilder = Annotations.LogEntryBuilder;

namespace Timeline
{
	class ValueItem : ScheduleItemBase
	{
		private readonly GalteZa.IStateObservationRecord record;
		private readonly TimelineRow row;
		private readonly IModelResults results;
		private double offset;

		internal ValueItem(GalteZa.IStateObservationRecord record, TimelineRow row, IModelResults results)
			: base(record)
		{
			this.record = record;
			this.row = row;
			this.results = results;

			SetOffset(double.NaN);
		}

		public GalteZa.IStateObservationRecord GetRecord()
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
		internal TimeSpan Duration
		{
			get
			{
				// EndTime already replaces an open end with the model end time, so this branch is
				// taken only when that model end is itself DateTime.MaxValue, and the segment then
				// counts as unbounded.
				if (EndTime == DateTime.MaxValue)
				{
					return TimeSpan.MaxValue;
				}
				else
				{
					return EndTime - StartTime;
				}
			}
		}

		[Obfuscation(Exclude = true)]
		public override string Text
		{
			get
			{
				return base.Text;
			}
		}

		[Obfuscation(Exclude = true)]
		public override Color Color
		{
			get
			{
				// Without a string value the base colour is kept; otherwise the string is looked
				// up, and StateColors parses and caches states it does not know.
				if (record.StringValue == null)
				{
					return base.Color;
				}
				else
				{
					return StateColors.StateColor(record.StringValue);
				}
			}
		}

		internal override TooltipBuilder GetTooltipInfo()
		{
			return new TooltipBuilder(record, results);
		}
		public TimelineRow GetUserReference()
		{
			return row;
		}

		public double GetOffset()
		{
			return offset;
		}


		internal void SetOffset(double value)
		{
			offset = value;
		}

		/// <summary>
		/// For a falling rate the start is the lower end. Example: value 10, rate -2 and 3 hours
		/// give 10 + (-2 × 3) = 4. Zero, rising and unbounded segments return the value itself.
		/// </summary>
		public double ValueAtStart()
		{
			//getting the value of the segment based on the rate and support infinity rate segment
			if (record.Rate == 0 || Duration == TimeSpan.MaxValue || record.Rate > 0)
			{
				return record.Value;
			}
			else
			{
				return record.Value + record.Rate * (EndTime - StartTime).TotalHours;
			}
		}

		/// <summary>
		/// For a rising rate the end adds the change: value 10, rate 2 and 3 hours give 16.
		/// Falling, zero and unbounded segments return the value, so with a falling rate the end is
		/// the higher value.
		/// </summary>
		public double ValueAtEnd()
		{
			if (record.Rate == 0 || Duration == TimeSpan.MaxValue)
			{
				return record.Value;
			}
			else if (record.Rate > 0)//this computes the max value 
			{
				return record.Value + record.Rate * (EndTime - StartTime).TotalHours;
			}
			else
			{
				return record.Value;
			}
		}
	}
}
