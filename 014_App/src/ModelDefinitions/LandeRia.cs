/*
 * Defines two small value holders: an event-argument type pairing an archive context with an
 * integer index, and a read-only copy of a run's start, end and warm-up settings. The snapshot
 * copies each IRunSetup property once at construction, so later changes to the source do not reach
 * it. Any attempt to set one of its properties through the interface throws NotSupportedException.
 */
using GalteZa;
using System;
namespace ModelDefinitions {
	public class ObjectEventArgs : EventArgs {
		private ObjectRuntime.ArchiveContext subject;
		private int index;
		/// <summary>
		/// Being internal, this constructor can be called only from within this assembly; both
		/// values are stored exactly as given, with no checks.
		/// </summary>
		internal ObjectEventArgs(ObjectRuntime.ArchiveContext subject, int index) {
			this.subject = subject;
			this.index = index;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public ObjectRuntime.ArchiveContext GetSubject() {
			return subject;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public int GetIndex() {
			return index;
		}
	}
	internal class RunSetupSnapshot : IRunSetup {
		private readonly RunStartingTimeType startingTimeType;
		private readonly DateTime startingTime;
		private readonly RunEndingTimeType endingTimeType;
		private readonly DateTime endingTime;
		private readonly TimeSpan warmupPeriod;
		/// <summary>
		/// Reads each of the five properties from source once; a null source throws
		/// NullReferenceException.
		/// </summary>
		public RunSetupSnapshot(IRunSetup source) {
			startingTimeType = source.StartingTimeType;
			startingTime = source.StartingTime;
			endingTime = source.EndingTime;
			endingTimeType = source.EndingTimeType;
			warmupPeriod = source.WarmupPeriod;
		}
		public RunSetupSnapshot(RunStartingTimeType startingTimeType, DateTime startingTime, RunEndingTimeType endingTimeType, DateTime endingTime, TimeSpan warmupPeriod) {
			this.startingTimeType = startingTimeType;
			this.startingTime = startingTime;
			this.endingTime = endingTime;
			this.endingTimeType = endingTimeType;
			this.warmupPeriod = warmupPeriod;
		}
		public RunStartingTimeType StartingTimeType {
			get {
				return startingTimeType;
			}
			// Every setter in this class throws, so the values fixed at construction cannot
			// change.
			set {
				throw new System.NotSupportedException();
			}
		}
		public DateTime StartingTime {
			get {
				return startingTime;
			}
			set {
				throw new System.NotSupportedException();
			}
		}
		public RunEndingTimeType EndingTimeType {
			get {
				return endingTimeType;
			}
			set {
				throw new System.NotSupportedException();
			}
		}
		public DateTime EndingTime {
			get {
				return endingTime;
			}
			set {
				throw new System.NotSupportedException();
			}
		}
		public TimeSpan WarmupPeriod {
			get {
				return warmupPeriod;
			}
			set {
				throw new System.NotSupportedException();
			}
		}
	}
}
