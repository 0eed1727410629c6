namespace GalteZa
{
    /// <summary>
    /// A plan log of TaskRecord entries; it can be exported.
    /// </summary>
    public interface ITaskLog : IDorvetecCollection<ITaskRecord>, IExportableLog, IRuntimeLog<ITaskRecord>
    {
    }
}
