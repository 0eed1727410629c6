/*
 * Binds one CLR value to a parameter of a native SQLite statement, with one method per column
 * type. Every method binds SQL NULL for null or DBNull, binds a string as text whatever the column
 * type, and binds NULL for any value type it does not handle. Supported types are converted first,
 * for example a bool to 1 or 0 or a DateTime to formatted text.
 */
using System;
using System.Globalization;

namespace GridStorage
{
    internal static class SqliteParameterBinder
    {
        public const string NaNText = "NaN";

        /// <summary>
        /// Backslashes make - and : literal under any culture. The F specifiers drop trailing zero
        /// digits, and the dot too when the fraction is zero, so 13:45:30 plus 500 ms gives
        /// 13:45:30.5 and a whole second gives 13:45:30.
        /// </summary>
        public const string DateTimeFormat = "yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF";

        /// <summary>
        /// Only a double is bound as a number; an int, long or float reaches the last branch and
        /// binds NULL. NaN is bound as the text NaNText, which keeps it distinct from the NULL used
        /// for missing values.
        /// </summary>
        public static void BindReal(SQLitePCL.sqlite3_stmt stmt, int columnBindingIndex, object value)
        {
            if (value == null || value == DBNull.Value)
                SQLitePCL.raw.sqlite3_bind_null(stmt, columnBindingIndex);
            else if (value is double d)
                if (Double.IsNaN(d))
                    SQLitePCL.raw.sqlite3_bind_text(stmt, columnBindingIndex, NaNText);
                else
                    SQLitePCL.raw.sqlite3_bind_double(stmt, columnBindingIndex, d);
            else if (value is string text_value)
                SQLitePCL.raw.sqlite3_bind_text(stmt, columnBindingIndex, text_value);
            else
                SQLitePCL.raw.sqlite3_bind_null(stmt, columnBindingIndex);
        }

        /// <summary>
        /// An int or long binds as an integer and an infinite double as the text Infinity. A finite
        /// double such as 2.0 matches no branch and binds NULL.
        /// </summary>
        public static void BindInteger(SQLitePCL.sqlite3_stmt stmt, int columnBindingIndex, object value)
        {
            if (value == null || value == DBNull.Value)
                SQLitePCL.raw.sqlite3_bind_null(stmt, columnBindingIndex);
            else if (value is int int32)
                SQLitePCL.raw.sqlite3_bind_int(stmt, columnBindingIndex, int32);
            else if (value is long i64)
                SQLitePCL.raw.sqlite3_bind_int64(stmt, columnBindingIndex, i64);
            else if (value is double d && Double.IsInfinity(d))
                SQLitePCL.raw.sqlite3_bind_text(stmt, columnBindingIndex, "Infinity");
            else if (value is string text_value)
                SQLitePCL.raw.sqlite3_bind_text(stmt, columnBindingIndex, text_value);
            else
                SQLitePCL.raw.sqlite3_bind_null(stmt, columnBindingIndex);
        }

        /// <summary>
        /// true binds 1 and false binds 0; other non-string types bind NULL.
        /// </summary>
        public static void BindBoolean(SQLitePCL.sqlite3_stmt stmt, int columnBindingIndex, object value)
        {
            if (value == null || value == DBNull.Value)
                SQLitePCL.raw.sqlite3_bind_null(stmt, columnBindingIndex);
            else if (value is bool b)
                SQLitePCL.raw.sqlite3_bind_int(stmt, columnBindingIndex, b ? 1 : 0);
            else if (value is string text_value)
                SQLitePCL.raw.sqlite3_bind_text(stmt, columnBindingIndex, text_value);
            else
                SQLitePCL.raw.sqlite3_bind_null(stmt, columnBindingIndex);
        }

        /// <summary>
        /// The DateTime is formatted with DateTimeFormat under the invariant culture, so the stored
        /// text does not depend on the machine's culture settings.
        /// </summary>
        public static void BindDateTime(SQLitePCL.sqlite3_stmt stmt, int columnBindingIndex, object value)
        {
            if (value == null || value == DBNull.Value)
                SQLitePCL.raw.sqlite3_bind_null(stmt, columnBindingIndex);
            else if (value is DateTime datetime)
            {
                var datetimeText = datetime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
                SQLitePCL.raw.sqlite3_bind_text(stmt, columnBindingIndex, datetimeText);
            }
            else if (value is string text_value)
                SQLitePCL.raw.sqlite3_bind_text(stmt, columnBindingIndex, text_value);
            else
                SQLitePCL.raw.sqlite3_bind_null(stmt, columnBindingIndex);
        }

        /// <summary>
        /// Any non-null value is bound as the text from its own ToString, so the stored form of a
        /// number or date is whatever that method produces.
        /// </summary>
        public static void BindText(SQLitePCL.sqlite3_stmt stmt, int columnBindingIndex, object value)
        {
            if (value == null || value == DBNull.Value)
                SQLitePCL.raw.sqlite3_bind_null(stmt, columnBindingIndex);
            else
                SQLitePCL.raw.sqlite3_bind_text(stmt, columnBindingIndex, value.ToString());
        }
    }
}
