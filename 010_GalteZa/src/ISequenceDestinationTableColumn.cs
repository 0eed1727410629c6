namespace GalteZa
{
    /// <summary>
    /// A table column of sequence destinations.
    /// </summary>
    public interface ISequenceDestinationTableColumn : ITableColumn, ISequenceDestinationPropertyDefinition
    {
    }
}
