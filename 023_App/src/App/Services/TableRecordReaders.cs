/*
 * Decodes a family of versioned binary record streams into objects that caller-supplied factory
 * delegates build, and can copy every byte it reads to a second stream while dropping records a
 * filter rejects. Each Read...Records iterator first reads a preamble: the file version, an
 * optional data timestamp handed to a callback, and an optional table of expression names. It then
 * reads a record count and, for each record, its fields with version-gated extras, finishing with
 * per-record expression values through the shared ReadExpressionValues. The matching Read...Header
 * methods walk the same preamble and return only the count. Because the readers are iterators, no
 * bytes move until enumeration starts, and the copied count is patched only when enumeration
 * reaches the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GalteZa;
using UnitType = Dorvetec.DorvetecEnums.UnitType;

namespace App.Services
{
    /// <summary>
    /// Keeps no state beyond constants, and every reader holds its state in locals, so calls on
    /// separate streams do not interact. Each reader uses the BinaryReader strictly forward. The
    /// optional BinaryWriter also moves forward, except when it is rewound to drop a filtered
    /// record and at the end to patch the record count.
    /// </summary>
    internal static class TableRecordReaders
    {
        // Expression value formats as stored in the files
        private const ExpressionDataFormat DoubleValueFormat = (ExpressionDataFormat)0;
        private const ExpressionDataFormat IntegerValueFormat = (ExpressionDataFormat)1;
        private const ExpressionDataFormat BooleanValueFormat = (ExpressionDataFormat)2;
        private const ExpressionDataFormat LongValueFormat = (ExpressionDataFormat)3;
        private const ExpressionDataFormat SecondLongValueFormat = (ExpressionDataFormat)4;
        private const ExpressionDataFormat StringValueFormat = (ExpressionDataFormat)5;
        /// <summary>
        /// Code 6 takes the same four-byte path as code 1, and code 4 takes the same eight-byte
        /// path as code 3. The setter still receives the original format value, so a consumer can
        /// tell the paired codes apart even though their payloads are read the same way.
        /// </summary>
        private const ExpressionDataFormat SecondIntegerValueFormat = (ExpressionDataFormat)6;

        /// <summary>
        /// A format byte meaning the value slot carries no payload. ReadExpressionValues compares
        /// the raw byte against it before casting, reads nothing further for that slot and does not
        /// call the setter. It lies outside the 0 to 6 range of the real formats.
        /// </summary>
        private const byte NoValueFormat = 255;

        #region Table Records

        /// <summary>
        /// Reads the richest layout in the file: a fixed block of scalar fields, a list of sub
        /// records, a list of named integer fields and the expression values, in that order. The
        /// sub-record, mapper, field and after-add callbacks are all optional, but their bytes are
        /// always consumed, so the reader stays aligned with the next record. When writer is given,
        /// each value is echoed straight after it is read. The copy therefore has the same layout
        /// and versions, minus any records the filter drops.
        /// </summary>
        public static IEnumerable<T> ReadTableRecords<T, TList>(BinaryReader reader, RecordStartAction<T> dataVersionFunction, TableRecordFactory<T> createRecordFunction, AddTableRecordAction<T> addRecordFunction, FieldMapper<T, TList> fieldMapperFunction, FieldSetter<T, TList> addTableRecordFunc, AfterAddAction<T, TList> afterAddTableRecordsFunc, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            // The file version is echoed first so the copy declares the same layout that every
            // later version check assumes.
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            DateTime dataTime = DateTime.MinValue;
            // The data timestamp exists only from file version 91. For older files dataTime stays
            // DateTime.MinValue and no bytes are consumed here. For example, a version-90 file
            // moves straight on to the name-table check.
            if (fileVersion >= 91)
            {
                long binaryTime = reader.ReadInt64();
                dataTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
            }
            // This is called once, before any record is read or yielded, so a consumer can set up
            // per-file state from the timestamp before the first factory call.
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            // Records refer to expression names by index into this per-file list.
            // ReadExpressionValues looks each stored index up here, so an index outside the list
            // throws ArgumentOutOfRangeException. Files before version 92 leave the list empty.
            List<string> expressionNames = new List<string>();
            if (fileVersion >= 92)
            {
                // The name count is a 16-bit short, so a file can list at most 32,767 names. The
                // loop counter is a short to match.
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    expressionNames.Add(expressionName);
                    if (writer != null) writer.Write(expressionName);
                }
            }

            // countPosition is taken before the count is copied, so this slot can be overwritten
            // later with the number of kept records. Without a writer it is 0 and is never used.
            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            // keptCount only matters when there is a writer. Without one, the else branch below
            // runs for every record, so the value just counts all records and is then ignored.
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                // This marks where this record's copy begins. A rejected record is undone by
                // seeking back here, and the next record's bytes are then written over it.
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                // Each record carries its own version, separate from the file version, and most of
                // the optional fields below are gated on this per-record value.
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);

                // The three timestamps are stored as DateTime.ToBinary longs. FromBinary restores
                // both the ticks and the Kind. The writer copies the raw long, so the echoed bytes
                // match the source exactly.
                long binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime startTime = DateTime.FromBinary(binaryTime);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime endTime = DateTime.FromBinary(binaryTime);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime dueTime = DateTime.FromBinary(binaryTime);

                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                // Records before version 132 have no separate display name, so the plain name is
                // reused. For example, a version-131 record named "A" gets displayName "A", and no
                // second string is read.
                string displayName = name;
                if (recordVersion >= 132)
                {
                    displayName = reader.ReadString();
                    if (writer != null) writer.Write(displayName);
                }

                // Category is stored from record version 185. Older records get an empty string
                // rather than null.
                string category = string.Empty;
                if (recordVersion >= 185)
                {
                    category = reader.ReadString();
                    if (writer != null) writer.Write(category);
                }

                // The state color is stored as a 32-bit ARGB integer and rebuilt with
                // Color.FromArgb. The raw integer, not the Color, is what gets echoed.
                int colorValue = reader.ReadInt32();
                if (writer != null) writer.Write(colorValue);
                Color stateColor = Color.FromArgb(colorValue);

                // Priority is stored from record version 157. Older records default to 0.
                int priority = 0;
                if (recordVersion >= 157)
                {
                    priority = reader.ReadInt32();
                    if (writer != null) writer.Write(priority);
                }

                string ownerName = reader.ReadString();
                if (writer != null) writer.Write(ownerName);
                // The owner display name falls back to the owner name under the same version-132
                // rule as the record's own display name.
                string ownerDisplayName = ownerName;
                if (recordVersion >= 132)
                {
                    ownerDisplayName = reader.ReadString();
                    if (writer != null) writer.Write(ownerDisplayName);
                }

                // The fore color is always present, but the back color only exists from record
                // version 122. Older records use the fore color for both.
                colorValue = reader.ReadInt32();
                if (writer != null) writer.Write(colorValue);
                Color foreColor = Color.FromArgb(colorValue);
                Color backColor = foreColor;
                if (recordVersion >= 122)
                {
                    colorValue = reader.ReadInt32();
                    if (writer != null) writer.Write(colorValue);
                    backColor = Color.FromArgb(colorValue);
                }

                // A quantity and four doubles follow in a fixed order. The factory call passes
                // value1, value3, value2 to match the parameter order of TableRecordFactory, so
                // the second double read lands in the parameter named value2.
                int quantity = reader.ReadInt32();
                if (writer != null) writer.Write(quantity);
                double value1 = reader.ReadDouble();
                if (writer != null) writer.Write(value1);
                double value2 = reader.ReadDouble();
                if (writer != null) writer.Write(value2);
                double value3 = reader.ReadDouble();
                if (writer != null) writer.Write(value3);
                double value4 = reader.ReadDouble();
                if (writer != null) writer.Write(value4);

                // isCritical is stored from record version 91 and isVisible from 92. Older records
                // default to false and true respectively.
                bool isCritical = false;
                if (recordVersion >= 91)
                {
                    isCritical = reader.ReadBoolean();
                    if (writer != null) writer.Write(isCritical);
                }
                bool isVisible = true;
                if (recordVersion >= 92)
                {
                    isVisible = reader.ReadBoolean();
                    if (writer != null) writer.Write(isVisible);
                }
                // This flag is gated on the file version, 103, rather than on the record version,
                // so either every record in a file carries it or none does.
                bool isEnabled = true;
                if (fileVersion >= 103)
                {
                    isEnabled = reader.ReadBoolean();
                    if (writer != null) writer.Write(isEnabled);
                }

                // Optional strings use a presence flag. When the flag is false no string follows
                // and the value stays null, which keeps "absent" distinct from an empty string.
                // The flag is echoed even when false, so the copy keeps the same shape.
                string fromResourceList = null;
                if (recordVersion >= 99)
                {
                    bool hasValue = reader.ReadBoolean();
                    if (writer != null) writer.Write(hasValue);
                    if (hasValue)
                    {
                        fromResourceList = reader.ReadString();
                        if (writer != null) writer.Write(fromResourceList);
                    }
                }

                // The recent node list is stored from record version 124 and uses the same
                // flag-then-string pattern as above.
                string recentNodeList = null;
                if (recordVersion >= 124)
                {
                    bool hasValue = reader.ReadBoolean();
                    if (writer != null) writer.Write(hasValue);
                    if (hasValue)
                    {
                        recentNodeList = reader.ReadString();
                        if (writer != null) writer.Write(recentNodeList);
                    }
                }

                // From record version 199, two optional strings follow, each with its own presence
                // flag, so either one can be null while the other is set.
                string routingGroup = null;
                string seizeLocation = null;
                if (recordVersion >= 199)
                {
                    bool hasValue = reader.ReadBoolean();
                    if (writer != null) writer.Write(hasValue);
                    if (hasValue)
                    {
                        routingGroup = reader.ReadString();
                        if (writer != null) writer.Write(routingGroup);
                    }
                    hasValue = reader.ReadBoolean();
                    if (writer != null) writer.Write(hasValue);
                    if (hasValue)
                    {
                        seizeLocation = reader.ReadString();
                        if (writer != null) writer.Write(seizeLocation);
                    }
                }

                // The owner item text is stored from record version 211 and uses the same
                // flag-then-string pattern. It stays null for older records or when the flag is
                // false.
                string ownerItemText = null;
                if (recordVersion >= 211)
                {
                    bool hasValue = reader.ReadBoolean();
                    if (writer != null) writer.Write(hasValue);
                    if (hasValue)
                    {
                        ownerItemText = reader.ReadString();
                        if (writer != null) writer.Write(ownerItemText);
                    }
                }

                // The record is built before the sub-record, field and expression sections because
                // the callbacks for those sections receive it and add to it.
                T record = createRecordFunction(name, displayName, category, ownerName, ownerDisplayName, priority, isCritical, isVisible, startTime, endTime, foreColor, backColor, ownerItemText, value1, value3, value2, stateColor, quantity, value4, dueTime, fromResourceList, recentNodeList, routingGroup, seizeLocation, isEnabled);

                // Sub records
                int subRecordVersion = reader.ReadInt32();
                // The sub-record section opens with its own version. That version is echoed but
                // does not change how the entries are parsed.
                if (writer != null) writer.Write(subRecordVersion);
                int subRecordCount = reader.ReadInt32();
                if (writer != null) writer.Write(subRecordCount);
                // Each sub record is stored as a version, a start time, an end time, a name, a
                // value and an index. It is fully read and echoed even when addRecordFunction is
                // null, which keeps the stream aligned.
                for (int i = 0; i < subRecordCount; i++)
                {
                    int subVersion = reader.ReadInt32();
                    if (writer != null) writer.Write(subVersion);
                    binaryTime = reader.ReadInt64();
                    if (writer != null) writer.Write(binaryTime);
                    DateTime subStartTime = DateTime.FromBinary(binaryTime);
                    binaryTime = reader.ReadInt64();
                    if (writer != null) writer.Write(binaryTime);
                    DateTime subEndTime = DateTime.FromBinary(binaryTime);
                    string subName = reader.ReadString();
                    if (writer != null) writer.Write(subName);
                    string subValue = reader.ReadString();
                    if (writer != null) writer.Write(subValue);
                    int subIndex = reader.ReadInt32();
                    if (writer != null) writer.Write(subIndex);
                    // The sub record's version is read and echoed but not passed on. The callback
                    // receives only the decoded times, strings and index.
                    if (addRecordFunction != null)
                        addRecordFunction(record, subStartTime, subEndTime, subName, subValue, subIndex);
                }

                // Field values
                subRecordVersion = reader.ReadInt32();
                // subRecordVersion is reused to hold the field section's own version, which is
                // likewise only echoed.
                if (writer != null) writer.Write(subRecordVersion);
                int fieldCount = reader.ReadInt32();
                if (writer != null) writer.Write(fieldCount);
                // With zero fields, neither the mapper nor the after action runs. With one or more
                // fields, the mapper runs once, the setter runs once per field, and the after
                // action runs once at the end.
                if (fieldCount > 0)
                {
                    // When no mapper is supplied, fields stays default(TList), which is null for a
                    // reference type. That default is what the setter and the after action then
                    // receive.
                    TList fields = default(TList);
                    if (fieldMapperFunction != null)
                        fields = fieldMapperFunction(record);
                    // Each field is a name followed by a 32-bit integer value. Both are consumed
                    // and echoed whether or not a setter is supplied.
                    for (int i = 0; i < fieldCount; i++)
                    {
                        string fieldName = reader.ReadString();
                        if (writer != null) writer.Write(fieldName);
                        int fieldValue = reader.ReadInt32();
                        if (writer != null) writer.Write(fieldValue);
                        if (addTableRecordFunc != null)
                            addTableRecordFunc(record, fields, fieldName, fieldValue);
                    }
                    // The after action runs only once all of the record's fields have gone through
                    // the setter, so it can act on the complete collection.
                    if (afterAddTableRecordsFunc != null)
                        afterAddTableRecordsFunc(record, fields);
                }

                // Table records always carry an expression-value section, whatever the file or
                // record version, so its version and count are read for every record.
                ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                // The filter sees the fully read record, after sub records, fields and expression
                // values have been applied. A null filter keeps every record.
                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                // The yield comes before the writer bookkeeping below, so that code runs only when
                // the consumer asks for the next record.
                if (keepRecord)
                    yield return record;
                // When a record is rejected and there is a writer, the writer seeks back to
                // recordPosition so the next record is written over it. For example, records A, B
                // and C with B rejected leave A then C in the copy and a kept count of 2.
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            // This runs only once the loop has finished. A consumer that stops enumerating early
            // therefore leaves the original count in the copy. Afterwards the writer sits just
            // past the count slot, so a caller that writes more must seek first.
            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Consumes the same preamble as ReadTableRecords (the version, the timestamp from 91 and
        /// the name table from 92) and returns the record count, leaving the reader at the first
        /// record. These thresholds must stay in step with ReadTableRecords, or the count would be
        /// read from the wrong bytes.
        /// </summary>
        public static int ReadTableHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            // The timestamp's value is discarded. It is read only to move the reader past its
            // eight bytes.
            if (version >= 91)
                reader.ReadInt64();
            if (version >= 92)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            // This is the same 32-bit count that ReadTableRecords loops over.
            return reader.ReadInt32();
        }

        #endregion

        #region Expression Values

        /// <summary>
        /// Shared by every record reader. It reads a section version, a short count and then, for
        /// each value, a name index, a format byte and a payload whose size depends on the format.
        /// The setter is optional, but payloads are consumed and echoed either way. Each setter
        /// call carries one meaningful payload: doubleValue for format 0, longValue for the
        /// integer, boolean and long formats, and stringValue for format 5.
        /// </summary>
        private static void ReadExpressionValues<T>(BinaryReader reader, ExpressionValueSetter<T> setExpressionValueFunction, List<string> expressionNames, T record, BinaryWriter writer)
        {
            // The section version is echoed but does not change how the values are read.
            int valuesVersion = reader.ReadInt32();
            if (writer != null) writer.Write(valuesVersion);
            short valueCount = reader.ReadInt16();
            if (writer != null) writer.Write(valueCount);
            for (short i = 0; i < valueCount; i++)
            {
                // The name index is a 16-bit short into the file's expression-name list, read once
                // in the preamble.
                short nameIndex = reader.ReadInt16();
                if (writer != null) writer.Write(nameIndex);
                // The name is looked up before the format byte is checked, so even a no-value slot
                // must carry an index that exists in the list.
                string expressionName = expressionNames[nameIndex];
                byte formatCode = reader.ReadByte();
                if (writer != null) writer.Write(formatCode);
                // The value 255 marks a slot with no payload. Nothing more is read for it and the
                // setter is not called, but the index and the marker byte have already been
                // echoed.
                if (formatCode == NoValueFormat)
                    continue;

                // The cast happens only after the 255 check, so every format that reaches the
                // switch comes from the stored byte.
                ExpressionDataFormat format = (ExpressionDataFormat)formatCode;
                // Codes other than 0 to 6 and 255 match no case, so no payload is read and the
                // setter is not called for them.
                switch (format)
                {
                    // A double payload passes longValue 0 and a null string. The other numeric
                    // cases pass double.NaN as doubleValue instead.
                    case DoubleValueFormat:
                        {
                            double doubleValue = reader.ReadDouble();
                            if (writer != null) writer.Write(doubleValue);
                            if (setExpressionValueFunction != null)
                                setExpressionValueFunction(record, expressionName, format, doubleValue, 0L, null);
                            break;
                        }
                    // Both integer codes read four bytes and widen them to long. The setter still
                    // receives the original format.
                    case IntegerValueFormat:
                    case SecondIntegerValueFormat:
                        {
                            int intValue = reader.ReadInt32();
                            if (writer != null) writer.Write(intValue);
                            if (setExpressionValueFunction != null)
                                setExpressionValueFunction(record, expressionName, format, double.NaN, Convert.ToInt64(intValue), null);
                            break;
                        }
                    // A one-byte boolean becomes 1 or 0 through Convert.ToInt64 and arrives in
                    // longValue.
                    case BooleanValueFormat:
                        {
                            bool boolValue = reader.ReadBoolean();
                            if (writer != null) writer.Write(boolValue);
                            if (setExpressionValueFunction != null)
                                setExpressionValueFunction(record, expressionName, format, double.NaN, Convert.ToInt64(boolValue), null);
                            break;
                        }
                    // Both long codes read eight bytes and pass them unchanged in longValue.
                    case LongValueFormat:
                    case SecondLongValueFormat:
                        {
                            long longValue = reader.ReadInt64();
                            if (writer != null) writer.Write(longValue);
                            if (setExpressionValueFunction != null)
                                setExpressionValueFunction(record, expressionName, format, double.NaN, longValue, null);
                            break;
                        }
                    // The string is length-prefixed as written by BinaryWriter. doubleValue is NaN
                    // and longValue is 0.
                    case StringValueFormat:
                        {
                            string stringValue = reader.ReadString();
                            if (writer != null) writer.Write(stringValue);
                            if (setExpressionValueFunction != null)
                                setExpressionValueFunction(record, expressionName, format, double.NaN, 0L, stringValue);
                            break;
                        }
                }
            }
        }

        #endregion

        #region Entity Records

        /// <summary>
        /// Reads entity records: creation and destruction times, name and display name, an optional
        /// description, class and object names, and a type index. Both the expression-name table
        /// and the per-record expression values depend on file version 200. Filtering, echoing and
        /// the final count patch follow the same pattern as the table reader.
        /// </summary>
        public static IEnumerable<T> ReadEntityRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, EntityFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            DateTime dataTime = DateTime.MinValue;
            if (fileVersion >= 91)
            {
                long binaryTime = reader.ReadInt64();
                dataTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
            }
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            // The name table exists only from file version 200. Older files leave the list empty
            // and also skip each record's expression section below.
            if (fileVersion >= 200)
            {
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    if (writer != null) writer.Write(expressionName);
                    expressionNames.Add(expressionName);
                }
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                long binaryTime = reader.ReadInt64();
                // Here each timestamp is decoded before it is echoed. The order makes no
                // difference to the bytes written.
                DateTime createTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                binaryTime = reader.ReadInt64();
                DateTime destroyTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                string displayName = name;
                if (recordVersion >= 132)
                {
                    displayName = reader.ReadString();
                    if (writer != null) writer.Write(displayName);
                }
                // The description is stored from record version 187. Older records get an empty
                // string.
                string description = string.Empty;
                if (recordVersion >= 187)
                {
                    description = reader.ReadString();
                    if (writer != null) writer.Write(description);
                }
                // The class name, object name and type index are always present, whatever the
                // record version.
                string className = reader.ReadString();
                if (writer != null) writer.Write(className);
                string objectName = reader.ReadString();
                if (writer != null) writer.Write(objectName);
                int typeIndex = reader.ReadInt32();
                if (writer != null) writer.Write(typeIndex);

                // The factory receives every decoded field in one call. Entity records have no
                // sub-record or field sections.
                T record = createRecordFunction(createTime, destroyTime, name, displayName, description, className, objectName, typeIndex);
                // Expression values depend on the file version here, so records in a pre-200 file
                // have none and no bytes are read for them.
                if (fileVersion >= 200)
                    ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the entity preamble (the version, the timestamp from 91 and the names from 200)
        /// and returns the record count. These thresholds must match ReadEntityRecords.
        /// </summary>
        public static int ReadEntityHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            if (version >= 91)
                reader.ReadInt64();
            // This is 200, not the 92 used by the table header, because the two layouts added
            // expression names at different versions.
            if (version >= 200)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            return reader.ReadInt32();
        }

        #endregion

        #region Timed Records

        /// <summary>
        /// Reads timed value records: a start and end time, a name, a display name that falls back
        /// to the name before version 132, and three doubles. Expression values follow when the
        /// file version reaches 200. Filtering and echoing follow the same pattern as the other
        /// readers.
        /// </summary>
        public static IEnumerable<T> ReadTimedRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, TimedFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            DateTime dataTime = DateTime.MinValue;
            if (fileVersion >= 91)
            {
                long binaryTime = reader.ReadInt64();
                dataTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
            }
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            if (fileVersion >= 200)
            {
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    if (writer != null) writer.Write(expressionName);
                    expressionNames.Add(expressionName);
                }
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                long binaryTime = reader.ReadInt64();
                DateTime startTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                binaryTime = reader.ReadInt64();
                DateTime endTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                string displayName = name;
                if (recordVersion >= 132)
                {
                    displayName = reader.ReadString();
                    if (writer != null) writer.Write(displayName);
                }
                // Three doubles are always present, in the order value, minimum and maximum. The
                // factory receives them in that same order.
                double value = reader.ReadDouble();
                if (writer != null) writer.Write(value);
                double minimum = reader.ReadDouble();
                if (writer != null) writer.Write(minimum);
                double maximum = reader.ReadDouble();
                if (writer != null) writer.Write(maximum);

                // No other sections follow except the expression values.
                T record = createRecordFunction(startTime, endTime, name, displayName, value, minimum, maximum);
                if (fileVersion >= 200)
                    ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the timed-record preamble using the same version thresholds as ReadTimedRecords
        /// and returns the record count.
        /// </summary>
        public static int ReadTimedHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            if (version >= 91)
                reader.ReadInt64();
            if (version >= 200)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            return reader.ReadInt32();
        }

        #endregion

        #region Item Records

        /// <summary>
        /// Reads item records: a time range, names with display-name fallbacks, an index, owner and
        /// constraint details, a description, a color and an active flag. Old constraint-type text
        /// is converted before the factory sees it. The expression-name table depends on the file
        /// version reaching 200, while each record's expression section depends on its own record
        /// version.
        /// </summary>
        public static IEnumerable<T> ReadItemRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, ItemFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            DateTime dataTime = DateTime.MinValue;
            if (fileVersion >= 91)
            {
                long binaryTime = reader.ReadInt64();
                dataTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
            }
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            if (fileVersion >= 200)
            {
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    if (writer != null) writer.Write(expressionName);
                    expressionNames.Add(expressionName);
                }
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                long binaryTime = reader.ReadInt64();
                DateTime startTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                binaryTime = reader.ReadInt64();
                DateTime endTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                string displayName = name;
                if (recordVersion >= 132)
                {
                    displayName = reader.ReadString();
                    if (writer != null) writer.Write(displayName);
                }
                // The item index is stored from record version 157. Older records default to 0.
                int itemIndex = 0;
                if (recordVersion >= 157)
                {
                    itemIndex = reader.ReadInt32();
                    if (writer != null) writer.Write(itemIndex);
                }
                string ownerName = reader.ReadString();
                if (writer != null) writer.Write(ownerName);
                string ownerType = reader.ReadString();
                if (writer != null) writer.Write(ownerType);
                // The raw stored text is echoed here, before any conversion below, so the copy
                // keeps whatever form the source file had.
                string constraintType = reader.ReadString();
                if (writer != null) writer.Write(constraintType);
                string itemName = reader.ReadString();
                if (writer != null) writer.Write(itemName);
                // The item display name falls back to the item name before record version 132.
                string itemDisplayName = itemName;
                if (recordVersion >= 132)
                {
                    itemDisplayName = reader.ReadString();
                    if (writer != null) writer.Write(itemDisplayName);
                }
                // The description and color are always present. The color is rebuilt from a 32-bit
                // ARGB integer.
                string description = reader.ReadString();
                if (writer != null) writer.Write(description);
                int colorValue = reader.ReadInt32();
                Color color = Color.FromArgb(colorValue);
                if (writer != null) writer.Write(colorValue);
                // The active flag is stored from record version 92. Older records are treated as
                // active.
                bool isActive = true;
                if (recordVersion >= 92)
                {
                    isActive = reader.ReadBoolean();
                    if (writer != null) writer.Write(isActive);
                }

                // Older files stored the constraint type as its enum name
                ConstraintType parsedConstraintType;
                // Text that parses as a ConstraintType member is replaced by that member's name
                // passed through SplitCamelCase, but only for records before version 147. Text
                // that does not parse is passed on as stored, and text from version 147 on is
                // never touched. Enum.TryParse also accepts numeric text, whose ToString gives the
                // member name when the value is defined.
                if (recordVersion < 147 && Enum.TryParse<ConstraintType>(constraintType, out parsedConstraintType))
                    constraintType = App.OwnerGantt.StringExtensions.SplitCamelCase(parsedConstraintType.ToString());

                T record = createRecordFunction(name, displayName, itemIndex, ownerName, ownerType, constraintType, itemName, itemDisplayName, description, startTime, endTime, isActive, color);
                // Here the record's own version, rather than the file version, decides whether an
                // expression section follows.
                if (recordVersion >= 200)
                    ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the item preamble (the version, the timestamp from 91 and the names from 200) and
        /// returns the record count.
        /// </summary>
        public static int ReadItemHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            if (version >= 91)
                reader.ReadInt64();
            if (version >= 200)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            return reader.ReadInt32();
        }

        #endregion

        #region Connection Records

        /// <summary>
        /// Reads connection records linking a from side and a to side, each with a name, display
        /// name and color. A record also carries actual and planned time ranges, an index, flags
        /// and object ids. From record version 76 an optional named-field section follows, handled
        /// through the same mapper, setter and after-action trio as the table reader.
        /// </summary>
        public static IEnumerable<T> ReadConnectionRecords<T, TList>(BinaryReader reader, Action<DateTime> dataVersionFunction, ConnectionFactory<T> createRecordFunction, FieldMapper<T, TList> fieldMapperFunction, FieldSetter<T, TList> addTableRecordFunc, AfterAddAction<T, TList> afterAddTableRecordsFunc, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            DateTime dataTime = DateTime.MinValue;
            if (fileVersion >= 91)
            {
                long binaryTime = reader.ReadInt64();
                dataTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
            }
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            if (fileVersion >= 200)
            {
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    if (writer != null) writer.Write(expressionName);
                    expressionNames.Add(expressionName);
                }
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);

                DateTime startTime, endTime, plannedStartTime, plannedEndTime;
                // Files before version 107 store only two timestamps. The first fills both start
                // and end, and the second fills both planned start and planned end. Only those two
                // longs are echoed, which matches the file version copied to the output. For
                // example, a version-100 file yields zero-length actual and planned ranges.
                if (fileVersion < 107)
                {
                    // Older files have no separate planned times
                    long binaryTime = reader.ReadInt64();
                    startTime = endTime = DateTime.FromBinary(binaryTime);
                    if (writer != null) writer.Write(binaryTime);
                    binaryTime = reader.ReadInt64();
                    plannedEndTime = plannedStartTime = DateTime.FromBinary(binaryTime);
                    if (writer != null) writer.Write(binaryTime);
                }
                else
                {
                    long binaryTime = reader.ReadInt64();
                    startTime = DateTime.FromBinary(binaryTime);
                    if (writer != null) writer.Write(binaryTime);
                    binaryTime = reader.ReadInt64();
                    endTime = DateTime.FromBinary(binaryTime);
                    if (writer != null) writer.Write(binaryTime);
                    binaryTime = reader.ReadInt64();
                    plannedStartTime = DateTime.FromBinary(binaryTime);
                    if (writer != null) writer.Write(binaryTime);
                    binaryTime = reader.ReadInt64();
                    plannedEndTime = DateTime.FromBinary(binaryTime);
                    if (writer != null) writer.Write(binaryTime);
                }

                // The from name is followed by its display name (from version 132) and its color.
                // The to side then repeats the same three fields.
                string fromName = reader.ReadString();
                if (writer != null) writer.Write(fromName);
                string fromDisplayName = fromName;
                if (recordVersion >= 132)
                {
                    fromDisplayName = reader.ReadString();
                    if (writer != null) writer.Write(fromDisplayName);
                }
                // The from color is always stored as a raw ARGB integer, and that integer is
                // echoed.
                int colorValue = reader.ReadInt32();
                Color fromColor = Color.FromArgb(colorValue);
                if (writer != null) writer.Write(colorValue);
                string toName = reader.ReadString();
                if (writer != null) writer.Write(toName);
                string toDisplayName = toName;
                if (recordVersion >= 132)
                {
                    toDisplayName = reader.ReadString();
                    if (writer != null) writer.Write(toDisplayName);
                }
                colorValue = reader.ReadInt32();
                Color toColor = Color.FromArgb(colorValue);
                if (writer != null) writer.Write(colorValue);
                // The connection index is stored from record version 157. Older records default to
                // 0.
                int connectionIndex = 0;
                if (recordVersion >= 157)
                {
                    connectionIndex = reader.ReadInt32();
                    if (writer != null) writer.Write(connectionIndex);
                }
                bool isCritical = false;
                bool isVisible = true;
                string fromObjectId = string.Empty;
                string toObjectId = string.Empty;
                // From record version 91, the critical flag and both object ids are stored
                // together. Older records get false and empty ids.
                if (recordVersion >= 91)
                {
                    isCritical = reader.ReadBoolean();
                    if (writer != null) writer.Write(isCritical);
                    fromObjectId = reader.ReadString();
                    if (writer != null) writer.Write(fromObjectId);
                    toObjectId = reader.ReadString();
                    if (writer != null) writer.Write(toObjectId);
                }
                // The visibility flag is stored from record version 92. Older records are visible.
                if (recordVersion >= 92)
                {
                    isVisible = reader.ReadBoolean();
                    if (writer != null) writer.Write(isVisible);
                }

                // The record is built before the field section so that the mapper and setter can
                // attach fields to it.
                T record = createRecordFunction(fromName, fromDisplayName, toName, toDisplayName, connectionIndex, fromObjectId, toObjectId, startTime, endTime, plannedStartTime, plannedEndTime, isCritical, isVisible, fromColor, toColor);

                // Field values
                if (recordVersion >= 76)
                {
                    recordVersion = reader.ReadInt32();
                    if (writer != null) writer.Write(recordVersion);
                    int fieldCount = reader.ReadInt32();
                    if (writer != null) writer.Write(fieldCount);
                    // As in the table reader, a zero count skips both the mapper and the after
                    // action, and each field is a string name followed by an integer.
                    if (fieldCount > 0)
                    {
                        TList fields = default(TList);
                        if (fieldMapperFunction != null)
                            fields = fieldMapperFunction(record);
                        for (int i = 0; i < fieldCount; i++)
                        {
                            string fieldName = reader.ReadString();
                            if (writer != null) writer.Write(fieldName);
                            int fieldValue = reader.ReadInt32();
                            if (writer != null) writer.Write(fieldValue);
                            if (addTableRecordFunc != null)
                                addTableRecordFunc(record, fields, fieldName, fieldValue);
                        }
                        if (afterAddTableRecordsFunc != null)
                            afterAddTableRecordsFunc(record, fields);
                    }
                }
                if (recordVersion >= 200)
                    ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the connection preamble (the version, the timestamp from 91 and the names from
        /// 200) and returns the record count.
        /// </summary>
        public static int ReadConnectionHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            if (version >= 91)
                reader.ReadInt64();
            if (version >= 200)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            return reader.ReadInt32();
        }

        #endregion

        #region Resource Records

        /// <summary>
        /// Reads resource state records: times, names, state and owner, a description, three
        /// doubles, a unit type, and two optional strings. Files below version 85 produce no
        /// records at all, and the data-version callback is never called for them. For other files
        /// the timestamp, names, filtering and echoing work as in the other readers.
        /// </summary>
        public static IEnumerable<T> ReadResourceRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, ResourceFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            // yield break ends the sequence at once. With a writer, the copy then holds only the
            // version, with no count.
            if (fileVersion < 85)
                yield break;
            DateTime dataTime = DateTime.MinValue;
            if (fileVersion >= 91)
            {
                long binaryTime = reader.ReadInt64();
                dataTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
            }
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            if (fileVersion >= 200)
            {
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    if (writer != null) writer.Write(expressionName);
                    expressionNames.Add(expressionName);
                }
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                long binaryTime = reader.ReadInt64();
                DateTime startTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                // Records before version 100 store a single time, so the end time equals the start
                // time.
                DateTime endTime = startTime;
                if (recordVersion >= 100)
                {
                    binaryTime = reader.ReadInt64();
                    endTime = DateTime.FromBinary(binaryTime);
                    if (writer != null) writer.Write(binaryTime);
                }
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                // The resource, state and owner names and the description are always present as
                // plain strings, with no display-name fallbacks.
                string resourceName = reader.ReadString();
                if (writer != null) writer.Write(resourceName);
                string stateName = reader.ReadString();
                if (writer != null) writer.Write(stateName);
                string ownerName = reader.ReadString();
                if (writer != null) writer.Write(ownerName);
                string description = reader.ReadString();
                if (writer != null) writer.Write(description);
                double value = reader.ReadDouble();
                if (writer != null) writer.Write(value);
                double minimum = reader.ReadDouble();
                if (writer != null) writer.Write(minimum);
                double maximum = reader.ReadDouble();
                if (writer != null) writer.Write(maximum);
                // The unit type is stored from record version 86 as an integer and cast to
                // UnitType. Older records get default(UnitType), the zero value.
                UnitType unitType = default(UnitType);
                if (recordVersion >= 86)
                {
                    int unitTypeValue = reader.ReadInt32();
                    unitType = (UnitType)unitTypeValue;
                    if (writer != null) writer.Write(unitTypeValue);
                }
                string stringValue = null;
                // The optional string value is stored from record version 100 and uses a presence
                // flag, so it stays null when the flag is false.
                if (recordVersion >= 100)
                {
                    bool hasValue = reader.ReadBoolean();
                    if (writer != null) writer.Write(hasValue);
                    if (hasValue)
                    {
                        stringValue = reader.ReadString();
                        if (writer != null) writer.Write(stringValue);
                    }
                }
                // The display category is stored from record version 167 with the same flag
                // pattern.
                string displayCategory = null;
                if (recordVersion >= 167)
                {
                    bool hasValue = reader.ReadBoolean();
                    if (writer != null) writer.Write(hasValue);
                    if (hasValue)
                    {
                        displayCategory = reader.ReadString();
                        if (writer != null) writer.Write(displayCategory);
                    }
                }

                // The factory receives both optional strings, either of which may be null.
                T record = createRecordFunction(startTime, endTime, name, resourceName, stateName, ownerName, description, value, minimum, maximum, unitType, stringValue, displayCategory);
                if (recordVersion >= 200)
                    ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Mirrors the reader's early exit. Below version 85 it returns 0 after reading only the
        /// version, so the reader is left just past the version.
        /// </summary>
        public static int ReadResourceHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            // Returning 0 here matches the empty sequence that ReadResourceRecords produces for
            // these files.
            if (version < 85)
                return 0;
            if (version >= 91)
                reader.ReadInt64();
            if (version >= 200)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            return reader.ReadInt32();
        }

        #endregion

        #region Unit Records

        /// <summary>
        /// Reads unit records that each carry a single time point, names, state, category, a
        /// description, a value and a unit type. The timestamp, name-table and expression gates
        /// match the other version-200 readers.
        /// </summary>
        public static IEnumerable<T> ReadUnitRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, UnitFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            DateTime dataTime = DateTime.MinValue;
            if (fileVersion >= 91)
            {
                long binaryTime = reader.ReadInt64();
                dataTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
            }
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            if (fileVersion >= 200)
            {
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    if (writer != null) writer.Write(expressionName);
                    expressionNames.Add(expressionName);
                }
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                // Only one timestamp is stored per unit record.
                long binaryTime = reader.ReadInt64();
                DateTime time = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                string objectName = reader.ReadString();
                if (writer != null) writer.Write(objectName);
                string stateName = reader.ReadString();
                if (writer != null) writer.Write(stateName);
                string category = reader.ReadString();
                if (writer != null) writer.Write(category);
                string description = reader.ReadString();
                if (writer != null) writer.Write(description);
                double value = reader.ReadDouble();
                if (writer != null) writer.Write(value);
                // The unit type is stored from record version 86. Older records get the zero value
                // of UnitType.
                UnitType unitType = default(UnitType);
                if (recordVersion >= 86)
                {
                    int unitTypeValue = reader.ReadInt32();
                    unitType = (UnitType)unitTypeValue;
                    if (writer != null) writer.Write(unitTypeValue);
                }

                // Expression values follow when the record version reaches 200.
                T record = createRecordFunction(time, name, objectName, stateName, category, description, value, unitType);
                if (recordVersion >= 200)
                    ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the unit preamble using the same thresholds as ReadUnitRecords and returns the
        /// record count.
        /// </summary>
        public static int ReadUnitHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            if (version >= 91)
                reader.ReadInt64();
            if (version >= 200)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            return reader.ReadInt32();
        }

        #endregion

        #region Conveyor Records

        /// <summary>
        /// Reads conveyor records: a time, a name, an optional description, source names, optional
        /// from and to names, an index, optional entity details, length, speed and an optional
        /// position. Most of these extras are gated on the record version, and defaults fill in
        /// older records.
        /// </summary>
        public static IEnumerable<T> ReadConveyorRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, ConveyorFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            DateTime dataTime = DateTime.MinValue;
            if (fileVersion >= 91)
            {
                long binaryTime = reader.ReadInt64();
                dataTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
            }
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            if (fileVersion >= 200)
            {
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    if (writer != null) writer.Write(expressionName);
                    expressionNames.Add(expressionName);
                }
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                long binaryTime = reader.ReadInt64();
                DateTime time = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                // The description and the position further down are both stored from record
                // version 139. Older records get an empty description and a position of 0.
                string description = string.Empty;
                if (recordVersion >= 139)
                {
                    description = reader.ReadString();
                    if (writer != null) writer.Write(description);
                }
                string sourceName = reader.ReadString();
                if (writer != null) writer.Write(sourceName);
                // The source display name falls back to the source name before version 132.
                string sourceDisplayName = sourceName;
                if (recordVersion >= 132)
                {
                    sourceDisplayName = reader.ReadString();
                    if (writer != null) writer.Write(sourceDisplayName);
                }
                // The from and to names are stored from record version 183. Older records get
                // empty strings.
                string fromName = string.Empty;
                string toName = string.Empty;
                if (recordVersion >= 183)
                {
                    fromName = reader.ReadString();
                    if (writer != null) writer.Write(fromName);
                    toName = reader.ReadString();
                    if (writer != null) writer.Write(toName);
                }
                // The conveyor index is stored from record version 157. Older records default to
                // 0.
                int conveyorIndex = 0;
                if (recordVersion >= 157)
                {
                    conveyorIndex = reader.ReadInt32();
                    if (writer != null) writer.Write(conveyorIndex);
                }
                // The entity id, entity name and category are stored together from record version
                // 255. Older records get empty strings, not nulls.
                string entityId = string.Empty;
                string entityName = string.Empty;
                string category = string.Empty;
                if (recordVersion >= 255)
                {
                    entityId = reader.ReadString();
                    if (writer != null) writer.Write(entityId);
                    entityName = reader.ReadString();
                    if (writer != null) writer.Write(entityName);
                    category = reader.ReadString();
                    if (writer != null) writer.Write(category);
                }
                // Length and speed are always present, and they come after all of the
                // version-gated strings.
                double length = reader.ReadDouble();
                if (writer != null) writer.Write(length);
                double speed = reader.ReadDouble();
                if (writer != null) writer.Write(speed);
                // Position defaults to 0 for records before version 139.
                double position = 0d;
                if (recordVersion >= 139)
                {
                    position = reader.ReadDouble();
                    if (writer != null) writer.Write(position);
                }

                // All fourteen decoded values go to the factory in one call.
                T record = createRecordFunction(time, name, description, sourceName, sourceDisplayName, fromName, toName, conveyorIndex, entityId, entityName, category, length, speed, position);
                if (recordVersion >= 200)
                    ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the conveyor preamble using the same thresholds as ReadConveyorRecords and returns
        /// the record count.
        /// </summary>
        public static int ReadConveyorHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            if (version >= 91)
                reader.ReadInt64();
            if (version >= 200)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            return reader.ReadInt32();
        }

        #endregion

        #region Vehicle Records

        /// <summary>
        /// Reads vehicle records, which have no version gates at all. The timestamp and the name
        /// table are always present, and every record has the same shape: five fixed doubles, five
        /// optional doubles and a final double, followed by expression values.
        /// </summary>
        public static IEnumerable<T> ReadVehicleRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, VehicleFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            // The timestamp is read here whatever the file version.
            long binaryTime = reader.ReadInt64();
            DateTime dataTime = DateTime.FromBinary(binaryTime);
            if (writer != null) writer.Write(binaryTime);
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            // The name table is likewise unconditional.
            short nameCount = reader.ReadInt16();
            if (writer != null) writer.Write(nameCount);
            for (short i = 0; i < nameCount; i++)
            {
                string expressionName = reader.ReadString();
                if (writer != null) writer.Write(expressionName);
                expressionNames.Add(expressionName);
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                binaryTime = reader.ReadInt64();
                DateTime time = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                string objectName = reader.ReadString();
                if (writer != null) writer.Write(objectName);
                string description = reader.ReadString();
                if (writer != null) writer.Write(description);
                double value1 = reader.ReadDouble();
                if (writer != null) writer.Write(value1);
                double value2 = reader.ReadDouble();
                if (writer != null) writer.Write(value2);
                double value3 = reader.ReadDouble();
                if (writer != null) writer.Write(value3);
                double value4 = reader.ReadDouble();
                if (writer != null) writer.Write(value4);
                double value5 = reader.ReadDouble();
                if (writer != null) writer.Write(value5);

                // Each optional value is a presence flag followed by a double only when the flag
                // is true. Absent values stay null rather than 0.
                double? optionalValue1 = null;
                double? optionalValue2 = null;
                double? optionalValue3 = null;
                double? optionalValue4 = null;
                double? optionalValue5 = null;
                bool hasValue = reader.ReadBoolean();
                if (writer != null) writer.Write(hasValue);
                if (hasValue)
                {
                    optionalValue1 = reader.ReadDouble();
                    // The double is echoed only inside the true branch, so the copy keeps the same
                    // flag-then-value shape.
                    if (writer != null) writer.Write(optionalValue1.Value);
                }
                hasValue = reader.ReadBoolean();
                if (writer != null) writer.Write(hasValue);
                if (hasValue)
                {
                    optionalValue2 = reader.ReadDouble();
                    if (writer != null) writer.Write(optionalValue2.Value);
                }
                hasValue = reader.ReadBoolean();
                if (writer != null) writer.Write(hasValue);
                if (hasValue)
                {
                    optionalValue3 = reader.ReadDouble();
                    if (writer != null) writer.Write(optionalValue3.Value);
                }
                hasValue = reader.ReadBoolean();
                if (writer != null) writer.Write(hasValue);
                if (hasValue)
                {
                    optionalValue4 = reader.ReadDouble();
                    if (writer != null) writer.Write(optionalValue4.Value);
                }
                hasValue = reader.ReadBoolean();
                if (writer != null) writer.Write(hasValue);
                if (hasValue)
                {
                    optionalValue5 = reader.ReadDouble();
                    if (writer != null) writer.Write(optionalValue5.Value);
                }
                // The last double comes after all five optional slots.
                double lastValue = reader.ReadDouble();
                if (writer != null) writer.Write(lastValue);

                T record = createRecordFunction(time, name, objectName, description, value1, value2, value3, value4, value5, optionalValue1, optionalValue2, optionalValue3, optionalValue4, optionalValue5, lastValue);
                // Every vehicle record carries an expression-value section.
                ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the version, timestamp and names without any version checks, matching
        /// ReadVehicleRecords, and returns the record count.
        /// </summary>
        public static int ReadVehicleHeader(BinaryReader reader)
        {
            reader.ReadInt32();
            reader.ReadInt64();
            short nameCount = reader.ReadInt16();
            for (short i = 0; i < nameCount; i++)
                reader.ReadString();
            return reader.ReadInt32();
        }

        #endregion

        #region Node Records

        /// <summary>
        /// Reads node records: a time range, an optional index, names, an optional category,
        /// object, state and owner names, a description and an active flag. An optional list of sub
        /// records, each a time range with a description, is delivered through
        /// addSubRecordFunction. The timestamp is always present, while names and expression values
        /// arrive from version 158.
        /// </summary>
        public static IEnumerable<T> ReadNodeRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, NodeFactory<T> createRecordFunction, SubRecordSetter<T> addSubRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            // The timestamp is read unconditionally here, unlike the readers that gate it on
            // version 91.
            long binaryTime = reader.ReadInt64();
            if (writer != null) writer.Write(binaryTime);
            DateTime dataTime = DateTime.FromBinary(binaryTime);
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            // The name table is stored from file version 158.
            if (fileVersion >= 158)
            {
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    if (writer != null) writer.Write(expressionName);
                    expressionNames.Add(expressionName);
                }
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime startTime = DateTime.FromBinary(binaryTime);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime endTime = DateTime.FromBinary(binaryTime);
                // The node index is stored from record version 156. Older records default to 0.
                int nodeIndex = 0;
                if (recordVersion >= 156)
                {
                    nodeIndex = reader.ReadInt32();
                    if (writer != null) writer.Write(nodeIndex);
                }
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                // The display name is always stored here, so there is no fallback to the name.
                string displayName = reader.ReadString();
                if (writer != null) writer.Write(displayName);
                // The category is stored from record version 181. Older records get an empty
                // string.
                string category = string.Empty;
                if (recordVersion >= 181)
                {
                    category = reader.ReadString();
                    if (writer != null) writer.Write(category);
                }
                string objectName = reader.ReadString();
                if (writer != null) writer.Write(objectName);
                string stateName = reader.ReadString();
                if (writer != null) writer.Write(stateName);
                string ownerName = reader.ReadString();
                if (writer != null) writer.Write(ownerName);
                string description = reader.ReadString();
                if (writer != null) writer.Write(description);
                bool isActive = reader.ReadBoolean();
                if (writer != null) writer.Write(isActive);

                // The record is built before its sub records so the callback can attach them.
                T record = createRecordFunction(startTime, endTime, nodeIndex, name, displayName, category, objectName, stateName, ownerName, description, isActive);

                // Sub records
                if (recordVersion >= 176)
                {
                    // The section's leading version is read into subVersion and then overwritten
                    // by each entry's own version. Neither value affects parsing.
                    int subVersion = reader.ReadInt32();
                    if (writer != null) writer.Write(subVersion);
                    int subRecordCount = reader.ReadInt32();
                    if (writer != null) writer.Write(subRecordCount);
                    // Each sub record is a version, a start time, an end time and a description.
                    // All of them are consumed even without a callback.
                    for (int i = 0; i < subRecordCount; i++)
                    {
                        subVersion = reader.ReadInt32();
                        if (writer != null) writer.Write(subVersion);
                        binaryTime = reader.ReadInt64();
                        if (writer != null) writer.Write(binaryTime);
                        DateTime subStartTime = DateTime.FromBinary(binaryTime);
                        binaryTime = reader.ReadInt64();
                        if (writer != null) writer.Write(binaryTime);
                        DateTime subEndTime = DateTime.FromBinary(binaryTime);
                        string subDescription = reader.ReadString();
                        if (writer != null) writer.Write(subDescription);
                        // A null callback is skipped by the null-conditional call, but the bytes
                        // have already been read.
                        addSubRecordFunction?.Invoke(record, subStartTime, subEndTime, subDescription);
                    }
                }
                // Expression values follow when the record version reaches 158.
                if (recordVersion >= 158)
                    ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the node preamble and returns the record count. The timestamp is always skipped
        /// and the names only from version 158.
        /// </summary>
        public static int ReadNodeHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            // This read is unconditional, matching ReadNodeRecords.
            reader.ReadInt64();
            if (version >= 158)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            return reader.ReadInt32();
        }

        #endregion

        #region Link Records

        /// <summary>
        /// Reads link records: a time range, an integer link type, a name and optional entity
        /// details. The names and expression values depend on file version 200.
        /// </summary>
        public static IEnumerable<T> ReadLinkRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, LinkFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            DateTime dataTime = DateTime.MinValue;
            if (fileVersion >= 91)
            {
                long binaryTime = reader.ReadInt64();
                dataTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
            }
            if (dataVersionFunction != null)
                dataVersionFunction(dataTime);

            List<string> expressionNames = new List<string>();
            if (fileVersion >= 200)
            {
                short nameCount = reader.ReadInt16();
                if (writer != null) writer.Write(nameCount);
                for (short i = 0; i < nameCount; i++)
                {
                    string expressionName = reader.ReadString();
                    if (writer != null) writer.Write(expressionName);
                    expressionNames.Add(expressionName);
                }
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                long binaryTime = reader.ReadInt64();
                DateTime startTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                binaryTime = reader.ReadInt64();
                DateTime endTime = DateTime.FromBinary(binaryTime);
                if (writer != null) writer.Write(binaryTime);
                // The link type is stored as a raw integer and passed to the factory as an int,
                // without any cast.
                int linkType = reader.ReadInt32();
                if (writer != null) writer.Write(linkType);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                // The entity id and name are stored from record version 177. Older records leave
                // them null, unlike the conveyor reader's empty strings.
                string entityId = null;
                string entityName = null;
                if (recordVersion >= 177)
                {
                    entityId = reader.ReadString();
                    if (writer != null) writer.Write(entityId);
                    entityName = reader.ReadString();
                    if (writer != null) writer.Write(entityName);
                }

                // Link records have no sections other than the expression values.
                T record = createRecordFunction(startTime, endTime, linkType, name, entityId, entityName);
                // This uses the file version, so all of a file's records either have expression
                // values or lack them.
                if (fileVersion >= 200)
                    ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the link preamble using the same thresholds as ReadLinkRecords and returns the
        /// record count.
        /// </summary>
        public static int ReadLinkHeader(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            if (version >= 91)
                reader.ReadInt64();
            if (version >= 200)
            {
                short nameCount = reader.ReadInt16();
                for (short i = 0; i < nameCount; i++)
                    reader.ReadString();
            }
            return reader.ReadInt32();
        }

        #endregion

        #region Name Records

        /// <summary>
        /// Reads name records, which carry no timestamp, so this reader has no data-version
        /// callback. The name table is always present, and each record is a name, a display name
        /// and a description, followed by expression values.
        /// </summary>
        public static IEnumerable<T> ReadNameRecords<T>(BinaryReader reader, NameFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);

            // The name table follows the version directly because there is no timestamp before it.
            List<string> expressionNames = new List<string>();
            short nameCount = reader.ReadInt16();
            if (writer != null) writer.Write(nameCount);
            for (short i = 0; i < nameCount; i++)
            {
                string expressionName = reader.ReadString();
                if (writer != null) writer.Write(expressionName);
                expressionNames.Add(expressionName);
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                string displayName = reader.ReadString();
                if (writer != null) writer.Write(displayName);
                string description = reader.ReadString();
                if (writer != null) writer.Write(description);

                // The record version is read and echoed but does not change this layout.
                T record = createRecordFunction(name, displayName, description);
                ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips only the version and the name table, because this layout has no timestamp, and
        /// returns the record count.
        /// </summary>
        public static int ReadNameHeader(BinaryReader reader)
        {
            reader.ReadInt32();
            short nameCount = reader.ReadInt16();
            for (short i = 0; i < nameCount; i++)
                reader.ReadString();
            return reader.ReadInt32();
        }

        #endregion

        #region Station Records

        /// <summary>
        /// Reads station records with a fixed layout. The timestamp and name table are always
        /// present, and each record holds a name, a time range, several strings, a value, a
        /// capacity and a unit type.
        /// </summary>
        public static IEnumerable<T> ReadStationRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, StationFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            long binaryTime = reader.ReadInt64();
            if (writer != null) writer.Write(binaryTime);
            DateTime dataTime = DateTime.FromBinary(binaryTime);
            // The null-conditional invoke is equivalent to the explicit null checks in the other
            // readers.
            dataVersionFunction?.Invoke(dataTime);

            List<string> expressionNames = new List<string>();
            short nameCount = reader.ReadInt16();
            if (writer != null) writer.Write(nameCount);
            for (short i = 0; i < nameCount; i++)
            {
                string expressionName = reader.ReadString();
                if (writer != null) writer.Write(expressionName);
                expressionNames.Add(expressionName);
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                // In this layout the name comes before the times, unlike most of the other
                // readers.
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime startTime = DateTime.FromBinary(binaryTime);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime endTime = DateTime.FromBinary(binaryTime);
                string objectName = reader.ReadString();
                if (writer != null) writer.Write(objectName);
                string stationName = reader.ReadString();
                if (writer != null) writer.Write(stationName);
                string entityName = reader.ReadString();
                if (writer != null) writer.Write(entityName);
                string category = reader.ReadString();
                if (writer != null) writer.Write(category);
                string description = reader.ReadString();
                if (writer != null) writer.Write(description);
                double value = reader.ReadDouble();
                if (writer != null) writer.Write(value);
                double capacity = reader.ReadDouble();
                if (writer != null) writer.Write(capacity);
                // The unit type is always present and is stored as an integer.
                int unitTypeValue = reader.ReadInt32();
                UnitType unitType = (UnitType)unitTypeValue;
                if (writer != null) writer.Write(unitTypeValue);

                // The factory receives the name first, matching the StationFactory parameter
                // order.
                T record = createRecordFunction(name, startTime, endTime, objectName, stationName, entityName, category, description, value, capacity, unitType);
                ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the version, timestamp and names unconditionally and returns the record count.
        /// </summary>
        public static int ReadStationHeader(BinaryReader reader)
        {
            reader.ReadInt32();
            reader.ReadInt64();
            short nameCount = reader.ReadInt16();
            for (short i = 0; i < nameCount; i++)
                reader.ReadString();
            return reader.ReadInt32();
        }

        #endregion

        #region Path Records

        /// <summary>
        /// Reads path records with a fixed layout: a name, a time range, from, to and object names,
        /// a category, a description, five doubles and a unit type, followed by expression values.
        /// </summary>
        public static IEnumerable<T> ReadPathRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, PathFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            long binaryTime = reader.ReadInt64();
            if (writer != null) writer.Write(binaryTime);
            DateTime dataTime = DateTime.FromBinary(binaryTime);
            dataVersionFunction?.Invoke(dataTime);

            List<string> expressionNames = new List<string>();
            short nameCount = reader.ReadInt16();
            if (writer != null) writer.Write(nameCount);
            for (short i = 0; i < nameCount; i++)
            {
                string expressionName = reader.ReadString();
                if (writer != null) writer.Write(expressionName);
                expressionNames.Add(expressionName);
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime startTime = DateTime.FromBinary(binaryTime);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime endTime = DateTime.FromBinary(binaryTime);
                // The from, to and object names, the category and the description are all plain
                // strings with no presence flags.
                string fromName = reader.ReadString();
                if (writer != null) writer.Write(fromName);
                string toName = reader.ReadString();
                if (writer != null) writer.Write(toName);
                string objectName = reader.ReadString();
                if (writer != null) writer.Write(objectName);
                string category = reader.ReadString();
                if (writer != null) writer.Write(category);
                string description = reader.ReadString();
                if (writer != null) writer.Write(description);
                // The five doubles are always present and are passed on in the order they are
                // read.
                double value1 = reader.ReadDouble();
                if (writer != null) writer.Write(value1);
                double value2 = reader.ReadDouble();
                if (writer != null) writer.Write(value2);
                double value3 = reader.ReadDouble();
                if (writer != null) writer.Write(value3);
                double value4 = reader.ReadDouble();
                if (writer != null) writer.Write(value4);
                double value5 = reader.ReadDouble();
                if (writer != null) writer.Write(value5);
                // The unit type comes last and is stored as an integer.
                int unitTypeValue = reader.ReadInt32();
                UnitType unitType = (UnitType)unitTypeValue;
                if (writer != null) writer.Write(unitTypeValue);

                T record = createRecordFunction(name, startTime, endTime, fromName, toName, objectName, category, description, value1, value2, value3, value4, value5, unitType);
                ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the path preamble unconditionally and returns the record count.
        /// </summary>
        public static int ReadPathHeader(BinaryReader reader)
        {
            reader.ReadInt32();
            reader.ReadInt64();
            short nameCount = reader.ReadInt16();
            for (short i = 0; i < nameCount; i++)
                reader.ReadString();
            return reader.ReadInt32();
        }

        #endregion

        #region Route Records

        /// <summary>
        /// Reads route records with a fixed layout matching the path reader, except that an integer
        /// step count comes before three doubles instead of five.
        /// </summary>
        public static IEnumerable<T> ReadRouteRecords<T>(BinaryReader reader, Action<DateTime> dataVersionFunction, RouteFactory<T> createRecordFunction, ExpressionValueSetter<T> setExpressionValueFunction, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
        {
            int fileVersion = reader.ReadInt32();
            if (writer != null) writer.Write(fileVersion);
            long binaryTime = reader.ReadInt64();
            if (writer != null) writer.Write(binaryTime);
            DateTime dataTime = DateTime.FromBinary(binaryTime);
            dataVersionFunction?.Invoke(dataTime);

            List<string> expressionNames = new List<string>();
            short nameCount = reader.ReadInt16();
            if (writer != null) writer.Write(nameCount);
            for (short i = 0; i < nameCount; i++)
            {
                string expressionName = reader.ReadString();
                if (writer != null) writer.Write(expressionName);
                expressionNames.Add(expressionName);
            }

            int recordCount = reader.ReadInt32();
            long countPosition = writer?.BaseStream.Position ?? 0L;
            if (writer != null) writer.Write(recordCount);
            int keptCount = 0;
            for (int index = 0; index < recordCount; index++)
            {
                long recordPosition = writer?.BaseStream.Position ?? 0L;
                int recordVersion = reader.ReadInt32();
                if (writer != null) writer.Write(recordVersion);
                string name = reader.ReadString();
                if (writer != null) writer.Write(name);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime startTime = DateTime.FromBinary(binaryTime);
                binaryTime = reader.ReadInt64();
                if (writer != null) writer.Write(binaryTime);
                DateTime endTime = DateTime.FromBinary(binaryTime);
                string fromName = reader.ReadString();
                if (writer != null) writer.Write(fromName);
                string toName = reader.ReadString();
                if (writer != null) writer.Write(toName);
                string objectName = reader.ReadString();
                if (writer != null) writer.Write(objectName);
                string category = reader.ReadString();
                if (writer != null) writer.Write(category);
                string description = reader.ReadString();
                if (writer != null) writer.Write(description);
                // The step count is a 32-bit integer stored before the three doubles.
                int stepCount = reader.ReadInt32();
                if (writer != null) writer.Write(stepCount);
                double value1 = reader.ReadDouble();
                if (writer != null) writer.Write(value1);
                double value2 = reader.ReadDouble();
                if (writer != null) writer.Write(value2);
                double value3 = reader.ReadDouble();
                if (writer != null) writer.Write(value3);
                int unitTypeValue = reader.ReadInt32();
                UnitType unitType = (UnitType)unitTypeValue;
                if (writer != null) writer.Write(unitTypeValue);

                // All of the decoded fields go to the factory in one call, and the expression
                // values follow.
                T record = createRecordFunction(name, startTime, endTime, fromName, toName, objectName, category, description, stepCount, value1, value2, value3, unitType);
                ReadExpressionValues(reader, setExpressionValueFunction, expressionNames, record, writer);

                bool keepRecord = filterRecordFunc?.Invoke(record) ?? true;
                if (keepRecord)
                    yield return record;
                if (!keepRecord && writer != null)
                    writer.Seek((int)recordPosition, SeekOrigin.Begin);
                else
                    keptCount++;
            }

            if (writer != null)
            {
                writer.Seek((int)countPosition, SeekOrigin.Begin);
                writer.Write(keptCount);
            }
        }

        /// <summary>
        /// Skips the route preamble unconditionally and returns the record count.
        /// </summary>
        public static int ReadRouteHeader(BinaryReader reader)
        {
            reader.ReadInt32();
            reader.ReadInt64();
            short nameCount = reader.ReadInt16();
            for (short i = 0; i < nameCount; i++)
                reader.ReadString();
            return reader.ReadInt32();
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Called once per file with the stored data timestamp, or with DateTime.MinValue when the
        /// file has none.
        /// </summary>
        public delegate void RecordStartAction<T>(DateTime dataTime);

        /// <summary>
        /// Receives each table sub record's times, name, value and index, together with the record
        /// it belongs to.
        /// </summary>
        public delegate void AddTableRecordAction<T>(T record, DateTime startTime, DateTime endTime, string name, string value, int index);

        /// <summary>
        /// Returns the collection that every FieldSetter call and the AfterAddAction call receive
        /// for one record.
        /// </summary>
        public delegate TList FieldMapper<T, TList>(T record);

        /// <summary>
        /// The format value decides which payload argument matters: doubleValue for format 0,
        /// stringValue for format 5, and longValue otherwise. The unused arguments hold NaN, 0 or
        /// null.
        /// </summary>
        public delegate void ExpressionValueSetter<T>(T record, string expressionName, ExpressionDataFormat format, double doubleValue, long longValue, string stringValue);

        /// <summary>
        /// Builds an entity record from its decoded fields. The description is empty for records
        /// before version 187.
        /// </summary>
        public delegate T EntityFactory<T>(DateTime createTime, DateTime destroyTime, string name, string displayName, string description, string className, string objectName, int typeIndex);

        /// <summary>
        /// The constraintType argument has already been converted for records before version 147.
        /// </summary>
        public delegate T ItemFactory<T>(string name, string displayName, int itemIndex, string ownerName, string ownerType, string constraintType, string itemName, string itemDisplayName, string description, DateTime startTime, DateTime endTime, bool isActive, Color color);

        /// <summary>
        /// stringValue and displayCategory may be null, either because the presence flag was false
        /// or because the record is too old to have them.
        /// </summary>
        public delegate T ResourceFactory<T>(DateTime startTime, DateTime endTime, string name, string resourceName, string stateName, string ownerName, string description, double value, double minimum, double maximum, UnitType unitType, string stringValue, string displayCategory);

        /// <summary>
        /// Older records pass empty strings and zeros for the fields their version lacks.
        /// </summary>
        public delegate T ConveyorFactory<T>(DateTime time, string name, string description, string sourceName, string sourceDisplayName, string fromName, string toName, int conveyorIndex, string entityId, string entityName, string category, double length, double speed, double position);

        /// <summary>
        /// Receives a node's fields before any of its sub records are delivered.
        /// </summary>
        public delegate T NodeFactory<T>(DateTime startTime, DateTime endTime, int nodeIndex, string name, string displayName, string category, string objectName, string stateName, string ownerName, string description, bool isActive);

        /// <summary>
        /// entityId and entityName are null for records before version 177.
        /// </summary>
        public delegate T LinkFactory<T>(DateTime startTime, DateTime endTime, int linkType, string name, string entityId, string entityName);

        /// <summary>
        /// The name is the first parameter, matching the station layout.
        /// </summary>
        public delegate T StationFactory<T>(string name, DateTime startTime, DateTime endTime, string objectName, string stationName, string entityName, string category, string description, double value, double capacity, UnitType unitType);

        /// <summary>
        /// stepCount comes before the three doubles, in stored order.
        /// </summary>
        public delegate T RouteFactory<T>(string name, DateTime startTime, DateTime endTime, string fromName, string toName, string objectName, string category, string description, int stepCount, double value1, double value2, double value3, UnitType unitType);

        /// <summary>
        /// The parameter order places value3 before value2. ReadTableRecords passes its arguments
        /// to match this order by position.
        /// </summary>
        public delegate T TableRecordFactory<T>(string name, string displayName, string category, string ownerName, string ownerDisplayName, int priority, bool isCritical, bool isVisible, DateTime startTime, DateTime endTime, Color foreColor, Color backColor, string ownerItemText, double value1, double value3, double value2, Color stateColor, int quantity, double value4, DateTime dueTime, string fromResourceList, string recentNodeList, string routingGroup, string seizeLocation, bool isEnabled);

        /// <summary>
        /// Called once per stored field, with the collection that the FieldMapper returned.
        /// </summary>
        public delegate void FieldSetter<T, TList>(T record, TList fields, string fieldName, int fieldValue);

        /// <summary>
        /// Called once after the last field of a record with at least one field.
        /// </summary>
        public delegate void AfterAddAction<T, TList>(T record, TList fields);

        /// <summary>
        /// Return true to keep a record. The filter is called only after the record has been fully
        /// read.
        /// </summary>
        public delegate bool RecordFilter<T>(T record);

        /// <summary>
        /// Receives the three doubles in their stored order: value, minimum and maximum.
        /// </summary>
        public delegate T TimedFactory<T>(DateTime startTime, DateTime endTime, string name, string displayName, double value, double minimum, double maximum);

        /// <summary>
        /// For files before version 107, start equals end and planned start equals planned end.
        /// </summary>
        public delegate T ConnectionFactory<T>(string fromName, string fromDisplayName, string toName, string toDisplayName, int connectionIndex, string fromObjectId, string toObjectId, DateTime startTime, DateTime endTime, DateTime plannedStartTime, DateTime plannedEndTime, bool isCritical, bool isVisible, Color fromColor, Color toColor);

        /// <summary>
        /// Receives a single time point, with no end time.
        /// </summary>
        public delegate T UnitFactory<T>(DateTime time, string name, string objectName, string stateName, string category, string description, double value, UnitType unitType);

        /// <summary>
        /// The optional values are null when their presence flag was false.
        /// </summary>
        public delegate T VehicleFactory<T>(DateTime time, string name, string objectName, string description, double value1, double value2, double value3, double value4, double value5, double? optionalValue1, double? optionalValue2, double? optionalValue3, double? optionalValue4, double? optionalValue5, double lastValue);

        /// <summary>
        /// Receives one node sub record's time range and description.
        /// </summary>
        public delegate void SubRecordSetter<T>(T record, DateTime startTime, DateTime endTime, string description);

        /// <summary>
        /// Builds a record from three strings and has no time fields.
        /// </summary>
        public delegate T NameFactory<T>(string name, string displayName, string description);

        /// <summary>
        /// Receives five doubles and a unit type, in stored order.
        /// </summary>
        public delegate T PathFactory<T>(string name, DateTime startTime, DateTime endTime, string fromName, string toName, string objectName, string category, string description, double value1, double value2, double value3, double value4, double value5, UnitType unitType);

        #endregion
    }
}
