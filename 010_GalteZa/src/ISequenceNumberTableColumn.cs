namespace GalteZa
{
    /// <summary>
    /// A table column of sequence numbers.
    /// </summary>
    public interface ISequenceNumberTableColumn : ITableColumn, ISequenceNumberPropertyDefinition
    {
    }
}
