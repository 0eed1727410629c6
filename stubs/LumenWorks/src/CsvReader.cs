// Stand-in for LumenWorks.Framework.IO.Csv.CsvReader: reads the records of a CSV text one by one, the width of a
// record fixed by the first one; malformed records are skipped and short ones padded with empty fields. The
// parsing (quotes, separators, line breaks in fields) is CsvHelper's.
using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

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
        private readonly CsvParser parser;
        private bool badData;
        private string[] first;
        private string[] current;
        private int fieldCount = -1;

        /// <param name="hasHeaders">Whether the first record holds the field names rather than values.</param>
        public CsvReader(TextReader reader, bool hasHeaders)
        {
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = hasHeaders,
                IgnoreBlankLines = false,
                BadDataFound = args => badData = true,
            };
            parser = new CsvParser(reader, configuration);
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

        /// <summary>The next well-formed record, skipping empty lines when asked; null at the end.</summary>
        private string[] ReadRaw()
        {
            while (parser.Read())
            {
                string[] record = parser.Record;
                if (badData)
                {
                    badData = false;
                    continue;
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
