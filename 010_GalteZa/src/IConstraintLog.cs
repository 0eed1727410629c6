namespace GalteZa
{
    /// <summary>
    /// A plan log of ConstraintRecord entries; it can be exported.
    /// </summary>
    public interface IConstraintLog : IDorvetecCollection<IConstraintRecord>, IExportableLog, IRuntimeLog<IConstraintRecord>
    {
    }
}
