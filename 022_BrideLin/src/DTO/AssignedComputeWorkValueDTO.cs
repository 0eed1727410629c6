namespace BrideLin.DTO
{
    /// <summary>
    /// Contains a single name/value pair for a compute work string property bound and run through an expression
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class AssignedComputeWorkValueDTO
    {
        /// <summary>
        /// The name of the compute work string property that the server wants the client app to compute
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string Name { get; set; }
        
        /// <summary>
        /// The value from the modified Dorvetec expression for the property (if applicable)
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string Value { get; set; }
    }
}
