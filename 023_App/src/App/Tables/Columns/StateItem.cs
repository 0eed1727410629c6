/*
 * Wraps a state observation for a ChartRow, supplying its time span, its status color and the
 * range of values it covers. The value changes linearly at the record's rate per hour, starting
 * from the record's value. GetMinValue and GetMaxValue return the two ends of that ramp, which
 * ChartRow folds into its extents.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Annotations;
using GalteZa;
using GanttHost = App.Interop.IModelResults;

namespace App.Tables.Columns
{
	internal class StateItem : ModelItem
	{
		internal StateItem(IStateObservationRecord r, ChartRow s, GanttHost dataTablesCache)
			: base(r)
		{
			StateRecord = r;
			State = s;
			DataTablesCache = dataTablesCache;
			// NaN marks that no stacking base has been set yet.
			SetStackedBase(Double.NaN);
		}

		private readonly IStateObservationRecord StateRecord;

		private readonly ChartRow State;

		private readonly GanttHost DataTablesCache;

		private double StackedBase;

		public new IStateObservationRecord GetItem()
		{
			return StateRecord;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public DateTime StartTime => StateRecord.StartTime;

		[System.Reflection.Obfuscation(Exclude = true)]
		public DateTime EndTime => StateRecord.EndTime == DateTime.MaxValue ? DataTablesCache.ModelEndTime : StateRecord.EndTime;

		[System.Reflection.Obfuscation(Exclude = true)]
		[Browsable(false)]
		public override bool IsCompleted => StateRecord.EndTime != DateTime.MaxValue;

		/// <summary>
		/// EndTime has already replaced an open end with the model end, so MaxValue arises only
		/// when that model end is itself MaxValue.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		internal TimeSpan Duration => EndTime == DateTime.MaxValue ? TimeSpan.MaxValue : EndTime - StartTime;

		[System.Reflection.Obfuscation(Exclude = true)]
		public override string Text => base.Text;

		[System.Reflection.Obfuscation(Exclude = true)]
		public override Color Color => StateRecord.StringValue == null ? base.Color : StatusColors.GetFillColor(StateRecord.StringValue);

		internal override LogEntryBuilder GetTooltipInfo()
		{
			return new LogEntryBuilder(StateRecord, DataTablesCache);
		}

		public new ChartRow GetUserReference()
		{
			return State;
		}

		public double GetStackedBase()
		{
			return StackedBase;
		}

		internal void SetStackedBase(double value)
		{
			StackedBase = value;
		}

		/// <summary>
		/// With value 10 and rate -2 over 3 hours, the minimum is 4 and the maximum is 10; with
		/// rate +2 the maximum is 16. A zero rate or an unbounded duration gives the start value
		/// for both.
		/// </summary>
		public double GetMinValue()
		{
			if (StateRecord.Rate == 0.0 || Duration == TimeSpan.MaxValue)
			{
				return StateRecord.Value;
			}
			else if (StateRecord.Rate > 0)
			{
				return StateRecord.Value;
			}
			else
			{
				return StateRecord.Value + (StateRecord.Rate * (EndTime - StartTime).TotalHours);
			}
		}

		public double GetMaxValue()
		{
			if (StateRecord.Rate == 0.0 || Duration == TimeSpan.MaxValue)
			{
				return StateRecord.Value;
			}
			else if (StateRecord.Rate > 0)
			{
				return StateRecord.Value + (StateRecord.Rate * (EndTime - StartTime).TotalHours);
			}
			else
			{
				return StateRecord.Value;
			}
		}
	}
}
