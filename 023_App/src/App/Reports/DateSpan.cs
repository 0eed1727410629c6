/*
 * Holds a start and end time pair; nothing here checks their order.
 */
using System;

namespace App.Reports
{
	internal class DateSpan
	{
		public DateTime Start { get; set; }

		public DateTime End { get; set; }

		public DateSpan()
		{
		}
	}
}
