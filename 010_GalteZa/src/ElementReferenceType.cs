namespace GalteZa
{
    /// <summary>
    /// Reference points at an existing element; Create makes a new one.
    /// </summary>
    public enum ElementReferenceType
    {
        Reference,
        Create,
        /// <summary>The reference names a connector the element creates for itself ("[Auto created]").</summary>
        ProcedureConnector
    }
}
