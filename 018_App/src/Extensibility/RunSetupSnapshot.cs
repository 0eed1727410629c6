/*
 * Holds a fixed copy of a run's start, end and warmup settings behind the IRunSetup interface.
 * Values come either from an existing IRunSetup or from explicit arguments, and are stored in
 * readonly fields. Every property getter returns its stored value. Every setter throws, so holders
 * of the snapshot can read it but never change it.
 */
using GalteZa;
using System;

namespace Extensibility
{
    class RunSetupSnapshot : IRunSetup
    {
        private readonly RunStartingTimeType startingTimeType;
        private readonly DateTime startingTime;
        private readonly RunEndingTimeType endingTimeType;
        private readonly DateTime endingTime;
        private readonly TimeSpan warmupPeriod;

        /// <summary>
        /// Reads each of the five properties of runSetup once, so later changes to runSetup don't
        /// show up here. A null runSetup throws NullReferenceException on the first read.
        /// </summary>
        public RunSetupSnapshot(IRunSetup runSetup)
        {
            this.startingTimeType = runSetup.StartingTimeType;
            this.startingTime = runSetup.StartingTime;
            this.endingTime = runSetup.EndingTime;
            this.endingTimeType = runSetup.EndingTimeType;
            this.warmupPeriod = runSetup.WarmupPeriod;
        }

        /// <summary>
        /// Builds a snapshot without a source object; endingTimeType comes before endingTime in the
        /// parameter list.
        /// </summary>
        public RunSetupSnapshot(RunStartingTimeType startingTimeType, DateTime startingTime, RunEndingTimeType endingTimeType, DateTime endingTime, TimeSpan warmupPeriod)
        {
            this.startingTimeType = startingTimeType;
            this.startingTime = startingTime;
            this.endingTime = endingTime;
            this.endingTimeType = endingTimeType;
            this.warmupPeriod = warmupPeriod;
        }

        public RunStartingTimeType StartingTimeType
        {
            get
            {
                return this.startingTimeType;
            }
            set
            {
                // Assigning through IRunSetup fails at runtime instead of silently altering the
                // snapshot.
                throw new NotSupportedException();
            }
        }

        public DateTime StartingTime
        {
            get
            {
                return this.startingTime;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public RunEndingTimeType EndingTimeType
        {
            get
            {
                return this.endingTimeType;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public DateTime EndingTime
        {
            get
            {
                return this.endingTime;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public TimeSpan WarmupPeriod
        {
            get
            {
                return this.warmupPeriod;
            }
            set
            {
                // The warmup period is likewise fixed once the snapshot is built.
                throw new NotSupportedException();
            }
        }
    }
}
