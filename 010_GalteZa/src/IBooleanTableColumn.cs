namespace GalteZa
{
    /// <summary>
    /// A table column of true or false values.
    /// </summary>
    public interface IBooleanTableColumn : ITableColumn, IBooleanPropertyDefinition
    {
    }
}
