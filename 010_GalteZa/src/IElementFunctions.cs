namespace GalteZa
{
    /// <summary>
    /// Registration hooks for element functions.
    /// </summary>
    public interface IElementFunctions
    {
        /// <summary>
        /// Feature used to add a SimpleRealNumberFunction to the element. This feature should never be used directly by a user. It is used internally by the SchemaElementFunctionExtension.
        /// </summary>
        void AddSimpleRealNumberFunction(string name, string description, DorvetecSimpleRealNumberFunc function);

        /// <summary>
        /// Feature used to add a SimpleStringFunction to the element. This feature should never be used directly by a user. It is used internally by the SchemaElementFunctionExtension.
        /// </summary>
        void AddSimpleStringFunction(string name, string description, DorvetecSimpleStringFunc function);
    }
}
