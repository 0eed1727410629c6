/*
 * Stores a schedule exception for a time range, with a type, an optional value and cost
 * multiplier, and a description. It is serialized as two tick counts and, from version 3, the
 * remaining fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using BrideLin;

namespace EltaLin.FileRecords
{
    public class ResourceRecordScheduleWorkPeriodException
    {
        public ResourceRecordScheduleWorkPeriodException(DateTime start, DateTime end, int type, string value, string costMultiplier, string description)
        {
            WorkPeriodExceptionsStartTime = start;
            WorkPeriodExceptionsEndTime = end;
            Type = type;
            Value = value;
            CostMultiplier = costMultiplier;
            Description = description;
        }

        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime WorkPeriodExceptionsStartTime { get; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime WorkPeriodExceptionsEndTime { get; }
        public int Type { get; }
        public string Value { get; }
        public string CostMultiplier { get; }
        public string Description { get; }

        public void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(WorkPeriodExceptionsStartTime.Ticks);
            writer.Write(WorkPeriodExceptionsEndTime.Ticks);
            writer.Write(Type);
            // A presence flag comes before Value and CostMultiplier, so a null reads back as null.
            // Description is written as empty instead and reads back empty.
            writer.Write(Value != null);
            if (Value != null)
            {
                writer.Write(Value);
            }
            writer.Write(CostMultiplier != null);
            if (CostMultiplier != null)
            {
                writer.Write(CostMultiplier);
            }
            writer.Write(Description ?? string.Empty);
        }

        internal static ResourceRecordScheduleWorkPeriodException CreateFromBinary(BinaryReader reader, int version)
        {
            // Only ticks are stored, so both times read back with Unspecified kind.
            var sd = new DateTime(reader.ReadInt64());
            var ed = new DateTime(reader.ReadInt64());
            var type = 0;
            string value = null;
            string costMultiplier = null;
            string description = null;
            // Entries from versions before 3 hold just the two times; the type stays 0 and the
            // strings stay null.
            if (version >= 3)
            {
                type = reader.ReadInt32();
                // Each flag must be read even when false, so the stream stays in step with the
                // order the writer used.
                if (reader.ReadBoolean())
                {
                    value = reader.ReadString();
                }
                if (reader.ReadBoolean())
                {
                    costMultiplier = reader.ReadString();
                }
                description = reader.ReadString();
            }
            return new ResourceRecordScheduleWorkPeriodException(sd, ed, type, value, costMultiplier, description);
        }

    }
}
