namespace GalteZa
{
    using System;

    /// <summary>
    /// Context a piece of code runs in: clock, calendar, random streams and globals.
    /// </summary>
    public interface IExecutionContext
    {
        /// <summary>
        /// Used to access the state of the run-time execution (ie: RunSpeed, SimulationTime, TotalExecutionTime).
        /// </summary>
        IExecutionInformation ExecutionInformation
        {
            get;
        }

        /// <summary>
        /// Used to access the simulation calendar and schedule events.
        /// </summary>
        ICalendar Calendar
        {
            get;
        }

        /// <summary>
        /// Used to access the random number generator streams and sample distributions.
        /// </summary>
        IRandom Random
        {
            get;
        }

        /// <summary>
        /// Used to get an execution context with an updated candidate object for property interpretation.
        /// </summary>
        /// <param name="objectRuntimeData">The new candidate object.</param>
        /// <returns>Updated execution context.</returns>
        IExecutionContext WithCandidate(IIntelligentObjectRuntimeData objectRuntimeData);
        /// <summary>
        /// Data shared at model scope and keyed by string, through SetData and GetData.
        /// </summary>
        IExecutionGlobalData ModelGlobalData { get; }
    }
}
