namespace GalteZa
{
    /// <summary>
    /// A table column of event names.
    /// </summary>
    public interface IEventReferenceTableColumn : ITableColumn, IEventReferencePropertyDefinition
    {
    }
}
