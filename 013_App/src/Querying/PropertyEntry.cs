namespace Querying {
    using System;

    /// <summary>
    /// Values resolved for an automatic grid property.
    /// </summary>
    internal class PropertyEntry {
        /// <summary>
        /// Gets or sets the value of the entry.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the name of the entry.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the label of the entry.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the type of the value.
        /// </summary>
        public Type ValueType { get; set; }
    }
}
