namespace GalteZa
{
    /// <summary>
    /// A table column of whole numbers.
    /// </summary>
    public interface IIntegerTableColumn : ITableColumn
    {
    }
}
