/*
 * Turns a stream of task state changes into records in a TaskStateLog. A task is recorded only
 * between StartTracking and StopTracking, and at most one open record per task is kept. When the
 * state changes, the open record is finished and a new one is opened with the old one as its
 * parent. A change at the same displayed time as the open record's start rewrites that record
 * instead of finishing one with no length.
 */
using System.Collections.Generic;
using System.Linq;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using Constraints;
using Csv;
using Logs;
using Helpers;
using TaskState = Dorvetec.Engine.TaskSequences.TaskState;

namespace App.FunctionBases
{
	internal class TaskStateLogTracker : ISimulationEndListener
	{
		private readonly TaskStateLog taskStateLog;
		private readonly TaskStateLogExpressionCollection taskStateExpressions;
		private readonly IUnitContext objectInstance;

		/// <summary>
		/// Tasks currently being recorded; RecordState ignores any other id.
		/// </summary>
		private readonly HashSet<int> trackedTaskIds = new HashSet<int>();
		/// <summary>
		/// The open record for each tracked task id.
		/// </summary>
		private Dictionary<int, TaskStateRecord> activeRecords = new Dictionary<int, TaskStateRecord>();

		public TaskStateLogTracker(TaskStateLog taskStateLog, TaskStateLogExpressionCollection taskStateExpressions, IUnitContext objectInstance)
		{
			this.taskStateLog = taskStateLog;
			this.taskStateExpressions = taskStateExpressions;
			this.objectInstance = objectInstance;
		}

		internal void StartTracking(int taskId)
		{
			trackedTaskIds.Add(taskId);
		}

		internal void StopTracking(int taskId, ObjectRunSpace currStateWayFunc, ObjectRunSpace currStateSrcFunc, System.DateTime currDisplayableStartTime)
		{
			if (!trackedTaskIds.Remove(taskId))
			{
				return;
			}

			TaskStateRecord activeRecord;
			if (activeRecords.TryGetValue(taskId, out activeRecord))
			{
				// A record that began at this same time is passed to SequenceHelper.A instead of
				// being finished with a zero length.
				if (activeRecord.StartTime == currDisplayableStartTime)
				{
					SequenceHelper.A<TaskStateRecord>(taskStateLog, activeRecord);
				}
				else
				{
					activeRecord.Finish(currDisplayableStartTime, taskStateExpressions, currStateWayFunc, currStateSrcFunc);
				}

				activeRecords.Remove(taskId);
			}
		}

		internal void RecordState(int taskId, TaskState currTaskState, ObjectRunSpace currStateWayFunc, ObjectRunSpace currStateSrcFunc, string entityId, string entityName, System.DateTime currDisplayableStartTime, ConversionContext cachedEntityProperties, bool forceNewRecord = false, string entityStateString = null)
		{
			if (!trackedTaskIds.Contains(taskId))
			{
				return;
			}

			// A caller-supplied state string takes precedence over the name derived from the
			// TaskState.
			string currStateName = entityStateString ?? TaskStateNames.GetStateName(currTaskState);

			TaskStateRecord newRecord;
			TaskStateRecord activeRecord;
			if (activeRecords.TryGetValue(taskId, out activeRecord))
			{
				// Repeated reports of the same state leave the open record alone unless a new
				// record is forced.
				if (activeRecord.StateName == currStateName && !forceNewRecord)
				{
					return;
				}

				if (activeRecord.StartTime == currDisplayableStartTime)
				{
					// Example: Waiting opens at 10:00, and Busy at 10:05 finishes Waiting and
					// opens Busy with Waiting as its parent. If Waiting is reported again at
					// 10:05, Busy is passed to SequenceHelper.A and the Waiting record reopens
					// with its end time cleared.
					if (activeRecord.ParentRecord?.StateName == currStateName)
					{
						SequenceHelper.A<TaskStateRecord>(taskStateLog, activeRecord);
						activeRecords[taskId] = activeRecord.ParentRecord;
						activeRecord.ParentRecord.ClearEndTime();
						return;
					}

					activeRecord.SetStateName(currStateName);
					return;
				}
				else
				{
					// activeRecord keeps its value after removal and becomes the parent of the new
					// record. When no record was open it is null, so the new record has no parent.
					activeRecord.Finish(currDisplayableStartTime, taskStateExpressions, currStateWayFunc, currStateSrcFunc);
					activeRecords.Remove(taskId);
				}
			}

			// Records are built from the source function when one is given, and otherwise from the
			// entity id and name.
			if (currStateSrcFunc != null)
			{
				newRecord = new TaskStateRecord(taskId, currStateName, currStateSrcFunc, currDisplayableStartTime, taskStateExpressions, currStateWayFunc, activeRecord, cachedEntityProperties);
			}
			else
			{
				newRecord = new TaskStateRecord(taskId, currStateName, entityId, entityName, currDisplayableStartTime, activeRecord, cachedEntityProperties);
			}

			taskStateLog.Add(newRecord);
			activeRecords[taskId] = newRecord;
		}

		public bool NotifySimulationEnded(System.DateTime simTime, ConversionContext cachedEntityProperties)
		{
			// The array is copied first because StopTracking changes activeRecords during the loop;
			// sorting by start time, then task id, keeps the order of closed records repeatable.
			TaskStateRecord[] recordsToEnd = activeRecords.Values.OrderBy(record => record.StartTime).ThenBy(record => record.TaskId).ToArray();
			foreach (TaskStateRecord record in recordsToEnd)
			{
				// Stopping the task closes its open record at the end time without opening another.
				this.StopTracking(record.TaskId, null, null, simTime);
			}

			// True only if at least one record was still open.
			return recordsToEnd.Length != 0;
		}
	}
}
