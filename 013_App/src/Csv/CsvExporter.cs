using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.ResourceLocations;

namespace Csv
{
    /// <summary>
    /// Writes rows to a CSV stream: a header line of the columns' display names, then one line per
    /// row with each column's value as text, every field escaped for the separator. The columns
    /// are the typed list's browsable item properties, or the browsable properties of the row type. The
    /// stream is left open for the caller to close.
    /// </summary>
    internal static class CsvExporter
    {
        /// <summary>
        /// The export kind each caller asks for; the header and rows are written the same way for
        /// each.
        /// </summary>
        public enum CsvOptions
        {
            Default,
            IncludeHeaders,
            Normalized,
            Properties,
            SystemTime,
            etL,
        }

        /// <summary>Writes the rows (a log's filtered records) with the typed list's columns.</summary>
        public static void A(ITypedList typedList, IEnumerable rows, Stream stream, char separator, CsvOptions options, IFormatProvider formatProvider)
        {
            WriteRows(typedList.GetItemProperties(null), rows, stream, separator, formatProvider);
        }

        public static void Export(ITypedList typedList, IEnumerable rows, Stream stream, char separator, CsvOptions options, IFormatProvider formatProvider)
        {
            A(typedList, rows, stream, separator, options, formatProvider);
        }

        public static void Write(ITypedList typedList, IEnumerable rows, Stream stream, char separator, CsvOptions options, IFormatProvider formatProvider)
        {
            A(typedList, rows, stream, separator, options, formatProvider);
        }

        /// <summary>Writes the rows with the browsable properties of their type as the columns.</summary>
        public static void Write<T>(IEnumerable<T> rows, Stream stream, char separator, CsvOptions options, IFormatProvider formatProvider)
        {
            PropertyDescriptorCollection columns = TypeDescriptor.GetProperties(typeof(T), new Attribute[] { BrowsableAttribute.Yes });
            WriteRows(columns, rows, stream, separator, formatProvider);
        }

        public static void WriteToCsv<T>(IEnumerable<T> rows, Stream stream, char separator, CsvOptions options, IFormatProvider formatProvider)
        {
            Write(rows, stream, separator, options, formatProvider);
        }

        private static void WriteRows(PropertyDescriptorCollection columns, IEnumerable rows, Stream stream, char separator, IFormatProvider formatProvider)
        {
            List<PropertyDescriptor> columnList = columns.Cast<PropertyDescriptor>().Where(column => column.IsBrowsable).ToList();
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8, 4096, true))
            {
                writer.WriteLine(string.Join(separator.ToString(), columnList.Select(column => CsvEscaping.Escape(column.DisplayName, separator))));
                foreach (object row in rows)
                {
                    writer.WriteLine(string.Join(separator.ToString(), columnList.Select(column => CsvEscaping.Escape(FormatValue(column, row, formatProvider), separator))));
                }
            }
        }

        /// <summary>The column's value in the row as text, through the column's converter where it has one.</summary>
        private static string FormatValue(PropertyDescriptor column, object row, IFormatProvider formatProvider)
        {
            object value = column.GetValue(row);
            if (value == null)
                return string.Empty;
            if (column.Converter != null)
                return column.Converter.ConvertToString(null, formatProvider as CultureInfo ?? CultureInfo.CurrentCulture, value);
            return Convert.ToString(value, formatProvider);
        }
    }
}
