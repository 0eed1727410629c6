namespace GalteZa
{
    /// <summary>
    /// A table column of colors.
    /// </summary>
    public interface IColorTableColumn : ITableColumn, IColorPropertyDefinition
    {
    }
}
