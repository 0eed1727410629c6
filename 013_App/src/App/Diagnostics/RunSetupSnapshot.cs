/*
 * Holds a fixed copy of a run's starting time type, starting time, ending time type, ending time
 * and warmup period. The values come either from an existing GalteZa.IRunSetup or from five
 * explicit arguments. Every setter throws NotSupportedException, so once built the values can only
 * be read.
 */
using System;
using System.Windows.Forms;

using GalteZa;

namespace App.Diagnostics {
    class RunSetupSnapshot : IRunSetup {
        /// <summary>
        /// Each source property is read once here, and the snapshot does not follow later changes
        /// to the source.
        /// </summary>
        public RunSetupSnapshot(GalteZa.IRunSetup setup) {
            startingTimeType = setup.StartingTimeType;
            startingTime = setup.StartingTime;
            endingTime = setup.EndingTime;
            endingTimeType = setup.EndingTimeType;
            warmupPeriod = setup.WarmupPeriod;
        }

        /// <summary>
        /// The parameter order differs from the field order: the end type comes before the end
        /// time.
        /// </summary>
        public RunSetupSnapshot(RunStartingTimeType startType, DateTime start, RunEndingTimeType endType, DateTime end, TimeSpan warmup) {
            startingTimeType = startType;
            startingTime = start;
            endingTime = end;
            endingTimeType = endType;
            warmupPeriod = warmup;
        }

        public RunStartingTimeType StartingTimeType {
            get {
                return startingTimeType;
            }
            // Any assignment fails at run time, even through the interface, so the snapshot stays
            // read-only.
            set {
                throw new NotSupportedException();
            }
        }

        public DateTime StartingTime {
            get {
                return startingTime;
            }
            set {
                throw new NotSupportedException();
            }
        }

        public RunEndingTimeType EndingTimeType {
            get {
                return endingTimeType;
            }
            set {
                throw new NotSupportedException();
            }
        }

        public DateTime EndingTime {
            get {
                return endingTime;
            }
            set {
                throw new NotSupportedException();
            }
        }

        public TimeSpan WarmupPeriod {
            get {
                return warmupPeriod;
            }
            set {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// All fields are readonly and are set only in the two constructors.
        /// </summary>
        private readonly GalteZa.RunStartingTimeType startingTimeType;
        private readonly DateTime startingTime;
        private readonly DateTime endingTime;
        private readonly GalteZa.RunEndingTimeType endingTimeType;
        private readonly TimeSpan warmupPeriod;
    }
}
