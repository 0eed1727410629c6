namespace GalteZa
{
    /// <summary>
    /// Reference points at an existing element; Create makes a new one.
    /// </summary>
    public enum ElementReferenceType
    {
        Reference,
        Create
    }
}
