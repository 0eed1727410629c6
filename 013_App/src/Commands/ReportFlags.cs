/*
 * Flags enumeration in which Option1 and Option2 occupy separate bits, so the two can combine.
 */
using System;

namespace Commands
{
	[Flags]
	internal enum ReportFlags : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
	}
}
