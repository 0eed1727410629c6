/*
 * Log record naming a resource and its display category; custom column values are read through
 * GetLogExpressionValue rather than the obsolete method.
 */
using System;

namespace GalteZa
{
	public interface IResourceInfoRecord : IRuntimeLogRecord
	{
		String ResourceId { get; }
		String ResourceName { get; }
		String DisplayCategory { get; }

		[Obsolete("Use IRuntimeLogRecord.GetLogExpressionValue instead.")]
		object GetCustomColumnValue(string columnName);
	}
}
