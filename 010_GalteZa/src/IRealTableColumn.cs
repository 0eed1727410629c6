namespace GalteZa
{
    /// <summary>
    /// A table column of real numbers, with a unit type.
    /// </summary>
    public interface IRealTableColumn : IUnitizedTableColumn
    {
    }
}
