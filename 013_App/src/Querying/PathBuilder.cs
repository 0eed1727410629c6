namespace Querying {
    using BrideLin;

    /// <summary>
    /// Builds the path of a query result below a base path.
    /// </summary>
    internal class PathBuilder {
        /// <summary>
        /// Backing field for the query.
        /// </summary>
        private readonly IQuery query;

        /// <summary>
        /// Backing field for the base path.
        /// </summary>
        private readonly string basePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathBuilder"/> class.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="basePath">The base path.</param>
        public PathBuilder(IQuery query, string basePath) {
            this.query = query;
            this.basePath = basePath;
        }

        /// <summary>
        /// Gets the query.
        /// </summary>
        public IQuery Query => this.query;

        /// <summary>
        /// Gets the base path.
        /// </summary>
        private string BasePath => this.basePath;

        /// <summary>
        /// Builds the path of an item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The path of the item.</returns>
        public string BuildPath(object item) {
            // A null key still yields a path ending in "/" plus whatever EscapePathSegment makes
            // of null.
            return this.BasePath + "/" + QueryPathResolver.EscapePathSegment(this.GetKey(item));
        }

        /// <summary>
        /// Gets the key value of an item as text.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The key value, or null.</returns>
        private string GetKey(object item) {
            // The key is read per item from its own run-time type, so rows of mixed types each use
            // their own key property.
            return QueryKeyInfo.FromType(item.GetType()).KeyProperty?.GetValue(item)?.ToString();
        }
    }
}
