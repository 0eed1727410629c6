namespace Dorvetec
{
    /// <summary>
    /// Geometry switches set from the command line at start.
    /// </summary>
    internal static class GeometrySettings
    {
        /// <summary>
        /// Whether geometry is kept in memory-mapped files; -dont-use-mmf-for-geometry turns it off.
        /// </summary>
        public static bool UseMemoryMappedFiles { get; set; } = true;
    }
}
