using System;
using SQLitePCL;

namespace Commands;

/// <summary>
/// SQLite parameter binding helpers that bind values into
/// SQLite bind calls (sqlite3_bind_*).
///
/// <para>All methods handle NULL/DBNull coercion and type pass-through:
/// - Matching value types and strings bind directly.
/// - null/DBNull inputs bind a NULL parameter.
/// - Other types fall through to a NULL bind.</para>
/// </summary>
internal static class SqliteBinder
{
	public const string NaNText = "NaN";
	/// <summary>
	/// Escaped dashes and colons stay literal under any culture; FFFFFFF drops trailing zero
	/// fractions, so 12:00:00.5000000 is written as "12:00:00.5".
	/// </summary>
	public const string DateTimeFormat = "yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF";

	/// <summary>
	/// Binds a value to a SQLite REAL (double) column parameter.
	/// Accepts double (NaN is stored as TEXT "NaN"),
	/// string (TEXT fallback), or null.
	/// </summary>
	public static void BindReal(sqlite3_stmt stmt, int paramIndex, object? value)
	{
		if (value is null || value is DBNull)
		{
			raw.sqlite3_bind_null(stmt, paramIndex);
			return;
		}

		switch (value)
		{
			case double doubleVal:
				// A NaN is written as the text "NaN", so a reader of this column can get a string
				// back instead of a double.
				if (double.IsNaN(doubleVal))
					raw.sqlite3_bind_text(stmt, paramIndex, NaNText);
				else
					raw.sqlite3_bind_double(stmt, paramIndex, doubleVal);
				break;

			case string strVal:
				raw.sqlite3_bind_text(stmt, paramIndex, strVal);
				break;

			default:
				raw.sqlite3_bind_null(stmt, paramIndex);
				break;
		}
	}

	/// <summary>
	/// Binds a value to a SQLite INTEGER column parameter.
	/// Accepts int, long, double (Infinity kept as TEXT),
	/// string (TEXT fallback), or null.
	/// </summary>
	public static void BindInteger(sqlite3_stmt stmt, int paramIndex, object? value)
	{
		if (value is null || value is DBNull)
		{
			raw.sqlite3_bind_null(stmt, paramIndex);
			return;
		}

		switch (value)
		{
			case int intVal:
				raw.sqlite3_bind_int(stmt, paramIndex, intVal);
				break;

			case long longVal:
				raw.sqlite3_bind_int64(stmt, paramIndex, longVal);
				break;

			// Only an infinite double is accepted; a finite double falls to the default arm and is
			// bound as NULL.
			case double dblVal when double.IsInfinity(dblVal):
				raw.sqlite3_bind_text(stmt, paramIndex, "Infinity");
				break;

			case string strVal:
				raw.sqlite3_bind_text(stmt, paramIndex, strVal);
				break;

			default:
				raw.sqlite3_bind_null(stmt, paramIndex);
				break;
		}
	}

	/// <summary>
	/// Binds a value to a SQLite BOOLEAN column parameter.
	/// Accepts bool, string (TEXT fallback), or null.
	/// </summary>
	public static void BindBoolean(sqlite3_stmt stmt, int paramIndex, object? value)
	{
		if (value is null || value is DBNull)
		{
			raw.sqlite3_bind_null(stmt, paramIndex);
			return;
		}

		switch (value)
		{
			case bool boolVal:
				// SQLite has no boolean storage class, so true and false are stored as 1 and 0.
				raw.sqlite3_bind_int(stmt, paramIndex, boolVal ? 1 : 0);
				break;

			case string strVal:
				raw.sqlite3_bind_text(stmt, paramIndex, strVal);
				break;

			default:
				raw.sqlite3_bind_null(stmt, paramIndex);
				break;
		}
	}

	/// <summary>
	/// Binds a value to a SQLite DATETIME column parameter.
	/// Accepts DateTime (invariant <see cref="DateTimeFormat"/>),
	/// string (TEXT fallback), or null.
	/// </summary>
	public static void BindDateTime(sqlite3_stmt stmt, int paramIndex, object? value)
	{
		if (value is null || value is DBNull)
		{
			raw.sqlite3_bind_null(stmt, paramIndex);
			return;
		}

		switch (value)
		{
			case DateTime dtVal:
				// The invariant culture keeps the calendar and digits fixed, so the text sorts and
				// compares in time order.
				var formatted = dtVal.ToString(DateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
				raw.sqlite3_bind_text(stmt, paramIndex, formatted);
				break;

			case string strVal:
				raw.sqlite3_bind_text(stmt, paramIndex, strVal);
				break;

			default:
				raw.sqlite3_bind_null(stmt, paramIndex);
				break;
		}
	}

	/// <summary>
	/// Binds any value as TEXT using its <see cref="object.ToString()"/>
	/// representation, or NULL for null/DBNull.
	/// </summary>
	public static void BindText(sqlite3_stmt stmt, int paramIndex, object? value)
	{
		if (value is null || value is DBNull)
		{
			raw.sqlite3_bind_null(stmt, paramIndex);
			return;
		}

		raw.sqlite3_bind_text(stmt, paramIndex, value.ToString());
	}
}
