/*
 * Is a settable bag of display options for a log record, covering size, spacing, hidden and locked
 * flags, a date range, colors and a caption. It also holds attached objects such as time ranges,
 * name pairs and a date window.
 */
using System;
using System.Drawing;

namespace App.Reports
{

	internal class LogSettings
	{
		public int Width { get; set; }

		public int Height { get; set; }

		public int Spacing { get; set; }

		public bool IsHidden { get; set; }

		public bool IsLocked { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public Color BackColor { get; set; }

		public Color ForeColor { get; set; }

		public string Caption { get; set; }

		public TimeRange[] Ranges { get; set; }

		public NamePair[] Pairs { get; set; }

		public DateSpan Window { get; set; }

		public UnitsRange Formatter { get; set; }

		public UnitsOwnedSummary Legend { get; set; }

		public OwnerBinding Axis { get; set; }

		public LabelCount[] Markers { get; set; }

		public AuditEntry Border { get; set; }

		public TaskWindow Style { get; set; }

		public ReportDocument Padding { get; set; }

		public LogSettings()
		{
		}
	}
}
