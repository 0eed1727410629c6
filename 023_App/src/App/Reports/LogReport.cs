/*
 * Groups report sections and toggleable columns under the start and end time the report covers.
 */
using System;
using System.Collections.Generic;

namespace App.Reports
{

	internal class LogReport
	{

		public List<LogSection> Sections { get; set; }

		public List<NamedToggle> Columns { get; set; }

		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }

		public LogReport()
		{
		}
	}
}
