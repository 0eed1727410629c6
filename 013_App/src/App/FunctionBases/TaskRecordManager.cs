/*
 * Tracks open task records during a simulation run. CreateRecord opens a record and adds it to
 * both the task log and a set of open records, SetStateByTaskId stamps state changes onto open
 * records, and CompleteRecord closes or discards a record. At simulation end, each still-open
 * record is closed at the end time and replaced by a clone starting then. The log therefore holds
 * closed rows while tracking goes on with fresh ones.
 */
namespace App.FunctionBases
{
    using System;
    using GalteZa;
    using Logs;
    using App.Facility;
    using App.Tokens;
    using App.Containers;
    using App.Storage;
    using App.Expressions2;
    using App.Expressions3;

    using System.Collections.Generic;
    using System.Linq;
    using Csv;

    class TaskRecordManager : ISimulationEndListener
    {
        private readonly TaskLog myTaskLog;
        private readonly TaskLogExpressionCollection myTaskLogExpressions;
        private readonly IUnitContext myOptions;

        /// <summary>
        /// Holds only records that are still open; the task log keeps the closed ones as well.
        /// </summary>
        private readonly HashSet<TaskRecord> myCurrentRecords = new HashSet<TaskRecord>();

        public TaskRecordManager(TaskLog taskLog, TaskLogExpressionCollection taskLogExpressions, IUnitContext options)
        {
            myTaskLog = taskLog;
            myTaskLogExpressions = taskLogExpressions;
            myOptions = options;
        }


        public object CreateRecord(TokenRunSpace token, ObjectRunSpace objectRunSpace, TaskSequenceRunSpace taskSequence, int taskId, string taskName, Dorvetec.Engine.TaskSequences.TaskState state, DateTime time, ConversionContext context)
        {
            TravelingEntity entity = objectRunSpace as TravelingEntity;

            // The owner falls through three sources: the traveling entity's current element's
            // parent, then the given run space, then the task sequence's parent. taskSequence must
            // be non-null here and for the evaluation below.
            ObjectRunSpace owner = entity?.GetCurrentElement()?.ParentObjectRunSpace2 ?? objectRunSpace ?? taskSequence.ParentObjectRunSpace2;

            var parent = owner;

            TaskRecord record = new TaskRecord(taskId, entity, parent, entity?.GetCurrentElement(), taskSequence, taskName, time, myOptions, context);
            record.CustomColumnValues.Evaluate(LogExpressionEvaluationType.StartTimeValue, myTaskLogExpressions, taskSequence.GetRunSpaceContext().GetObjectRunSpace(), objectRunSpace, null, token, null);

            myTaskLog.Add(record);
            myCurrentRecords.Add(record);

            // This runs after the record joins the open set, so the initial state lands on it;
            // every other open record with the same task id gets the state too.
            SetStateByTaskId(taskId, state, time);

            return record;

        }

        public void CompleteRecord(object recordObject, DateTime time, TokenRunSpace token, ObjectRunSpace objectRunSpace, TaskSequenceRunSpace taskSequence)
        {
            var record = recordObject as TaskRecord;
            if (record == null)
            {
                return;
            }

            // When UpdateEndTime reports false, the record is taken out of the log, matched by
            // reference rather than equality. Otherwise the end-time expression values are
            // evaluated. In both cases the record leaves the open set.
            if (!record.UpdateEndTime(time))
            {
                int index = SequenceHelper.FindIndex<TaskRecord>(myTaskLog, r => ReferenceEquals(r, record));

                if (index != -1)
                {
                    myTaskLog.RemoveAt(index);
                }

            }
            else
            {
                // taskSequence may be null here, because NotifySimulationEnded passes nulls.
                record.CustomColumnValues.Evaluate(LogExpressionEvaluationType.EndTimeValue, myTaskLogExpressions, taskSequence?.GetRunSpaceContext().GetObjectRunSpace(), objectRunSpace, null, token, null);
            }

            myCurrentRecords.Remove(record);
        }

        public void SetStateByTaskId(int taskId, Dorvetec.Engine.TaskSequences.TaskState state, DateTime time)
        {
            foreach (TaskRecord record in myCurrentRecords.Where(r => r.TaskId == taskId))
            {
                record.RecordState(state, time);
            }
        }

        public bool NotifySimulationEnded(DateTime time, ConversionContext context)
        {
            // sort the list in a deterministic way before copying it to the task log
            TaskRecord[] sortedList =
                myCurrentRecords.Select(x => x).OrderBy(x => x.StartTime).ThenBy(x => x.EntityName)
                   .ThenBy(x => x.TaskSequenceName).ThenBy(x => x.TaskName).ToArray();

            // The loop runs over the sorted array because CompleteRecord and Add change
            // myCurrentRecords, and enumerating the set itself while it changes would throw. Each
            // clone is taken before its original is closed.
            foreach (TaskRecord record in sortedList)
            {
                TaskRecord clone = record.CloneWithStart(time, myOptions, context);

                CompleteRecord(record, time, null, null, null);

                myTaskLog.Add(clone);
                myCurrentRecords.Add(clone);
            }

            // Returns true when at least one record was open; for example, two open records give
            // two closed rows, two new open clones and true.
            return sortedList.Length > 0;
        }

    }
}
