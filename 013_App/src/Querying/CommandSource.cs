namespace Querying {
    using System.Collections.Generic;

    /// <summary>
    /// Wrapper class used for query dropdown.
    /// </summary>
    internal class CommandSource {
        /// <summary>
        /// Backing field for the locally stored query.
        /// </summary>
        private readonly QueryPathResolver queryInstance;

        /// <summary>
        /// Backing field for the backing DTO.
        /// </summary>
        private readonly object objectDTO;

        /// <summary>
        /// Gets the instance of the query path resolver.
        /// </summary>
        private QueryPathResolver QueryInstance => this.queryInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandSource"/> class.
        /// Wrapper around another object that we want to display in the dropdown for a query, typically an element parameter.
        /// </summary>
        /// <param name="queryInstance">Instance of the query path resolver.</param>
        /// <param name="objectDTO">Item in a list of resulting query, typically a definition for an parameter.</param>
        public CommandSource(QueryPathResolver queryInstance, object objectDTO) {
            // The resolver is kept so drill-down commands can be produced later from the wrapped
            // DTO.
            this.queryInstance = queryInstance;
            this.objectDTO = objectDTO;
        }

        /// <summary>
        /// Gets the object that was obtained for a query.
        /// </summary>
        public object Dto => this.objectDTO;

        /// <summary>
        /// Gets a new list of commands to further drill down the query.
        /// E.g. When QueryA returns one object, then further drill to QueryB that is parameterized on the result of QueryA.
        /// </summary>
        /// <returns>The further drill down options.</returns>
        public IEnumerable<BrideLin.ICommand> GetCommands() {
            // Commands come from the resolver's current context at call time, not when this
            // wrapper was made.
            return this.QueryInstance.GetContext().GetCommands(this.Dto);
        }
    }
}
