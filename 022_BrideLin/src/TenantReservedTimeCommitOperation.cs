/*
 * Record of a time amount committed against a tenant, with display and validation attributes for
 * editing forms.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin
{
	public class TenantReservedTimeCommitOperation
	{
		public int Id { get; set; }
		public string TenantName { get; set; }
		[Display(Name = "Committed By")]
		public string Committer { get; set; }
		[ExpectedDateTimeKind(DateTimeKind.Utc)]
		[DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}", ApplyFormatInEditMode = true)]
		public DateTime CommitDate { get; set; }
		/// <summary>
		/// The hh\:mm format escapes the colon, as TimeSpan custom formats require; 1 hour 30
		/// minutes shows as 01:30.
		/// </summary>
		[Required]
		[DisplayFormat(DataFormatString = @"{0:hh\:mm}", ApplyFormatInEditMode = true)]
		[Display(Name = "Commit Time (hh:mm)")]
		public TimeSpan CommitAmount { get; set; }
		public bool Resolved { get; set; }
		public string Notes { get; set; }
	}
}
