/*
 * Wraps a task record as a Gantt bar. An end time of DateTime.MaxValue marks a task still open.
 * The bar is then drawn to the model end time and IsCompleted is false. GetUserReference returns
 * the task's recorded states, or a single made-up Executing state spanning the whole bar when
 * there are none.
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
	class TaskItem : ScheduleItemBase
	{
		private readonly GalteZa.ITaskRecord record;
		private readonly IModelResults results;
		private readonly GanttLayerState layerState;

		internal TaskItem(GalteZa.ITaskRecord record, IModelResults results, GanttLayerState layerState)
			: base(record)
		{
			this.record = record;
			this.results = results;
			this.layerState = layerState;
		}

		public GalteZa.ITaskRecord GetRecord()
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
				// An open end is replaced by the model end so the bar stays within the model's
				// time range.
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
			get { return record.TaskName; }
		}

		public GalteZa.ITaskStateRecord[] GetUserReference()
		{
			var states = results.GetTaskStatesFor(record);
			if (states != null && states.Length > 0)
				return states;

			// The made-up state reads its times and task id from this item; its entity fields and
			// log expression values are null.
			return new GalteZa.ITaskStateRecord[] { new ExecutingState(this) };
		}

		class ExecutingState : GalteZa.ITaskStateRecord, GalteZa.IRuntimeLogRecord
		{
			private readonly TaskItem owner;

			internal ExecutingState(TaskItem owner)
			{
				this.owner = owner;
			}

			public DateTime StartTime
			{
				get { return owner.StartTime; }
			}

			public DateTime EndTime
			{
				get { return owner.EndTime; }
			}

			public int TaskId
			{
				get { return owner.GetRecord().TaskId; }
			}

			public string StateName
			{
				get { return "Executing"; }
			}

			public string EntityId
			{
				get { return null; }
			}

			public string EntityName
			{
				get { return null; }
			}

			public object GetLogExpressionValue(string expression)
			{
				return null;
			}
		}

		internal override TooltipBuilder GetTooltipInfo()
		{
			return new TooltipBuilder(record, results);
		}

		public override Color Color
		{
			get
			{
				// The colour is parsed from the task name text by the same colour parser that
				// StateColors uses for unknown states.
				return Resources.ColorParser.FromText(record.TaskName);
			}
		}
	}
}
