namespace GalteZa
{
    /// <summary>
    /// A table column of steering behavior names.
    /// </summary>
    public interface ISteeringBehaviorReferenceTableColumn : ITableColumn, ISteeringBehaviorReferencePropertyDefinition
    {
    }
}
