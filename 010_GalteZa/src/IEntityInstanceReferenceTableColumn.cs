namespace GalteZa
{
    /// <summary>
    /// A table column of entity references.
    /// </summary>
    public interface IEntityInstanceReferenceTableColumn : IObjectInstanceReferenceTableColumn, IEntityInstanceReferencePropertyDefinition
    {
    }
}
