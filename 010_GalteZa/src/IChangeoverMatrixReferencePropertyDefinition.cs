namespace GalteZa
{
    /// <summary>
    /// A property definition whose value names a changeover matrix.
    /// </summary>
    public interface IChangeoverMatrixReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
