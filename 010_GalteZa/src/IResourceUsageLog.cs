/*
 * Exportable runtime log of resource usage records; its own LogExpressions is obsolete in favour
 * of RuntimeLogExpressions inherited from IRuntimeLog.
 */
using System;
namespace GalteZa
{
	public interface IResourceUsageLog : IDorvetecCollection<IResourceUsageRecord>, IExportableLog, IRuntimeLog<IResourceUsageRecord>
	{
		[Obsolete("Use IRuntimeLog.RuntimeLogExpressions instead.")]
		ILogExpressions LogExpressions { get; }
	}
}
