/*
 * Works out a core count once, in the static constructor, by summing NumberOfCores over the WMI
 * Win32_Processor objects. It falls back to Environment.ProcessorCount on any exception, or when
 * the WMI sum is below half the logical processor count.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace App.OwnerGantt
{
	/// <summary>
	/// Helpers for obtaining system environment information.
	/// </summary>
	internal static class PhysicalCoreCounter
	{
		#region Private Static Fields
		private static readonly int physicalCoreCount;
		#endregion

		#region Constructors
		static PhysicalCoreCounter()
		{
			physicalCoreCount = ComputePhysicalCoreCount();
		}
		#endregion

		#region Private Static Methods
		private static int ComputePhysicalCoreCount()
		{
			try
			{
				int physicalCoreCount = 0;
				ManagementObjectSearcher Mo = new ManagementObjectSearcher("Select NumberOfCores from Win32_Processor");
				foreach (ManagementBaseObject Wmi in Mo.Get())
				{
					// A missing value counts as 0. Text that cannot be parsed throws and sends the
					// method to the fallback.
					physicalCoreCount += int.Parse(Wmi["NumberOfCores"]?.ToString() ?? "0");
				}

				var halfLogicalProcessors = Environment.ProcessorCount / 2.0;
				// Example: with 8 logical processors, a sum of 4 is kept (4 >= 4.0), while a sum
				// of 2 returns 8.
				if (physicalCoreCount >= halfLogicalProcessors)
					return physicalCoreCount;

				return Environment.ProcessorCount;
			}
			catch (Exception ex)
			{
				Trace.TraceError("Problem getting physical core count: " + ex.Message);
				return Environment.ProcessorCount;
			}
		}
		#endregion Private Static Methods

		#region Public Static Properties
		public static int PhysicalCoreCount
        {
			get { return physicalCoreCount; }
        }
		#endregion
	}
}
