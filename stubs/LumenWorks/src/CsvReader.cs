// Stand-in for LumenWorks.Framework.IO.Csv.CsvReader: reads the records of a CSV text one by one, the width of a
// record fixed by the first one; malformed records are skipped and short ones padded with empty fields. The
// parsing (quotes, separators, line breaks in fields) is Sylvan.Data.Csv's.
using System;
using System.IO;
using Sylvan.Data.Csv;

namespace LumenWorks.Framework.IO.Csv
{
    public enum ParseErrorAction
    {
        /// <summary>A malformed record is skipped and reading goes on with the next one.</summary>
        AdvanceToNextLine,
    }

    public enum MissingFieldAction
    {
        /// <summary>A record with fewer fields than the first is padded with empty fields.</summary>
        ReplaceByEmpty,
    }

    public class CsvReader : IDisposable
    {
        private readonly CsvDataReader parser;
        private string[] first;
        private string[] current;
        private int fieldCount = -1;

        /// <param name="hasHeaders">Whether the first record holds the field names rather than values.</param>
        public CsvReader(TextReader reader, bool hasHeaders)
        {
            parser = CsvDataReader.Create(reader, new CsvDataReaderOptions { HasHeaders = false });
            if (hasHeaders)
            {
                first = null;
                fieldCount = ReadRaw()?.Length ?? 0;
            }
        }

        public ParseErrorAction DefaultParseErrorAction { get; set; }

        public MissingFieldAction MissingFieldAction { get; set; }

        public bool SkipEmptyLines { get; set; } = true;

        /// <summary>The number of fields of a record: the first record's, read ahead when asked for before any record.</summary>
        public int FieldCount
        {
            get
            {
                if (fieldCount < 0)
                {
                    first = ReadRaw();
                    fieldCount = first?.Length ?? 0;
                }
                return fieldCount;
            }
        }

        public bool ReadNextRecord()
        {
            if (fieldCount < 0)
            {
                _ = FieldCount;
            }
            string[] record;
            if (first != null)
            {
                record = first;
                first = null;
            }
            else
            {
                // Records longer than the first are malformed and skipped.
                do
                {
                    record = ReadRaw();
                }
                while (record != null && record.Length > fieldCount);
            }
            if (record == null)
            {
                current = null;
                return false;
            }
            if (record.Length < fieldCount)
            {
                Array.Resize(ref record, fieldCount);
                for (int i = 0; i < fieldCount; i++)
                {
                    record[i] ??= string.Empty;
                }
            }
            current = record;
            return true;
        }

        public string this[int field] => current[field];

        public void Dispose()
        {
            parser.Dispose();
        }

        /// <summary>The next record, skipping empty lines when asked; null at the end.</summary>
        private string[] ReadRaw()
        {
            while (parser.Read())
            {
                var record = new string[parser.RowFieldCount];
                for (int i = 0; i < record.Length; i++)
                {
                    record[i] = parser.GetString(i);
                }
                if (SkipEmptyLines && record.Length == 1 && record[0].Length == 0)
                {
                    continue;
                }
                return record;
            }
            return null;
        }
    }
}
