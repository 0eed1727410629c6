/*
 * Hands out one properties object per helper, through both a method and an interface-typed
 * property.
 */
namespace ModelAddIns {
    internal class ModelHelperSchema : GalteZa.Extensions.IModelHelperAddInSchema {
        [System.Runtime.CompilerServices.SpecialName()]
        public AddInProperties GetAddInProperties() {
            return addInProperties;
        }
        
        public GalteZa.Extensions.IAddInProperties Properties {
            get {
                return this.GetAddInProperties();
            }
        }
        
        /// <summary>
        /// Created once with the helper and readonly, so both accessors always return the same
        /// object.
        /// </summary>
        private readonly AddInProperties addInProperties = new AddInProperties();
    }
}
