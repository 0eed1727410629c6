namespace AddInRegistry
{
    /// <summary>
    /// Both accessors return the same field, so callers of either always get one shared properties
    /// object per schema instance.
    /// </summary>
    class ModelHelperSchema : GalteZa.Extensions.IModelHelperAddInSchema
    {
        public HelperAddInProperties GetAddInProperties()
        {
            return addInProperties;
        }

        public GalteZa.Extensions.IAddInProperties Properties
        {
            get { return this.GetAddInProperties(); }
        }

        /// <summary>
        /// Created once with the schema and never replaced.
        /// </summary>
        private readonly HelperAddInProperties addInProperties = new HelperAddInProperties();
    }

}
