namespace BrideLin.DTO
{
    /// <summary>
    /// This object defines the structure for a single design error detected in an experiment run that failed validation.
    /// </summary>
    [PublicAPI]
    public class ExperimentRunDesignErrorDTO
    {
        /// <summary>
        /// The object type containing the property with the design error detected.  This value is always one of the following; Node, Link, WorkStep, Task, ProcessStep,TableDefinition,DataTable,MacroDefinition,CurrentScenario, or Unknown.
        /// </summary>
        public string ObjectType { get; set; }
        /// <summary>
        /// The object name of the element containing the property with the design error detected.
        /// </summary>
        public string ObjectName { get; set; }
        /// <summary>
        /// The property name of the property on the element identified by [ObjectName] for which the error was detected.
        /// </summary>
        public string PropertyName { get; set; }
        /// <summary>
        /// The value of the property at the point the error was detected (useful for ExpressionProperty where you can see the failing expression).
        /// </summary>
        public string PropertyValue { get; set; }
        /// <summary>
        /// The error message provided at the point where the error was detected.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
