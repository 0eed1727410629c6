using System;

namespace BrideLin.DTO
{
    /// <summary>
    /// Contains the details of an experimentation AddIn available on the server.
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class AvailableExperimentationAddInsDTO
    {
        /// <summary>
        /// The unique ID of the AddIn - this maps to an enumeration defined on the server for each unique AddIn
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public Guid UniqueID { get; set; }
        /// <summary>
        /// The name of the AddIn (human readable)
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string Name { get; set; }
        /// <summary>
        /// The description of the AddIn (human readable)
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string Description { get; set; }
    }
}
