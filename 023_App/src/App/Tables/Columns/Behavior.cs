/*
 * Two implementations of the schedule object interface, aliased here as IResourceRecord, and both
 * always report themselves as resources. One adapts a stored resource record and builds bindable
 * lists of its work-day and work-period exceptions, taking them from supplied DTO arrays when
 * given and from the record otherwise. The other holds fixed identity values and exposes no
 * schedule data.
 */
using System;
using System.ComponentModel;
using Annotations;
using Dorvetec.DorvetecEnums;
using BrideLin.DTO;
using EltaLin.FileRecords;
using IResourceRecord = App.Interop.IScheduleObject;

namespace App.Tables.Columns
{
    class ResourceRecordAdapter : IResourceRecord
    {
        /// <summary>
        /// Filled once in the constructor and exposed through the interface, so their contents do
        /// not follow later changes to the record.
        /// </summary>
        readonly BindingList<ResourceRecordScheduleWorkDayException> workDayExceptions = new BindingList<ResourceRecordScheduleWorkDayException>();
        readonly BindingList<ResourceRecordScheduleWorkPeriodException> workPeriodExceptions = new BindingList<ResourceRecordScheduleWorkPeriodException>();
        readonly ResourceRecord record;
        /// <summary>
        /// A null DTO array means the record's own exceptions are reused; a non-null array, even an
        /// empty one, replaces them entirely. For example, passing an empty day-exception array
        /// leaves WorkDayExceptions empty even if the record has entries.
        /// </summary>
        public ResourceRecordAdapter(ResourceRecord dimension, DayExceptionDTO[] dayExceptions, GeneralExceptionDTO[] generalExceptions)
        {
            record = dimension;
            if (dayExceptions == null)
            {
                foreach (var i in record.WorkDayExceptions)
                    workDayExceptions.Add(i);
            }
            else
            {
                foreach (var i in dayExceptions)
                    workDayExceptions.Add(new ResourceRecordScheduleWorkDayException(i.Day, i.DayPattern, i.Description));
            }
            if (generalExceptions == null)
            {
                foreach (var i in record.WorkPeriodExceptions)
                    workPeriodExceptions.Add(i);
            }
            else
            {
                foreach (var i in generalExceptions)
                    workPeriodExceptions.Add(new ResourceRecordScheduleWorkPeriodException(i.Start, i.End, i.Type == WorkPeriodExceptionType.OneTime ? 1 : 0, i.Value, i.CostMultiplier, i.Description));
            }
        }
        public string ObjectName { get { return record.ObjectName; } }

        public bool IsTransporter { get { return record.IsTransporter; } }

        public string StaticDisplayName { get { return record.StaticDisplayName; } }

        public string DisplayCategory { get { return record.Category; } }

        public bool IsAgent { get { return record.IsAgent; } }

        public bool IsResource { get { return true; } }

        public bool? CapacityTypeIsWorkSchedule { get { return record.UsesWorkSchedule; } }

        public IBindingList WorkDayExceptions { get { return workDayExceptions; } }

        public IBindingList WorkPeriodExceptions { get { return workPeriodExceptions; } }
        public string[] GetNodeNames() { return null; }
    }

    /// <summary>
    /// Identity, category and agent flag are fixed at construction; only the transporter flag can
    /// change later, through SetIsTransporter.
    /// </summary>
    class StubResource : IResourceRecord
    {
        readonly string category;
        readonly bool isAgent;
        bool isTransporter;
        readonly string objectName;
        readonly string staticDisplayName;

        public StubResource(string objectName, string staticDisplayName, string category, bool isAgent)
        {
            this.objectName = objectName;
            this.staticDisplayName = staticDisplayName;
            this.category = category;
            this.isAgent = isAgent;
            SetIsTransporter(false);
        }
        public string ObjectName { get { return objectName; } }

        public bool IsTransporter { get { return isTransporter; } }

        public void SetIsTransporter(bool value) { isTransporter = value; }

        public string StaticDisplayName { get { return staticDisplayName; } }

        public string DisplayCategory { get { return category; } }

        public bool IsAgent { get { return isAgent; } }

        public bool IsResource { get { return true; } }

        /// <summary>
        /// No schedule data: the capacity type is null and both exception lists are null rather
        /// than empty, so callers must check before iterating.
        /// </summary>
        public bool? CapacityTypeIsWorkSchedule { get { return null; } }

        public IBindingList WorkDayExceptions { get { return null; } }

        public IBindingList WorkPeriodExceptions { get { return null; } }
        public string[] GetNodeNames() { return null; }
    }
}
