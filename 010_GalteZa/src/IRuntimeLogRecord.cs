/*
 * Base log record: returns the value of a named log expression column as an object.
 */
using System;
namespace GalteZa
{
	public interface IRuntimeLogRecord
	{
		Object GetLogExpressionValue(String columnName);
	}
}
