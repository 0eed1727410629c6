namespace App.Adapters {
    /// <summary>
    /// The class that implements the ICommandInfo to provide an option to be displayed through the Automatic Query.
    /// </summary>
    /// <seealso cref="System.Object" />
    /// <seealso cref="Querying.ICommandInfo" />
    internal class QueryInfo : Querying.ICommandInfo {
        /// <summary>
        /// private field to store the name.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Nullable to hold the display name for this option.
        /// </summary>
        private string displayName;

        /// <summary>
        /// Holds the category for this option.
        /// </summary>
        private readonly string category;

        /// <summary>
        /// Holds the path for this option.
        /// </summary>
        private readonly string path;

        /// <summary>
        /// Holds the query for this option.
        /// </summary>
        private readonly BrideLin.IQuery query;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryInfo"/> class.
        /// </summary>
        /// <param name="name">Name for this option.</param>
        /// <param name="displayName">Display name for this option.</param>
        /// <param name="category">Category for this option.</param>
        /// <param name="path">Path for this option.</param>
        /// <param name="query">Query for this option.</param>
        public QueryInfo(string name, string displayName, string category, string path, BrideLin.IQuery query) {
            // Every field is stored as given; none is checked for null.
            this.name = name;
            // Null is allowed here; DisplayName then falls back to Name.
            this.displayName = displayName;
            this.category = category;
            this.path = path;
            this.query = query;
        }

        /// <summary>
        /// Gets the internal name of the option.
        /// </summary>
        /// <value>The name of the option.</value>
        public string Name => this.name;

        /// <summary>
        /// Gets the display name of the option.
        /// </summary>
        /// <value>The display name of the option.</value>
        public string DisplayName => this.displayName ?? this.Name;

        /// <summary>
        /// Gets the category for the option.
        /// </summary>
        /// <value>The option category.</value>
        public string Category => this.category;

        /// <summary>
        /// Gets the path to the option.
        /// </summary>
        /// <value>The path to the option.</value>
        /// <remarks>Path is a category for nesting categories.</remarks>
        public string Path => this.path;

        /// <summary>
        /// Gets the Query for this option.
        /// </summary>
        /// <value>
        /// The Query for this option.
        /// </value>
        internal BrideLin.IQuery Query => this.query;
    }
}
