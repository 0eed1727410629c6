namespace BrideLin.DTO
{
    /// <summary>
    /// Contains the name and file info.
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class AdditionalFileDTO
    {
        /// <summary>
        /// The name of the additional file.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string Name { get; set; }

        /// <summary>
        /// Details about the additional file.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public FileInfoDTO FileInfo { get; set; }
    }
}
