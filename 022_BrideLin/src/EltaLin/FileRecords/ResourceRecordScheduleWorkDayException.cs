/*
 * Stores a schedule exception one day long and serializes it as start and end tick counts,
 * followed from version 2 by a pattern string and a description string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using BrideLin;

namespace EltaLin.FileRecords
{
    public class ResourceRecordScheduleWorkDayException
    {
        public ResourceRecordScheduleWorkDayException(DateTime start, string dayPattern, string description)
        {
            WorkDayExceptionsDate = start;
            DayPattern = dayPattern;
            Description = description;
        }

        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime WorkDayExceptionsDate { get; }

        /// <summary>
        /// Always the start plus one day, e.g. a start at midnight ends at midnight of the next
        /// day; it is computed, not stored.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime WorkDayExceptionsEndDate => WorkDayExceptionsDate.AddDays(1);
        public string DayPattern { get; }
        public string Description { get; }

        public void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(WorkDayExceptionsDate.Ticks);
            writer.Write(WorkDayExceptionsEndDate.Ticks);
            writer.Write(DayPattern ?? string.Empty);
            writer.Write(Description ?? string.Empty);
        }

        internal static ResourceRecordScheduleWorkDayException CreateFromBinary(BinaryReader reader, int version)
        {
            // Only ticks are stored, so new DateTime(ticks) gives Unspecified kind whatever kind
            // the value had when written.
            var sd = new DateTime(reader.ReadInt64());
            // The end ticks are read only to move past them; the end is recomputed from the start.
            var ed = new DateTime(reader.ReadInt64());
            string dayPattern = null;
            string description = null;
            // Version 1 entries carry no strings, so both stay null. In later versions a value
            // written from null reads back as empty.
            if (version >= 2)
            {
                dayPattern = reader.ReadString();
                description = reader.ReadString();
            }

            return new ResourceRecordScheduleWorkDayException(sd, dayPattern, description);
        }
    }
}
