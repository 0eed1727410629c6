namespace Dorvetec
{
    /// <summary>
    /// Memory switches set from the command line at start.
    /// </summary>
    internal static class MemorySettings
    {
        /// <summary>
        /// Set by -avoid-loh: large buffers are kept out of the large object heap.
        /// </summary>
        public static bool AvoidLargeObjectHeap { get; set; }
    }
}
