/*
 * Decodes binary record logs into DTOs, one group of methods per record type. Each group has three
 * layers: a Stream entry that wraps the input in a BinaryReader (plus a BinaryWriter when a copy
 * stream is given), a lazy BinaryReader loop that decodes records until the position reaches the
 * stream length, and a List entry that drains the whole stream eagerly with no filter. Every
 * record starts with two 64-bit values, an hour count added to the caller's timeOffset and a
 * stored position, followed by type-specific fields in a fixed order that must match the producer
 * byte for byte. Several loops also append each record to the copy stream and report where it
 * landed. Resource usage records carry three count-prefixed string lists that the row helpers turn
 * into table/row pairs when a name map is supplied.
 */
using GalteZa;

using BrideLin.DTO;

using System;
using System.Collections.Generic;
using System.IO;
using Dorvetec.Engine.TaskSequences;

namespace RecordExport
{
    /// <summary>
    /// All entry points are static, and nearly all share the name Read and differ only in the DTO
    /// type of the filter or list argument. A bare call such as Read(stream, offset) therefore
    /// cannot pick an overload, so callers must pass a typed list or a typed filter.
    /// </summary>
    static class RecordExporter
    {
        /// <summary>
        /// Returns a new array one element longer with item at the end. Callers must store the
        /// returned array, as the TableNames updates below do, because the passed reference is not
        /// grown in place.
        /// </summary>
        static T[] AppendItem<T>(this T[] array, T item)
        {
            // A null array becomes a one-element array, so the first append needs no prior
            // initialisation.
            if (array == null)
                return new T[] { item };

            // Array.Resize allocates a fresh array and copies the old elements. For example, a
            // three-element array becomes four long, and slot 3 is still the default value until
            // the next line sets it.
            Array.Resize(ref array, array.Length + 1);
            // The new slot is always the last index. After growing to length 4, the item lands at
            // index 3.
            array[array.Length - 1] = item;

            return array;
        }

        #region LogExpressionValueDTO

        /// <summary>
        /// Builds the typed value for the observation records. The caller reads the raw format,
        /// real, 64-bit and string fields from the stream, and only the member matching the format
        /// is set. The other members keep their defaults, so consumers must look at the format
        /// before reading a value.
        /// </summary>
        static LogExpressionValueDTO CreateLogExpressionValue(string name, ExpressionDataFormat expressionDataFormat, double realValue, long longValue, string stringValue)
        {
            var selectDTO = new LogExpressionValueDTO() { Name = name };
            // A format not listed here leaves the DTO holding only its name. Nothing else is
            // assigned and no exception is raised.
            switch (expressionDataFormat)
            {
                case ExpressionDataFormat.Real: selectDTO.RealValue = realValue; break;
                // Convert.ToInt32 throws OverflowException when the 64-bit value lies outside the
                // Int32 range. For example, 3000000000 cannot be narrowed.
                case ExpressionDataFormat.Integer: selectDTO.IntValue = Convert.ToInt32(longValue); break;
                case ExpressionDataFormat.String: selectDTO.StringValue = stringValue; break;
                // Any non-zero 64-bit value converts to true and zero converts to false. For
                // example, 2 yields true.
                case ExpressionDataFormat.Boolean: selectDTO.BoolValue = Convert.ToBoolean(longValue); break;
                // The raw value is a tick count of 100 nanoseconds each. For example, 10000000
                // ticks give a TimeSpan of exactly one second.
                case ExpressionDataFormat.TimeSpan: selectDTO.TimeSpanValue = TimeSpan.FromTicks(longValue); break;
                // The 64-bit value is narrowed to a packed 32-bit ARGB integer first. Values
                // outside the Int32 range throw before Color.FromArgb is reached.
                case ExpressionDataFormat.Color: selectDTO.ColorValue = System.Drawing.Color.FromArgb(Convert.ToInt32(longValue)); break;
                // DateTime.FromBinary decodes the 64-bit form that also carries the DateTime kind,
                // not a plain tick count.
                case ExpressionDataFormat.DateTime: selectDTO.DateTimeValue = DateTime.FromBinary(longValue); break;
            }
            return selectDTO;
        }

        #endregion

        #region ResourceUsageRecordDTO

        /// <summary>
        /// This is an iterator, so no reader is created and nothing is read until enumeration
        /// starts. When enumeration ends, or the enumerator is disposed early, the using blocks
        /// dispose the reader and writer, and with their default constructors that also closes both
        /// streams. The name map and the filter pass straight through to the binary loop.
        /// </summary>
        public static IEnumerable<ResourceUsageRecordDTO> ReadResourceUsageRecords(Stream stream, DateTime timeOffset, Dictionary<string, string> TableNames, Func<ResourceUsageRecordDTO, bool> filter = null, Stream origin = null)
        {
            // A null writer is allowed in the using statement; disposal is simply skipped when no
            // copy stream was given.
            using (var reader = new BinaryReader(stream))
                using (var writer = origin == null ? null : new BinaryWriter(origin))
                    foreach (var x in ReadResourceUsageRecordsBinary(reader, timeOffset, TableNames, filter, writer))
                        yield return x;
        }

        /// <summary>
        /// Eager variant that appends every record to items and returns that same list. An existing
        /// list is extended, not cleared, so repeated calls accumulate. No filter or copy stream is
        /// used, but the name map is forwarded, so table rows are resolved the same way as in the
        /// lazy path.
        /// </summary>
        public static List<ResourceUsageRecordDTO> ListResourceUsageRecords(Stream stream, DateTime timeOffset, Dictionary<string, string> TableNames, List<ResourceUsageRecordDTO> items = null)
        {
            // Creating the list before the null-stream check means callers always get a non-null
            // list back, even when no stream was given.
            if (items == null)
                items = new List<ResourceUsageRecordDTO>();
            // A null stream yields the list as it came in, or an empty new one. No BinaryReader is
            // constructed.
            if (stream == null)
                return items;
            // The foreach drives the lazy reader to the end of the stream. Disposing its
            // enumerator then closes the input stream.
            foreach (var item in ReadResourceUsageRecords(stream, timeOffset, TableNames))
                items.Add(item);
            return items;
        }

        /// <summary>
        /// The end test uses BaseStream.Length, so the stream must support seeking. The name map is
        /// optional: with it, the three string lists become table/row pairs; without it, they are
        /// read and dropped. When a copy writer is given, each record's fixed fields are appended
        /// to it before the filter runs.
        /// </summary>
        public static IEnumerable<ResourceUsageRecordDTO> ReadResourceUsageRecordsBinary(BinaryReader reader, DateTime timeOffset, Dictionary<string, string> TableNames = null, Func<ResourceUsageRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {
            // A record cut short at the end of the stream throws EndOfStreamException from the
            // first read that runs out of bytes. The loop only checks the boundary between
            // records.
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // The first header value is a whole number of hours. For example, 5 gives a
                // LogTime five hours after timeOffset, and a negative value gives an earlier time.
                var time = reader.ReadInt64();
                // The stored position is kept as OriginalPos so a consumer can relate the record
                // back to the producer's numbering.
                var pos = reader.ReadInt64();
                // The position just past the two 8-byte header values. For a record starting at
                // byte 0 this is 16, and the copy stores this value in place of the producer's
                // position.
                long curPos = reader.BaseStream.Position;
                // Seek to the end returns the copy's current length, which is the offset where
                // this record's copy will begin. For example, after 120 bytes have been copied,
                // actualPos is 120. Without a copy writer it stays 0.
                var actualPos = origin == null ? 0 : origin.BaseStream.Seek(0, SeekOrigin.End);

                // C# evaluates object initializers in textual order. The reader calls therefore
                // consume bytes exactly in the order they are listed, and moving any line changes
                // which bytes each property receives. Each optional name is a boolean flag
                // followed by a string only when the flag is true; otherwise the property is null.
                var item = new ResourceUsageRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),
                    OriginalPos = pos,
                    ActualPos = actualPos,

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    ResourceId = reader.ReadInt64(),
                    ResourceName = reader.ReadString(),
                    ResourceTypeId = reader.ReadInt32(),
                    ResourceTypeName = reader.ReadString(),
                    ResourceTypeStructuredId = reader.ReadString(),
                    UsageTypeId = reader.ReadInt32(),
                    UsageAmount = reader.ReadDouble(),
                    UsageTime = reader.ReadDouble(),
                    UsageValue = reader.ReadDouble(),
                    AttributeUsageType = reader.ReadString(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                    HasResourceFacilityName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasDestinationFacilityName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasDestinationNodeName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasRoutingInNodeName = reader.ReadBoolean() ? reader.ReadString() : null,
                };
                // The project key is the second-to-last dot-separated segment. For example,
                // "Site.Alpha.Proj" splits into three parts and yields "Alpha". The id must
                // contain at least one dot, or the index becomes -1 and the lookup throws.
                var pNames = ((string)item.ProjectStructuredId).Split('.');
                var pName = pNames[pNames.Length - 2];

                // The name map does double duty: it renames the project key and also resolves
                // facility and row table names. Without it, the record keeps no table names.
                if (TableNames != null)
                {
                    // If the map has no entry for the segment, the raw segment is kept. For
                    // example, "Alpha" becomes "ProjA" only when the map holds that key.
                    if (TableNames.TryGetValue(pName, out var tNames))
                        pName = tNames;
                    // The facility lookup uses the already renamed project, for example
                    // "ProjA.F1". A missing key leaves fName null, and the interpolation below
                    // turns that into an empty string.
                    TableNames.TryGetValue($"{pName}.{item.FacilityStructuredId}", out var fName);
                    // The first three slots are always facility, project and an empty entry. Names
                    // for rows found later are appended after them, so index 3 onward lines up
                    // one-to-one with the entries added to Rows.
                    item.TableNames = new[] { $"{fName}", $"{pName}", "" };

                    // Rows is created here, so each appended row in the next block has a list to
                    // join.
                    item.Rows = new List<TableRowPairDTO>();
                }

                // The three row readers must run in this order and be fully enumerated. They are
                // lazy, and it is the enumeration that consumes each count-prefixed list from the
                // stream. A list left unread would shift every following field.
                if (TableNames != null)
                {
                    // Only info items whose name maps to a table come back. The rest are still
                    // read from the stream and discarded inside the helper.
                    foreach (var row in ReadInfoItemRow(reader, TableNames))
                    {
                        // The indexer, unlike TryGetValue, throws KeyNotFoundException. Whenever a
                        // row is returned, the renamed project must itself be a key: with "Alpha"
                        // mapped to "ProjA", the map also needs a "ProjA" entry.
                        var tableName = $"{TableNames[pName]}InfoItem";
                        // AppendItem returns a new array, so the property is reassigned each time,
                        // keeping TableNames and Rows the same length past the first three slots.
                        item.TableNames = item.TableNames.AppendItem(tableName);
                        item.Rows.Add(row);
                    }

                    // Project rows get the mapped project name as their table name, matching each
                    // appended row by position.
                    foreach (var row in ReadProjectRow(reader, TableNames))
                    {
                        var tableName = $"{TableNames[pName]}";
                        item.TableNames = item.TableNames.AppendItem(tableName);
                        item.Rows.Add(row);
                    }

                    // Facility rows get the mapped project name joined to the facility id with a
                    // dot. For example, mapped name "P" and facility "F1" give "P.F1".
                    foreach (var row in ReadFacilityRow(reader, TableNames))
                    {
                        var tableName = $"{TableNames[pName]}.{item.FacilityStructuredId}";
                        item.TableNames = item.TableNames.AppendItem(tableName);
                        item.Rows.Add(row);
                    }
                }
                else
                {
                    // Without a map, every lookup in the helpers fails, so Rows ends up empty. The
                    // three AddRange calls are still needed because they drain the three lists
                    // from the stream.
                    item.Rows = new List<TableRowPairDTO>();
                    item.Rows.AddRange(ReadInfoItemRow(reader, TableNames));
                    item.Rows.AddRange(ReadProjectRow(reader, TableNames));
                    item.Rows.AddRange(ReadFacilityRow(reader, TableNames));
                }

                // The copy repeats the fixed fields with the same BinaryWriter encodings that the
                // reader consumed, so each field round-trips. The 7-bit length prefix of each
                // string is rewritten by Write(string).
                if (origin != null)
                {
                    // The copy header keeps the original hour count but replaces the producer's
                    // position with curPos, the source offset just past this record's header.
                    origin.Write(time);
                    origin.Write(curPos);

                    origin.Write(item.ModelHash);
                    origin.Write(item.RunNumber);
                    origin.Write(item.ReplicationNumber);
                    origin.Write(item.StructuredId);
                    origin.Write(item.DorvetecProcess);
                    origin.Write(item.SystemClock);
                    origin.Write(item.EntityId);
                    origin.Write(item.EntityName);
                    origin.Write(item.ResourceId);
                    origin.Write(item.ResourceName);
                    origin.Write(item.ResourceTypeId);
                    origin.Write(item.ResourceTypeName);
                    origin.Write(item.ResourceTypeStructuredId);
                    origin.Write(item.UsageTypeId);
                    origin.Write(item.UsageAmount);
                    origin.Write(item.UsageTime);
                    origin.Write(item.UsageValue);
                    origin.Write(item.AttributeUsageType);
                    origin.Write(item.ProjectStructuredId);
                    origin.Write(item.FacilityStructuredId);
                    // Each optional name is written as false alone when null, or as true followed
                    // by the string. This matches the flag-then-value form decoded above, so a
                    // null name costs one byte.
                    if (item.HasResourceFacilityName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasResourceFacilityName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasDestinationFacilityName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasDestinationFacilityName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasDestinationNodeName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasDestinationNodeName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasRoutingInNodeName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasRoutingInNodeName);
                    }
                    else
                        origin.Write(false);
                }
                // The filter runs after the copy, so filtered-out records are still appended to
                // the copy. A record is copied only once the consumer advances to it, and stopping
                // enumeration early leaves later records neither read nor copied.
                if (filter == null || filter(item))
                    yield return item;
            }
        }
        #endregion

        #region ResourceStateRecordDTO

        /// <summary>
        /// Stream wrapper for resource state records. It opens the reader on first enumeration and
        /// closes the input, and the copy stream if given, when enumeration finishes or the
        /// enumerator is disposed.
        /// </summary>
        public static IEnumerable<ResourceStateRecordDTO> Read(Stream stream, DateTime timeOffset, Func<ResourceStateRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
                using (var writer = origin == null ? null : new BinaryWriter(origin))
                    foreach (var x in Read(reader, timeOffset, filter, writer))
                        yield return x;
        }

        /// <summary>
        /// Decodes resource state records until the stream length is reached. Unlike the usage
        /// loop, it sets no OriginalPos or ActualPos and writes nothing to the copy writer.
        /// </summary>
        public static IEnumerable<ResourceStateRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<ResourceStateRecordDTO, bool> filter = null, BinaryWriter writer = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                // The position value is read only to advance past the 8-byte header field.
                // Skipping this read would shift every following field by eight bytes.
                var pos = reader.ReadInt64();

                // The resource fields match the usage layout up to the type id; the record then
                // ends with the project id, facility id and a two-byte state.
                var item = new ResourceStateRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    ResourceId = reader.ReadInt64(),
                    ResourceName = reader.ReadString(),
                    ResourceTypeId = reader.ReadInt32(),
                    ResourceTypeName = reader.ReadString(),
                    ResourceTypeStructuredId = reader.ReadString(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                    ResourceState = (ResourceState)unchecked((ushort)reader.ReadInt16()),
                };
                // A null filter passes every record; otherwise only records for which the filter
                // returns true are yielded.
                if (filter == null || filter(item))
                    yield return item;
            }
        }

        /// <summary>
        /// Eager variant that extends the given list, or a new one, with every resource state
        /// record and returns it. A null stream returns the list unchanged.
        /// </summary>
        public static List<ResourceStateRecordDTO> Read(Stream stream, DateTime timeOffset, List<ResourceStateRecordDTO> items = null)
        {
            if (items == null)
                items = new List<ResourceStateRecordDTO>();
            if (stream == null)
                return items;
            // The cast to the Func type is what selects the resource state streaming overload. A
            // bare null would match every record type's Stream overload and fail to compile as
            // ambiguous.
            foreach (var item in Read(stream, timeOffset, (Func<ResourceStateRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region ResourceCapacityRecordDTO

        /// <summary>
        /// Stream wrapper for capacity records. The optional copy stream is wrapped in a
        /// BinaryWriter, and both streams close when enumeration ends.
        /// </summary>
        public static IEnumerable<ResourceCapacityRecordDTO> Read(Stream stream, DateTime timeOffset, Func<ResourceCapacityRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
            using (var writer = origin == null ? null : new BinaryWriter(origin))
                foreach (var x in Read(reader, timeOffset, filter, writer))
                    yield return x;
        }

        /// <summary>
        /// Decodes capacity records and, when a writer is given, appends a copy of each one. The
        /// layout matches the usage record except that a single 64-bit capacity replaces the usage
        /// id and the three doubles.
        /// </summary>
        public static IEnumerable<ResourceCapacityRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<ResourceCapacityRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();
                // Offset just past the 16-byte header, for example 16 for the first record. It
                // goes into the copy header in place of the producer's position.
                long curPos = reader.BaseStream.Position;
                // The copy's length before this record is written, reported as ActualPos so
                // consumers can find the record in the copy.
                var actualPos = origin == null ? 0 : origin.BaseStream.Seek(0, SeekOrigin.End);

                // Initializer order fixes the read order. The first optional name here is stored
                // as HasFacilityName, and the copy below writes it back under that same property.
                var item = new ResourceCapacityRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),
                    OriginalPos = pos,
                    ActualPos = actualPos,

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    ResourceId = reader.ReadInt64(),
                    ResourceName = reader.ReadString(),
                    ResourceTypeId = reader.ReadInt32(),
                    ResourceTypeName = reader.ReadString(),
                    ResourceTypeStructuredId = reader.ReadString(),
                    ResourceCapacity = reader.ReadInt64(),
                    AttributeUsageType = reader.ReadString(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                    HasFacilityName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasDestinationFacilityName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasDestinationNodeName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasRoutingInNodeName = reader.ReadBoolean() ? reader.ReadString() : null,
                };
                // The copy is written field by field in the same order and types as the reads
                // above, so this reader can read it back.
                if (origin != null)
                {
                    origin.Write(time);
                    // curPos replaces the original position in the copy header.
                    origin.Write(curPos);

                    origin.Write(item.ModelHash);
                    origin.Write(item.RunNumber);
                    origin.Write(item.ReplicationNumber);
                    origin.Write(item.StructuredId);
                    origin.Write(item.DorvetecProcess);
                    origin.Write(item.SystemClock);
                    origin.Write(item.EntityId);
                    origin.Write(item.EntityName);
                    origin.Write(item.ResourceId);
                    origin.Write(item.ResourceName);
                    origin.Write(item.ResourceTypeId);
                    origin.Write(item.ResourceTypeName);
                    origin.Write(item.ResourceTypeStructuredId);
                    // The capacity is an 8-byte integer on both sides; changing its type on one
                    // side only would break every later field of the copy.
                    origin.Write(item.ResourceCapacity);
                    origin.Write(item.AttributeUsageType);
                    origin.Write(item.ProjectStructuredId);
                    origin.Write(item.FacilityStructuredId);
                    // The same flag-then-string encoding as the input, with a lone false for a
                    // null name.
                    if (item.HasFacilityName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasFacilityName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasDestinationFacilityName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasDestinationFacilityName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasDestinationNodeName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasDestinationNodeName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasRoutingInNodeName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasRoutingInNodeName);
                    }
                    else
                        origin.Write(false);
                }
                // Filtering happens after copying, so the copy holds every record reached whether
                // or not it is yielded.
                if (filter == null || filter(item))
                    yield return item;
            }
        }


        /// <summary>
        /// Eager capacity reader. It appends to items, or a new list, and returns an untouched list
        /// when the stream is null.
        /// </summary>
        public static List<ResourceCapacityRecordDTO> Read(Stream stream, DateTime timeOffset, List<ResourceCapacityRecordDTO> items = null)
        {
            if (items == null)
                items = new List<ResourceCapacityRecordDTO>();
            if (stream == null)
                return items;
            // The typed null filter resolves the overload; the null copy stream means no writer is
            // created.
            foreach (var item in Read(stream, timeOffset, (Func<ResourceCapacityRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region TransporterUsageRecordDTO

        /// <summary>
        /// Stream wrapper for transporter usage records; reader and optional writer are disposed
        /// when enumeration ends.
        /// </summary>
        public static IEnumerable<TransporterUsageRecordDTO> Read(Stream stream, DateTime timeOffset, Func<TransporterUsageRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
            using (var writer = origin == null ? null : new BinaryWriter(origin))
                foreach (var x in Read(reader, timeOffset, filter, writer))
                    yield return x;
        }



        /// <summary>
        /// Decodes transporter usage records. The layout parallels resource usage, but the
        /// transporter type id is a 64-bit value, where the resource type id is 32-bit. There is no
        /// row section after the optional names.
        /// </summary>
        public static IEnumerable<TransporterUsageRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<TransporterUsageRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // The hour count is added to timeOffset below. For example, 24 gives a LogTime
                // exactly one day later.
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();
                long curPos = reader.BaseStream.Position;
                // Seeking to the end makes every copied record an append, whatever the writer's
                // earlier position.
                var actualPos = origin == null ? 0 : origin.BaseStream.Seek(0, SeekOrigin.End);

                // Reads follow initializer order. The 64-bit TransporterTypeId consumes eight
                // bytes here, so a 32-bit read would misalign all later fields.
                var item = new TransporterUsageRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),
                    OriginalPos = pos,
                    ActualPos = actualPos,

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),

                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    TransporterId = reader.ReadInt64(),
                    TransporterName = reader.ReadString(),
                    TransporterTypeId = reader.ReadInt64(),
                    TransporterTypeName = reader.ReadString(),
                    TransporterTypeStructuredId = reader.ReadString(),
                    UsageTypeId = reader.ReadInt32(),
                    UsageAmount = reader.ReadDouble(),
                    UsageTime = reader.ReadDouble(),
                    UsageValue = reader.ReadDouble(),
                    AttributeUsageType = reader.ReadString(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                    HasResourceFacilityName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasDestinationFacilityName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasDestinationNodeName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasRoutingInNodeName = reader.ReadBoolean() ? reader.ReadString() : null,
                };

                // The copy writes each field with the type it was read with, including the 64-bit
                // transporter type id.
                if (origin != null)
                {
                    origin.Write(time);
                    origin.Write(curPos);

                    origin.Write(item.ModelHash);
                    origin.Write(item.RunNumber);
                    origin.Write(item.ReplicationNumber);
                    origin.Write(item.StructuredId);
                    origin.Write(item.DorvetecProcess);
                    origin.Write(item.SystemClock);
                    origin.Write(item.EntityId);
                    origin.Write(item.EntityName);
                    origin.Write(item.TransporterId);
                    origin.Write(item.TransporterName);
                    // The 8-byte type id is written back as it was read.
                    origin.Write(item.TransporterTypeId);
                    origin.Write(item.TransporterTypeName);
                    origin.Write(item.TransporterTypeStructuredId);
                    origin.Write(item.UsageTypeId);
                    origin.Write(item.UsageAmount);
                    origin.Write(item.UsageTime);
                    origin.Write(item.UsageValue);
                    origin.Write(item.AttributeUsageType);
                    origin.Write(item.ProjectStructuredId);
                    origin.Write(item.FacilityStructuredId);
                    if (item.HasResourceFacilityName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasResourceFacilityName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasDestinationFacilityName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasDestinationFacilityName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasDestinationNodeName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasDestinationNodeName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasRoutingInNodeName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasRoutingInNodeName);
                    }
                    else
                        origin.Write(false);
                }
                // Copied before filtering, so the copy can contain records that this sequence does
                // not yield.
                if (filter == null || filter(item))
                    yield return item;
            }
        }


        /// <summary>
        /// Eager transporter reader; a null stream returns the incoming or a new empty list.
        /// </summary>
        public static List<TransporterUsageRecordDTO> Read(Stream stream, DateTime timeOffset, List<TransporterUsageRecordDTO> items = null)
        {
            if (items == null)
                items = new List<TransporterUsageRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<TransporterUsageRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region ConstraintRecordDTO

        /// <summary>
        /// Stream wrapper for constraint records. It has its own method names, so no cast is needed
        /// to reach it.
        /// </summary>
        public static IEnumerable<ConstraintRecordDTO> ReadConstraintRecords(Stream stream, DateTime timeOffset, Func<ConstraintRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
            using (var writer = origin == null ? null : new BinaryWriter(origin))
                foreach (var x in ReadConstraintRecordsBinary(reader, timeOffset, filter, writer))
                    yield return x;
        }

        /// <summary>
        /// Decodes constraint records: the common header and entity fields followed by three
        /// strings. No positions are recorded and nothing is written to the copy writer.
        /// </summary>
        public static IEnumerable<ConstraintRecordDTO> ReadConstraintRecordsBinary(BinaryReader reader, DateTime timeOffset, Func<ConstraintRecordDTO, bool> filter = null, BinaryWriter writer = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();

                // Only the common prefix and three strings are read, so each record is fixed in
                // field count apart from string lengths.
                var item = new ConstraintRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    Provider = reader.ReadString(),
                    Requester = reader.ReadString(),
                    Constraint = reader.ReadString(),
                };
                // Without a filter every constraint record is yielded in stream order.
                if (filter == null || filter(item))
                    yield return item;
            }
        }


        /// <summary>
        /// Eager constraint reader that appends every record to items and returns it. Callers that
        /// pass their own list see it grow.
        /// </summary>
        public static List<ConstraintRecordDTO> ListConstraintRecords(Stream stream, DateTime timeOffset, List<ConstraintRecordDTO> items = null)
        {
            if (items == null)
                items = new List<ConstraintRecordDTO>();
            if (stream == null)
                return items;
            // Default arguments supply a null filter and a null copy stream.
            foreach (var item in ReadConstraintRecords(stream, timeOffset))
                items.Add(item);
            return items;
        }

        #endregion

        #region StateObservationRecordDTO

        /// <summary>
        /// Stream wrapper for state observation records. It opens the reader lazily and closes the
        /// streams when enumeration finishes.
        /// </summary>
        public static IEnumerable<StateObservationRecordDTO> Read(Stream stream, DateTime timeOffset, Func<StateObservationRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
            using (var writer = origin == null ? null : new BinaryWriter(origin))
                foreach (var x in Read(reader, timeOffset, filter, writer))
                    yield return x;
        }

        /// <summary>
        /// Decodes state observation records. Each ends with a four-field typed value (format,
        /// double, 64-bit, string) that CreateLogExpressionValue turns into a single typed member.
        /// When a writer is given, the record is appended to the copy before filtering.
        /// </summary>
        public static IEnumerable<StateObservationRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<StateObservationRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();
                long curPos = reader.BaseStream.Position;
                var actualPos = origin == null ? 0 : origin.BaseStream.Seek(0, SeekOrigin.End);

                // Holds the raw 64-bit tail value so the copy can write those eight bytes back
                // unchanged. The typed member may not hold them exactly, for example for a Color
                // or a Real.
                long rawLong;
                // Initializer and argument order both run left to right, so the tail is read as
                // format, double, 64-bit, string after the three optional ids. The assignment
                // inside the argument list captures the 64-bit value without an extra read.
                var item = new StateObservationRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),
                    OriginalPos = pos,
                    ActualPos = actualPos,

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    ElementName = reader.ReadString(),
                    ElementObjectId = reader.ReadInt32(),
                    ElementStructuredId = reader.ReadString(),
                    AttributeName = reader.ReadString(),
                    MentorName = reader.ReadString(),
                    MentorObjectId = reader.ReadInt32(),
                    MentorStructuredId = reader.ReadString(),
                    DataFormat = (ExpressionDataFormat)reader.ReadInt32(),
                    ExpressionTimePeriodCategory = (TimePeriodCategory)reader.ReadInt32(),
                    ExpressionTimeBasedComputation = (TimeBasedStatisticsComputation)reader.ReadInt32(),
                    ExpressionStateComputation = (StateStatisticsComputation)reader.ReadInt32(),
                    ValueLocationIndex = reader.ReadInt32(),
                    ValueType = (ExpressionValueType)reader.ReadInt32(),
                    RealValue = reader.ReadDouble(),
                    IntegerValue = reader.ReadInt64(),
                    StringValue = reader.ReadString(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                    HasAttachedFacilityStructuredId = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasAttachedResourceStructuredId = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasAttachedTransporterStructuredId = reader.ReadBoolean() ? reader.ReadString() : null,

                    LogExpressionValue = CreateLogExpressionValue(
                        "", 
                        (GalteZa.ExpressionDataFormat)reader.ReadInt32(),
                        reader.ReadDouble(), rawLong = reader.ReadInt64(), reader.ReadString()
                    ),
                };
                // The copy mirrors every field in read order; enums are written as the 32-bit
                // integers they were read from.
                if (origin != null)
                {
                    origin.Write(time);
                    origin.Write(curPos);

                    origin.Write(item.ModelHash);
                    origin.Write(item.RunNumber);
                    origin.Write(item.ReplicationNumber);
                    origin.Write(item.StructuredId);
                    origin.Write(item.DorvetecProcess);
                    origin.Write(item.SystemClock);
                    origin.Write(item.EntityId);
                    origin.Write(item.EntityName);
                    origin.Write(item.ElementName);
                    origin.Write(item.ElementObjectId);
                    origin.Write(item.ElementStructuredId);
                    origin.Write(item.AttributeName);
                    origin.Write(item.MentorName);
                    origin.Write(item.MentorObjectId);
                    origin.Write(item.MentorStructuredId);
                    // Casting to int keeps each enum at four bytes, matching the ReadInt32 used to
                    // decode it.
                    origin.Write((int)item.DataFormat);
                    origin.Write((int)item.ExpressionTimePeriodCategory);
                    origin.Write((int)item.ExpressionTimeBasedComputation);
                    origin.Write((int)item.ExpressionStateComputation);
                    origin.Write(item.ValueLocationIndex);
                    origin.Write((int)item.ValueType);
                    origin.Write(item.RealValue);
                    // IntegerValue is written as 8 bytes, matching ReadInt64.
                    origin.Write(item.IntegerValue);
                    origin.Write(item.StringValue);
                    origin.Write(item.ProjectStructuredId);
                    origin.Write(item.FacilityStructuredId);
                    // Flag-then-string for each attached id; a null id is written as a single
                    // false.
                    if (item.HasAttachedFacilityStructuredId != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasAttachedFacilityStructuredId);
                    }
                    else
                        origin.Write(false);
                    if (item.HasAttachedResourceStructuredId != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasAttachedResourceStructuredId);
                    }
                    else
                        origin.Write(false);
                    if (item.HasAttachedTransporterStructuredId != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasAttachedTransporterStructuredId);
                    }
                    else
                        origin.Write(false);
                    // Missing real and string members are written as zero or an empty string, and
                    // the 64-bit value is copied as read, so the copy always keeps the fixed
                    // four-field tail the reader expects.
                    origin.Write((int)item.LogExpressionValue.DataFormat);
                    origin.Write(item.LogExpressionValue.RealValue ?? 0);
                    origin.Write(rawLong);
                    origin.Write(item.LogExpressionValue.StringValue ?? "");
                }
                // The filter decides only what is yielded; the copy above already holds this
                // record.
                if (filter == null || filter(item))
                    yield return item;
            }
        }

        /// <summary>
        /// Eager state observation reader; the typed null filter selects the streaming overload.
        /// </summary>
        public static List<StateObservationRecordDTO> Read(Stream stream, DateTime timeOffset, List<StateObservationRecordDTO> items = null)
        {
            if (items == null)
                items = new List<StateObservationRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<StateObservationRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region TallyObservationRecordDTO

        /// <summary>
        /// Stream wrapper for tally observation records, with the same lifetime rules as the other
        /// wrappers.
        /// </summary>
        public static IEnumerable<TallyObservationRecordDTO> Read(Stream stream, DateTime timeOffset, Func<TallyObservationRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
            using (var writer = origin == null ? null : new BinaryWriter(origin))
                foreach (var x in Read(reader, timeOffset, filter, writer))
                    yield return x;
        }

        /// <summary>
        /// Decodes tally observation records. Their layout is identical to state observations,
        /// including the four-field typed value tail and the copy written before filtering.
        /// </summary>
        public static IEnumerable<TallyObservationRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<TallyObservationRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();
                long curPos = reader.BaseStream.Position;
                var actualPos = origin == null ? 0 : origin.BaseStream.Seek(0, SeekOrigin.End);

                // Raw 64-bit tail value, kept so the copy reproduces the original eight bytes
                // rather than a value rebuilt from the typed member.
                long rawLong;
                // Reads run in initializer order, and the CreateLogExpressionValue arguments are
                // read left to right within it.
                var item = new TallyObservationRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),
                    OriginalPos = pos,
                    ActualPos = actualPos,

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    ElementName = reader.ReadString(),
                    ElementObjectId = reader.ReadInt32(),
                    ElementStructuredId = reader.ReadString(),
                    AttributeName = reader.ReadString(),
                    MentorName = reader.ReadString(),
                    MentorObjectId = reader.ReadInt32(),
                    MentorStructuredId = reader.ReadString(),
                    DataFormat = (ExpressionDataFormat)reader.ReadInt32(),
                    ExpressionTimePeriodCategory = (TimePeriodCategory)reader.ReadInt32(),
                    ExpressionTimeBasedComputation = (TimeBasedStatisticsComputation)reader.ReadInt32(),
                    ExpressionStateComputation = (StateStatisticsComputation)reader.ReadInt32(),
                    ValueLocationIndex = reader.ReadInt32(),
                    ValueType = (ExpressionValueType)reader.ReadInt32(),
                    RealValue = reader.ReadDouble(),
                    IntegerValue = reader.ReadInt64(),
                    StringValue = reader.ReadString(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                    HasAttachedFacilityStructuredId = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasAttachedResourceStructuredId = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasAttachedTransporterStructuredId = reader.ReadBoolean() ? reader.ReadString() : null,

                    LogExpressionValue = CreateLogExpressionValue(
                        "",
                        (GalteZa.ExpressionDataFormat)reader.ReadInt32(),
                        reader.ReadDouble(), rawLong = reader.ReadInt64(), reader.ReadString()
                    ),
                };
                // Same field order and widths as the reads above, so the copy can be fed back
                // through this reader.
                if (origin != null)
                {
                    origin.Write(time);
                    origin.Write(curPos);

                    origin.Write(item.ModelHash);
                    origin.Write(item.RunNumber);
                    origin.Write(item.ReplicationNumber);
                    origin.Write(item.StructuredId);
                    origin.Write(item.DorvetecProcess);
                    origin.Write(item.SystemClock);
                    origin.Write(item.EntityId);
                    origin.Write(item.EntityName);
                    origin.Write(item.ElementName);
                    origin.Write(item.ElementObjectId);
                    origin.Write(item.ElementStructuredId);
                    origin.Write(item.AttributeName);
                    origin.Write(item.MentorName);
                    origin.Write(item.MentorObjectId);
                    origin.Write(item.MentorStructuredId);
                    origin.Write((int)item.DataFormat);
                    origin.Write((int)item.ExpressionTimePeriodCategory);
                    origin.Write((int)item.ExpressionTimeBasedComputation);
                    origin.Write((int)item.ExpressionStateComputation);
                    origin.Write(item.ValueLocationIndex);
                    origin.Write((int)item.ValueType);
                    origin.Write(item.RealValue);
                    origin.Write(item.IntegerValue);
                    origin.Write(item.StringValue);
                    origin.Write(item.ProjectStructuredId);
                    origin.Write(item.FacilityStructuredId);
                    if (item.HasAttachedFacilityStructuredId != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasAttachedFacilityStructuredId);
                    }
                    else
                        origin.Write(false);
                    if (item.HasAttachedResourceStructuredId != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasAttachedResourceStructuredId);
                    }
                    else
                        origin.Write(false);
                    if (item.HasAttachedTransporterStructuredId != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasAttachedTransporterStructuredId);
                    }
                    else
                        origin.Write(false);
                    // This tail uses the same zero and empty-string fallbacks as the state
                    // observation copy, and writes rawLong back unchanged.
                    origin.Write((int)item.LogExpressionValue.DataFormat);
                    origin.Write(item.LogExpressionValue.RealValue ?? 0);
                    origin.Write(rawLong);
                    origin.Write(item.LogExpressionValue.StringValue ?? "");
                }
                // Yielded only when there is no filter or the filter returns true.
                if (filter == null || filter(item))
                    yield return item;
            }
        }

        /// <summary>
        /// Eager tally reader; extends and returns the given or a new list.
        /// </summary>
        public static List<TallyObservationRecordDTO> Read(Stream stream, DateTime timeOffset, List<TallyObservationRecordDTO> items = null)
        {
            if (items == null)
                items = new List<TallyObservationRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<TallyObservationRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region MaterialUsageRecordDTO

        /// <summary>
        /// Stream wrapper for material usage records; the copy stream gets its own BinaryWriter
        /// only when supplied.
        /// </summary>
        public static IEnumerable<MaterialUsageRecordDTO> Read(Stream stream, DateTime timeOffset, Func<MaterialUsageRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
                using (var writer = origin == null ? null : new BinaryWriter(origin))
                    foreach (var x in Read(reader, timeOffset, filter, writer))
                        yield return x;
        }

        /// <summary>
        /// Decodes material usage records and, with a writer, appends each to the copy. There is no
        /// resource facility flag, so only three optional names follow the facility id.
        /// </summary>
        public static IEnumerable<MaterialUsageRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<MaterialUsageRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {

            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();
                long curPos = reader.BaseStream.Position;
                var actualPos = origin == null ? 0 : origin.BaseStream.Seek(0, SeekOrigin.End);

                // The usage type is a 32-bit enum read before the amount, then id, structured id
                // and name, in that order.
                var item = new MaterialUsageRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),
                    OriginalPos = pos,
                    ActualPos = actualPos,

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    MaterialUsageType = (MaterialUsageType)reader.ReadInt32(),
                    MaterialUsageAmount = reader.ReadDouble(),
                    MaterialId = reader.ReadInt32(),
                    MaterialStructuredId = reader.ReadString(),
                    MaterialName = reader.ReadString(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                    HasDestinationFacilityName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasDestinationNodeName = reader.ReadBoolean() ? reader.ReadString() : null,
                    HasRoutingInNodeName = reader.ReadBoolean() ? reader.ReadString() : null,
                };
                // The copy is written in the same order and with the same widths as the reads.
                if (origin != null)
                {
                    origin.Write(time);
                    origin.Write(curPos);

                    origin.Write(item.ModelHash);
                    origin.Write(item.RunNumber);
                    origin.Write(item.ReplicationNumber);
                    origin.Write(item.StructuredId);
                    origin.Write(item.DorvetecProcess);
                    origin.Write(item.SystemClock);
                    origin.Write(item.EntityId);
                    origin.Write(item.EntityName);
                    // The enum is cast to int so it takes four bytes, as it did when read.
                    origin.Write((int)item.MaterialUsageType);
                    origin.Write(item.MaterialUsageAmount);
                    origin.Write(item.MaterialId);
                    origin.Write(item.MaterialStructuredId);
                    origin.Write(item.MaterialName);
                    origin.Write(item.ProjectStructuredId);
                    origin.Write(item.FacilityStructuredId);
                    if (item.HasDestinationFacilityName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasDestinationFacilityName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasDestinationNodeName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasDestinationNodeName);
                    }
                    else
                        origin.Write(false);
                    if (item.HasRoutingInNodeName != null)
                    {
                        origin.Write(true);
                        origin.Write(item.HasRoutingInNodeName);
                    }
                    else
                        origin.Write(false);
                }
                // The copy already holds the record, whether or not the filter rejects it.
                if (filter == null || filter(item))
                    yield return item;
            }
        }


        /// <summary>
        /// Eager material usage reader; a null stream returns the list without reading.
        /// </summary>
        public static List<MaterialUsageRecordDTO> Read(Stream stream, DateTime timeOffset, List<MaterialUsageRecordDTO> items = null)
        {
            if (items == null)
                items = new List<MaterialUsageRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<MaterialUsageRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region InventoryReviewRecordDTO

        /// <summary>
        /// Stream wrapper for inventory review records; nothing is read until enumeration.
        /// </summary>
        public static IEnumerable<InventoryReviewRecordDTO> Read(Stream stream, DateTime timeOffset, Func<InventoryReviewRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
            using (var writer = origin == null ? null : new BinaryWriter(origin))
                foreach (var x in Read(reader, timeOffset, filter, writer))
                    yield return x;
        }

        /// <summary>
        /// Decodes inventory review records. No positions are kept and no copy is written.
        /// </summary>
        public static IEnumerable<InventoryReviewRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<InventoryReviewRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {

            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();

                // The material structured id and name come before the 32-bit material id here, an
                // order that differs from the material usage record.
                var item = new InventoryReviewRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    MaterialStructuredId = reader.ReadString(),
                    MaterialName = reader.ReadString(),
                    MaterialId = reader.ReadInt32(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                };
                // Null filter yields every record.
                if (filter == null || filter(item))
                    yield return item;
            }
        }



        /// <summary>
        /// Eager inventory review reader that returns the given or a new list.
        /// </summary>
        public static List<InventoryReviewRecordDTO> Read(Stream stream, DateTime timeOffset, List<InventoryReviewRecordDTO> items = null)
        {
            if (items == null)
                items = new List<InventoryReviewRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<InventoryReviewRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region TaskRecordDTO

        /// <summary>
        /// Stream wrapper for task records; it disposes the reader, closing the input, when
        /// enumeration ends.
        /// </summary>
        public static IEnumerable<TaskRecordDTO> Read(Stream stream, DateTime timeOffset, Func<TaskRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
                using (var writer = origin == null ? null : new BinaryWriter(origin))
                    foreach (var x in Read(reader, timeOffset, filter, writer))
                        yield return x;
        }

        /// <summary>
        /// Decodes task records: the common prefix, a task type name, then four
        /// name/id/structured-id triples and the project and facility ids.
        /// </summary>
        public static IEnumerable<TaskRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<TaskRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {

            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();

                // Each triple is read as string, 32-bit id, string. The order within a triple must
                // stay name, id, structured id.
                var item = new TaskRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    TaskTypeName = reader.ReadString(),
                    SourceResourceName = reader.ReadString(),
                    SourceResourceId = reader.ReadInt32(),
                    SourceResourceStructuredId = reader.ReadString(),
                    DestinationResourceName = reader.ReadString(),
                    DestinationResourceId = reader.ReadInt32(),
                    DestinationResourceStructuredId = reader.ReadString(),
                    AssociatedResourceName = reader.ReadString(),
                    AssociatedResourceId = reader.ReadInt32(),
                    AssociatedResourceStructuredId = reader.ReadString(),
                    PartName = reader.ReadString(),
                    PartId = reader.ReadInt32(),
                    PartStructuredId = reader.ReadString(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                };
                // Records are yielded in stream order when they pass the filter.
                if (filter == null || filter(item))
                    yield return item;
            }
        }


        /// <summary>
        /// Eager task reader; appends every record to items.
        /// </summary>
        public static List<TaskRecordDTO> Read(Stream stream, DateTime timeOffset, List<TaskRecordDTO> items = null)
        {
            if (items == null)
                items = new List<TaskRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<TaskRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region TaskStateRecordDTO

        /// <summary>
        /// Stream wrapper for task state records.
        /// </summary>
        public static IEnumerable<TaskStateRecordDTO> Read(Stream stream, DateTime timeOffset, Func<TaskStateRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
                using (var writer = origin == null ? null : new BinaryWriter(origin))
                    foreach (var x in Read(reader, timeOffset, filter, writer))
                        yield return x;
        }

        /// <summary>
        /// Decodes task state records: the common prefix, a 32-bit state, and the project and
        /// facility ids. Nothing is copied.
        /// </summary>
        public static IEnumerable<TaskStateRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<TaskStateRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {

            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();

                // The state is read as a 32-bit integer and cast to the enum. Values outside the
                // declared members are kept as plain numbers.
                var item = new TaskStateRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),

                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    StructuredId = reader.ReadString(),
                    DorvetecProcess = reader.ReadString(),
                    SystemClock = reader.ReadInt64(),
                    EntityId = reader.ReadInt64(),
                    EntityName = reader.ReadString(),
                    State = (TaskState)reader.ReadInt32(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                };
                // A null filter yields every task state record.
                if (filter == null || filter(item))
                    yield return item;
            }
        }

        /// <summary>
        /// Eager task state reader returning the given or a new list.
        /// </summary>
        public static List<TaskStateRecordDTO> Read(Stream stream, DateTime timeOffset, List<TaskStateRecordDTO> items = null)
        {
            if (items == null)
                items = new List<TaskStateRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<TaskStateRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region infoItemRows

        #region infoItemRow

        /// <summary>
        /// Reads one count-prefixed list of strings and returns a pair only for names whose key,
        /// the name plus "InfoItem", is in the map. For example, "Size" is looked up as
        /// "SizeInfoItem". All entries are consumed from the stream whether or not they match.
        /// </summary>
        static IEnumerable<TableRowPairDTO> ReadInfoItemRow(BinaryReader reader, Dictionary<string, string> TableNames)
        {

            // The 32-bit count says how many strings follow. Zero or a negative count reads
            // nothing further.
            var count = reader.ReadInt32();
            // Each pass consumes one string. Because this is an iterator, the strings are read
            // only as the caller enumerates, so the caller must enumerate to the end to stay
            // aligned.
            for (var a = 0; a < count; a++)
            {
                // Always asks for String, the one format ReadValueRow reads bytes for.
                var value = ReadValueRow(reader, ExpressionDataFormat.String);
                var infoItemName = new InfoItemNameDTO
                {
                    Field = InfoItemFieldColumnEnum.InfoItemName,
                    Value = (string)value,
                };
                // With a null map nothing is yielded, but the loop still consumes the strings.
                if (TableNames != null && TableNames.TryGetValue($"{infoItemName.Value}InfoItem", out var tableName))
                    yield return new TableRowPairDTO { TableName = tableName, Row = infoItemName };
            }
        }

        #endregion

        #region projectRow

        /// <summary>
        /// Reads the project list: a 32-bit count then that many strings. Names found in the map as
        /// keys are returned with the mapped table name; the rest are dropped after being read.
        /// </summary>
        static IEnumerable<TableRowPairDTO> ReadProjectRow(BinaryReader reader, Dictionary<string, string> TableNames)
        {

            var count = reader.ReadInt32();
            for (var a = 0; a < count; a++)
            {
                var value = ReadValueRow(reader, ExpressionDataFormat.String);
                var projectInfo = new ProjectInfoDTO
                {
                    Node = ProjectInfoNodeColumnEnum.Node,
                    Value = (string)value,
                };
                // The raw string is the lookup key, so no suffix is added here.
                if (TableNames != null && TableNames.TryGetValue(projectInfo.Value, out var tableName))
                    yield return new TableRowPairDTO { TableName = tableName, Row = projectInfo };
            }
        }

        #endregion

        #region facilityRow

        /// <summary>
        /// Reads the facility list in the same count-then-strings form, returning pairs only for
        /// names present in the map.
        /// </summary>
        static IEnumerable<TableRowPairDTO> ReadFacilityRow(BinaryReader reader, Dictionary<string, string> TableNames)
        {

            var count = reader.ReadInt32();
            for (var a = 0; a < count; a++)
            {
                var value = ReadValueRow(reader, ExpressionDataFormat.String);
                var facilityInfo = new FacilityInfoDTO
                {
                    Node = FacilityInfoNodeColumnEnum.Node,
                    Value = (string)value,
                };
                // The mapped table name becomes the pair's TableName, and the facility DTO keeps
                // the raw string as its value.
                if (TableNames != null && TableNames.TryGetValue(facilityInfo.Value, out var tableName))
                    yield return new TableRowPairDTO { TableName = tableName, Row = facilityInfo };
            }
        }

        #endregion

        /// <summary>
        /// Reads one value in the given format. Only String consumes bytes; any other format
        /// returns null without reading, so the stream position does not move.
        /// </summary>
        static object ReadValueRow(BinaryReader reader, ExpressionDataFormat expressionDataFormat)
        {
            switch (expressionDataFormat)
            {
                // String values use BinaryReader's length-prefixed encoding.
                case ExpressionDataFormat.String:
                    return reader.ReadString();
            }
            // This null reaches the callers' string casts, which accept it without throwing.
            return null;
        }

        #endregion

        #region ResourceInfoRecordDTO

        /// <summary>
        /// Stream wrapper for resource info records, with the same deferred open and close as the
        /// other wrappers.
        /// </summary>
        public static IEnumerable<ResourceInfoRecordDTO> Read(Stream stream, DateTime timeOffset, Func<ResourceInfoRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
                using (var writer = origin == null ? null : new BinaryWriter(origin))
                    foreach (var x in Read(reader, timeOffset, filter, writer))
                        yield return x;
        }

        /// <summary>
        /// Decodes resource info records. These carry no log time: both header values are read only
        /// to keep alignment.
        /// </summary>
        public static IEnumerable<ResourceInfoRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<ResourceInfoRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // The hour count is consumed but not used, because ResourceInfoRecordDTO is given
                // no LogTime here.
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();

                // Both ids in this record are 32-bit, and the name precedes each id: name, id,
                // type name, type id, then the structured ids.
                var item = new ResourceInfoRecordDTO
                {
                    ModelHash = reader.ReadInt32(),
                    RunNumber = reader.ReadInt32(),
                    ReplicationNumber = reader.ReadInt32(),
                    ResourceName = reader.ReadString(),
                    ResourceId = reader.ReadInt32(),
                    ResourceTypeName = reader.ReadString(),
                    ResourceTypeId = reader.ReadInt32(),
                    ResourceStructuredId = reader.ReadString(),
                    ResourceTypeStructuredId = reader.ReadString(),
                    ProjectStructuredId = reader.ReadString(),
                    FacilityStructuredId = reader.ReadString(),
                };
                // A null filter yields every record.
                if (filter == null || filter(item))
                    yield return item;
            }
        }

        /// <summary>
        /// Eager resource info reader; the timeOffset argument has no effect on these records.
        /// </summary>
        public static List<ResourceInfoRecordDTO> Read(Stream stream, DateTime timeOffset, List<ResourceInfoRecordDTO> items = null)
        {
            if (items == null)
                items = new List<ResourceInfoRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<ResourceInfoRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region PeriodicOutputStatisticRecordDTO

        /// <summary>
        /// Eager periodic output reader that extends the given or a new list; a null stream returns
        /// it unread.
        /// </summary>
        public static List<PeriodicOutputStatisticRecordDTO> Read(Stream stream, DateTime timeOffset, List<PeriodicOutputStatisticRecordDTO> items = null)
        {
            if (items == null)
                items = new List<PeriodicOutputStatisticRecordDTO>();
            if (stream == null)
                return items;
            // The typed null filter selects the periodic output streaming overload, which is
            // declared just below.
            foreach (var item in Read(stream, timeOffset, (Func<PeriodicOutputStatisticRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        /// <summary>
        /// Stream wrapper for periodic output statistic records; closes the input when enumeration
        /// ends.
        /// </summary>
        public static IEnumerable<PeriodicOutputStatisticRecordDTO> Read(Stream stream, DateTime timeOffset, Func<PeriodicOutputStatisticRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
                using (var writer = origin == null ? null : new BinaryWriter(origin))
                    foreach (var x in Read(reader, timeOffset, filter, writer))
                        yield return x;
        }

        /// <summary>
        /// Decodes periodic output statistics: the header, a name and three 32-bit enum values per
        /// record.
        /// </summary>
        public static IEnumerable<PeriodicOutputStatisticRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<PeriodicOutputStatisticRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();

                // The read order is name, data format, time period, then time-based computation.
                var item = new PeriodicOutputStatisticRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),

                    Name = reader.ReadString(),
                    DataFormat = (ExpressionDataFormat)reader.ReadInt32(),
                    TimePeriod = (TimePeriodCategory)reader.ReadInt32(),
                    TimeBasedComputation = (TimeBasedStatisticsComputation)reader.ReadInt32(),
                };
                // Records that pass the filter, or all records when it is null, are yielded.
                if (filter == null || filter(item))
                    yield return item;
            }
        }

        #endregion

        #region PeriodicStateStatisticRecordDTO

        /// <summary>
        /// Stream wrapper for periodic state statistic records.
        /// </summary>
        public static IEnumerable<PeriodicStateStatisticRecordDTO> Read(Stream stream, DateTime timeOffset, Func<PeriodicStateStatisticRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
                using (var writer = origin == null ? null : new BinaryWriter(origin))
                    foreach (var x in Read(reader, timeOffset, filter, writer))
                        yield return x;
        }

        /// <summary>
        /// Decodes periodic state statistics: the header, a name and one 32-bit computation value.
        /// </summary>
        public static IEnumerable<PeriodicStateStatisticRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<PeriodicStateStatisticRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();

                // Only two fields follow the header, so each record after the header is a string
                // plus four bytes.
                var item = new PeriodicStateStatisticRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),

                    Name = reader.ReadString(),
                    StateBasedComputation = (StateStatisticsComputation)reader.ReadInt32(),
                };
                if (filter == null || filter(item))
                    yield return item;
            }
        }

        /// <summary>
        /// Eager periodic state reader; appends every record and returns the list.
        /// </summary>
        public static List<PeriodicStateStatisticRecordDTO> Read(Stream stream, DateTime timeOffset, List<PeriodicStateStatisticRecordDTO> items = null)
        {
            if (items == null)
                items = new List<PeriodicStateStatisticRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<PeriodicStateStatisticRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion

        #region PeriodicTallyStatisticRecordDTO

        /// <summary>
        /// Stream wrapper for periodic tally statistic records.
        /// </summary>
        public static IEnumerable<PeriodicTallyStatisticRecordDTO> Read(Stream stream, DateTime timeOffset, Func<PeriodicTallyStatisticRecordDTO, bool> filter = null, Stream origin = null)
        {
            using (var reader = new BinaryReader(stream))
                using (var writer = origin == null ? null : new BinaryWriter(origin))
                    foreach (var x in Read(reader, timeOffset, filter, writer))
                        yield return x;
        }

        /// <summary>
        /// Decodes periodic tally statistics: the header, a name, a 32-bit computation value and a
        /// 32-bit location index.
        /// </summary>
        public static IEnumerable<PeriodicTallyStatisticRecordDTO> Read(BinaryReader reader, DateTime timeOffset, Func<PeriodicTallyStatisticRecordDTO, bool> filter = null, BinaryWriter origin = null)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var time = reader.ReadInt64();
                var pos = reader.ReadInt64();

                // The computation is read before the index; swapping them would exchange the two
                // values without any error.
                var item = new PeriodicTallyStatisticRecordDTO
                {
                    LogTime = timeOffset.AddHours(time),

                    Name = reader.ReadString(),
                    TimeBasedComputation = (TimeBasedStatisticsComputation)reader.ReadInt32(),
                    ValueLocationIndex = reader.ReadInt32(),
                };
                if (filter == null || filter(item))
                    yield return item;
            }
        }

        /// <summary>
        /// Eager periodic tally reader; returns the given or a new list, unread when the stream is
        /// null.
        /// </summary>
        public static List<PeriodicTallyStatisticRecordDTO> Read(Stream stream, DateTime timeOffset, List<PeriodicTallyStatisticRecordDTO> items = null)
        {
            if (items == null)
                items = new List<PeriodicTallyStatisticRecordDTO>();
            if (stream == null)
                return items;
            foreach (var item in Read(stream, timeOffset, (Func<PeriodicTallyStatisticRecordDTO, bool>)null, null))
                items.Add(item);
            return items;
        }

        #endregion
    }
}
