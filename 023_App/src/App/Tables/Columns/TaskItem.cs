/*
 * Wraps a task record for the chart, labeled and colored by task name, with open-ended tasks drawn
 * up to the model end. GetUserReference supplies the task's sub-states from the cache. When there
 * are none, it supplies one synthetic Executing state that spans the whole task.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Annotations;
using App.Services;
using GalteZa;
using GanttHost = App.Interop.IModelResults;

namespace App.Tables.Columns
{
	internal class TaskItem : ModelItem
	{
		internal TaskItem(ITaskRecord r, GanttHost dataTablesCache, ObjectClassKind objectClassType)
			: base(r)
		{
			TaskRecord = r;
			DataTablesCache = dataTablesCache;
			ObjectClassType = objectClassType;
		}

		private readonly ITaskRecord TaskRecord;

		private readonly GanttHost DataTablesCache;

		private readonly ObjectClassKind ObjectClassType;

		public new ITaskRecord GetItem()
		{
			return TaskRecord;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public DateTime StartTime => TaskRecord.StartTime;

		[System.Reflection.Obfuscation(Exclude = true)]
		public DateTime EndTime => TaskRecord.EndTime == DateTime.MaxValue ? DataTablesCache.ModelEndTime : TaskRecord.EndTime;

		[System.Reflection.Obfuscation(Exclude = true)]
		[Browsable(false)]
		public override bool IsCompleted => TaskRecord.EndTime != DateTime.MaxValue;

		[System.Reflection.Obfuscation(Exclude = true)]
		public override String Text => TaskRecord.TaskName;

		public new ITaskStateRecord[] GetUserReference()
		{
			ITaskStateRecord[] subStates = DataTablesCache.GetTaskStatesFor(TaskRecord);
			// A null result and an empty result both fall back to the synthetic state, so callers
			// always get at least one entry.
			if (subStates is null || subStates.Length == 0)
			{
				return new ITaskStateRecord[] { new ExecutingStateRecord(this) };
			}
			else
			{
				return subStates;
			}
		}

		internal override LogEntryBuilder GetTooltipInfo()
		{
			return new LogEntryBuilder(TaskRecord, DataTablesCache);
		}

		/// <summary>
		/// Reads its times and task id through the parent on each access, so it follows the task's
		/// current end. It has no entity and yields null for every log expression.
		/// </summary>
		private class ExecutingStateRecord : ITaskStateRecord, IRuntimeLogRecord
		{
			private readonly TaskItem Parent;

			internal ExecutingStateRecord(TaskItem parent)
			{
				Parent = parent;
			}

			public DateTime StartTime => Parent.StartTime;

			public DateTime EndTime => Parent.EndTime;

			public Int32 TaskId => Parent.TaskRecord.TaskId;

			public String StateName => "Executing";

			public String EntityId => null;

			public String EntityName => null;

			public Object GetLogExpressionValue(String name)
			{
				return null;
			}
		}

		/// <summary>
		/// The color depends only on the task name, so tasks that share a name share whatever color
		/// the provider returns for it.
		/// </summary>
		public override Color Color => ColorProvider.GetColor(TaskRecord.TaskName);
	}
}
