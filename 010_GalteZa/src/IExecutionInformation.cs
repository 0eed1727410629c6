namespace GalteZa
{
    using System;

    /// <summary>
    /// Run information and reporting services for executing code.
    /// </summary>
    public interface IExecutionInformation
    {
        /// <summary>
        /// An error notification that gets added to the Logs->Errors data grid. It will also show up in the status message area of the Dorvetec toolbar.
        /// </summary>
        /// <param name="error">The error message.</param>
        void ReportError(string error);

        /// <summary>
        /// The same error notification as ReportError, but will provide the element name and property name with the data grid error entry.
        /// </summary>
        /// <param name="propertyReader">The property that caused the error.</param>
        /// <param name="error">The error message.</param>
        void ReportError(IPropertyReader propertyReader, string error);

        /// <summary>
        /// Provides the ability to create text comments in the trace log to assist with debugging.
        /// </summary>
        /// <param name="information">The message to trace.</param>
        void TraceInformation(string information);

        /// <summary>
        /// Will return the display unit label for the specified unit type.
        /// </summary>
        string GetDisplayUnitLabel(DorvetecUnitType unitType);

        /// <summary>
        /// Converts a value to the unit set for display, the counterpart of GetDisplayUnitLabel.
        /// </summary>
        double ConvertToDisplayUnits(double value, DorvetecUnitType unitType);

        /// <summary>
        /// Used to access the Dorvetec project name (ie: "C:\DorvetecScenarios\TimeBasedScenario\TimeBasedScenario.spfx").
        /// </summary>
        string ProjectName { get; }
        /// <summary>
        /// The name, model, experiment, scenario and replication identify the current run.
        /// </summary>
        string ProjectFolder { get; }
        string ModelName { get; }
        string ExperimentName { get; }
        string ScenarioName { get; }
        int ReplicationNumber { get; }
        /// <summary>
        /// The id and timestamp identify the result set the run writes to; the timestamp is in UTC.
        /// </summary>
        Guid ResultSetId { get; }
        DateTime ResultSetTimeStampUtc { get; }

        /// <summary>
        /// Records that a text file was written, passing both the requested name and the actual
        /// name.
        /// </summary>
        void NotifyTextFileWritten(string originalFileName, string writtenFileName);
    }
}
