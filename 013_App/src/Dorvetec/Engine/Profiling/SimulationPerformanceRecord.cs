/*
 * Immutable value for one sampled period: the simulated time reached at its end, the simulated
 * span it covered, the wall-clock time spent on it, and whether animation ran.
 */
using System;
using System.Reflection;
using AddInContexts;

namespace Dorvetec.Engine.Profiling
{
	/// <summary>
	/// Simulation performance over one sampled period.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal struct SimulationPerformanceRecord
	{
		public SimulationPerformanceRecord(DateTime simulationDateTime, TimeSpan simulationTimeSpan, TimeSpan wallClockTime, bool isAnimated)
		{
			SimulationDateTime = simulationDateTime;
			SimulationTimeSpan = simulationTimeSpan;
			WallClockTime = wallClockTime;
			IsAnimated = isAnimated;
		}

		public DateTime SimulationDateTime { get; }

		public TimeSpan SimulationTimeSpan { get; }

		public TimeSpan WallClockTime { get; }

		public double WallClockTimeSeconds => WallClockTime.TotalSeconds;

		public bool IsAnimated { get; }

		/// <summary>
		/// The speed ratio is simulated seconds per wall-clock second, so 3600 over 2 shows 1800; a
		/// zero wall-clock time gives Infinity or NaN rather than throwing.
		/// </summary>
		public string Tooltip => string.Format(ResourceStrings.aWE(), SimulationDateTime, SimulationTimeSpan.TotalSeconds / WallClockTimeSeconds, IsAnimated ? ResourceStrings.aWF() : ResourceStrings.aWe());
	}
}
