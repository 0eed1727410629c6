/*
 * Describes a paged, filterable audit-log query and lists the command type names it can filter on.
 * AuditableCommandTypes scans the executing assembly once, at type load, for concrete ICommand
 * types.
 */
using BrideLin.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BrideLin.Queries
{
	public class GetAuditLog : PagedQuery<AuditRecordDTO>
	{
		/// <summary>
		/// Failure starts at 1, which makes Success 2; the default 0 matches neither.
		/// </summary>
		public enum StatusFilters { Failure = 1, Success };

		public string UserFilter { get; set; }
		public string CommandDescriptionFilter { get; set; }
        public string ValuesFilter { get; set; }
		
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
		public DateTime? DateRangeFilterLowerBound { get; set; }
		[ExpectedDateTimeKind(DateTimeKind.Utc)]
		public DateTime? DateRangeFilterUpperBound { get; set; }
		public StatusFilters? StatusFilter { get; set; }

        public string[] CommandTypeFilter { get; set; }

		public override PermissionEnum RequiredPermission => PermissionEnum.QueryAuditLog;

    }

    public static class GetAuditLogHelper
    {
        /// <summary>
        /// Types without an Auditable attribute count as auditable; only an attribute whose
        /// Auditable is false excludes a type.
        /// </summary>
        public static readonly IEnumerable<string> AuditableCommandTypes = Assembly.GetExecutingAssembly().GetTypes()
        .Where(type => typeof(ICommand).IsAssignableFrom(type))
        .Where(type => !type.IsAbstract
            && !type.IsInterface
            && (type.GetCustomAttribute<AuditableAttribute>()?.Auditable ?? true))
        .Select(type => type.Name)
        .ToList();
    }
}
