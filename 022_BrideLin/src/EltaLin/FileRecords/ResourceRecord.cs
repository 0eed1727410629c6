/*
 * Holds one resource's identity, flags and schedule exceptions, and writes or reads them as a
 * fixed sequence. The sequence is three strings, three booleans, a count-prefixed block of
 * work-day exceptions, then a count-prefixed block of work-period exceptions. The read side
 * mirrors that order exactly and passes the list-level version to each exception reader, which
 * decides how many fields each entry holds. The exception lists are created empty and exposed
 * mutable, so callers and the reader fill them after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EltaLin.FileRecords
{
    public class ResourceRecord
    {
        private readonly string _objectName;
        private readonly string _staticDisplayName;
        private readonly string _category;
        private readonly bool _usesWorkSchedule;
        private readonly bool _isAgent;
        private readonly bool _isTransporter;
        /// <summary>
        /// Never null. The getter returns this same list, so additions made through
        /// WorkDayExceptions change the record.
        /// </summary>
        private readonly List<ResourceRecordScheduleWorkDayException> _workDayExceptions = new List<ResourceRecordScheduleWorkDayException>();
        private readonly List<ResourceRecordScheduleWorkPeriodException> _workPeriodExceptions = new List<ResourceRecordScheduleWorkPeriodException>();

        public ResourceRecord(string objectName, string staticDisplayName, string category, bool usesWorkSchedule, bool isAgent, bool isTransporter)
        {
            _objectName = objectName;
            _staticDisplayName = staticDisplayName;
            _category = category;
            _usesWorkSchedule = usesWorkSchedule;
            _isAgent = isAgent;
            _isTransporter = isTransporter;
        }

        public string ObjectName => _objectName;
        public string StaticDisplayName => _staticDisplayName;
        public string Category => _category;
        public bool UsesWorkSchedule => _usesWorkSchedule;
        public bool IsAgent => _isAgent;
        public bool IsTransporter => _isTransporter;

        public List<ResourceRecordScheduleWorkDayException> WorkDayExceptions => _workDayExceptions;
        public List<ResourceRecordScheduleWorkPeriodException> WorkPeriodExceptions => _workPeriodExceptions;

        public void WriteToBinary(BinaryWriter writer)
        {
            // Null strings are written as empty and read back as empty strings, not null.
            writer.Write(_objectName ?? string.Empty);
            writer.Write(_staticDisplayName ?? string.Empty);
            writer.Write(_category ?? string.Empty);

            writer.Write(_usesWorkSchedule);
            writer.Write(_isAgent);
            writer.Write(_isTransporter);

            writer.Write(_workDayExceptions.Count);
            foreach (var exception in _workDayExceptions)
            {
                exception.WriteToBinary(writer);
            }
            writer.Write(_workPeriodExceptions.Count);
            foreach (var exception in _workPeriodExceptions)
            {
                exception.WriteToBinary(writer);
            }
        }

        /// <summary>
        /// version comes from the enclosing list header. The record's own fields are read the same
        /// way in every version, and only the exception entries depend on it.
        /// </summary>
        internal static ResourceRecord CreateFromBinary(BinaryReader reader, int version)
        {
            var objectName = reader.ReadString();
            var staticDisplayName = reader.ReadString();
            var category = reader.ReadString();

            var usesWorkSchedule = reader.ReadBoolean();
            var isAgent = reader.ReadBoolean();
            var isTransport = reader.ReadBoolean();
            var rec = new ResourceRecord(objectName, staticDisplayName, category, usesWorkSchedule, isAgent, isTransport);


            var workDayCount = reader.ReadInt32();
            // A negative count from a damaged stream throws when it is assigned to Capacity.
            rec.WorkDayExceptions.Capacity = workDayCount;
            for (var i = 0; i < workDayCount; i++)
            {
                rec.WorkDayExceptions.Add(ResourceRecordScheduleWorkDayException.CreateFromBinary(reader, version));
            }

            // The same local now holds the work-period count, which sits right after the last
            // work-day entry.
            workDayCount = reader.ReadInt32();
            rec.WorkPeriodExceptions.Capacity = workDayCount;
            for (var i = 0; i < workDayCount; i++)
            {
                rec.WorkPeriodExceptions.Add(ResourceRecordScheduleWorkPeriodException.CreateFromBinary(reader, version));
            }

            return rec;
        }


    }
}
