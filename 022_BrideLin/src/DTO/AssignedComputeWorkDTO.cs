namespace BrideLin.DTO
{
    /// <summary>
    /// Contains the information from the server needed to compute work using a client application.
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class AssignedComputeWorkDTO
    {
        /// <summary>
        /// Gets the unique identifier of the compute work item that was assigned by the server
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int WorkItemId { get; set; }

        /// <summary>
        /// The type of compute work to perform
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public AssignedComputeWorkType ComputeWorkType { get; set; }

        /// <summary>
        /// The authorization token the client app needs to include in each API request to tell the server which work it is working on
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string AuthorizationToken { get; set; }

        /// <summary>
        /// The name/value pairs the client app needs to compute the work
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public AssignedComputeWorkValueDTO[] ComputeWorkValues { get; set; }
    }
}
