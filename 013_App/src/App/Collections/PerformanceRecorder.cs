using System;
using System.Collections.Generic;
using AgentStatistics;
using Resources;
using AddInRegistry;
using Dorvetec.Engine.Profiling;

namespace App.Collections
{
	internal class PerformanceRecorder
	{
		private readonly List<Dorvetec.Engine.Profiling.SimulationPerformanceRecord> records = new List<Dorvetec.Engine.Profiling.SimulationPerformanceRecord>();
		private TimeSpan lastWallClockTime = TimeSpan.Zero;
		private ExperimentRunner.ModelItem? state;

		public List<Dorvetec.Engine.Profiling.SimulationPerformanceRecord> Records()
		{
			return this.records;
		}

		/// <summary>
		/// Adds the information about simulation performance at a particular simulation timestamp.
		/// </summary>
		/// <param name="now">The current simulation time.</param>
		/// <param name="wallClockTimeSimulating">The amount of time spent simulating for each simulated unit of time.</param>
		/// <param name="isAnimated">True if the associated period had animations, false otherwise.</param>
		private void AddRecord(DateTime now, TimeSpan wallClockTimeSimulating, bool isAnimated)
		{
			TimeSpan simulationTimeSpan = TimeSpan.Zero;
			if (this.Records().Count > 0)
			{
				// Each record holds the simulated span since the previous record; the first record
				// holds zero.
				simulationTimeSpan = now - this.Records()[this.Records().Count - 1].SimulationDateTime;
			}
			this.Records().Add(new Dorvetec.Engine.Profiling.SimulationPerformanceRecord(now, simulationTimeSpan, wallClockTimeSimulating, isAnimated));
		}

		private static readonly TimeSpan SampleInterval = TimeSpan.FromSeconds(1);
		private const int MaxRecordCount = 2000;

		private bool Compact()
		{
			// Halves the records once there are more than 2000 and the count is even. Each pair is
			// merged into one record that keeps the later timestamp and sums the spans.
			if (this.Records().Count > MaxRecordCount && this.Records().Count % 2 == 0)
			{
				for (int i = 0; i < this.Records().Count; i += 2)
				{
					SimulationPerformanceRecord record1 = this.Records()[i];
					SimulationPerformanceRecord record2 = this.Records()[i + 1];

					this.Records()[i / 2] = new SimulationPerformanceRecord(record2.SimulationDateTime, record1.SimulationTimeSpan + record2.SimulationTimeSpan,
						record1.WallClockTime + record2.WallClockTime, record1.IsAnimated || record2.IsAnimated);
				}
				// The merged records fill the first half; the second half is now stale and
				// removed.
				this.Records().RemoveRange(this.Records().Count / 2, this.Records().Count / 2);
				return true;
			}
			return false;
		}

		public void Clear4()
		{
			this.Records().Clear();
		}
		/// <summary>
		/// Enables the periodic profiling of timeline execution.
		/// </summary>
		/// <param name="executive">The executive object.</param>
		/// <param name="callBacks">The wall clock source.</param>
		public void Start(CalendarCore executive, PerformanceMonitor callBacks)
		{
			// The sample interval is one second, given in hours to match the executive's time
			// unit.
			double intervalHours = SampleInterval.TotalHours;
			lastWallClockTime = TimeSpan.Zero;
			state = null;

			var kaEvent = executive.a().A();
			kaEvent.IsActive(false);
			kaEvent.Status(BreakpointKind.Conditional);
			kaEvent.Handler(new BreakpointHandler(OnStep));
			kaEvent.DueTime(0.0);
			executive.A(kaEvent);

			void OnStep(ScheduledItem @event)
			{
				// A due time of 0 marks the first firing; it only sets the wall-clock baseline.
				if (@event.DueTime() == 0.0)//start
				{
					lastWallClockTime = callBacks.GetElapsed();
				}
				else
				{
					RecordSample(executive, callBacks);
					if (Compact())
					{
						// Each compaction doubles the interval, so the sampling density stays in
						// line with the record cap.
						intervalHours *= 2;
					}
				}
				// Reschedules itself one interval ahead on every firing.
				kaEvent.DueTime(executive.d() + intervalHours);
				executive.A(kaEvent);
			}
		}

		private bool IsAnimating()
		{
			return this.state == ExperimentRunner.ModelItem.Fni;
		}

		/// <summary>
		/// Periodic timeline execution monitor.
		/// </summary>
		private void RecordSample(CalendarCore executive, PerformanceMonitor callBacks)
		{
			var now = callBacks.GetElapsed();
			this.AddRecord(executive.e(), now - lastWallClockTime, this.IsAnimating());
			lastWallClockTime = now;
		}

		/// <summary>
		/// A state change closes the current period with a sample under the old state, so the flag
		/// reflects the state the period ran in.
		/// </summary>
		public void ChangeState(ExperimentRunner.ModelItem state, CalendarCore executive, PerformanceMonitor callBacks)
		{
			this.RecordSample(executive, callBacks);
			this.state = state;
		}
	}
}
