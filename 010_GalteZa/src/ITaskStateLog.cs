namespace GalteZa
{
    /// <summary>
    /// A plan log of TaskStateRecord entries; it can be exported.
    /// </summary>
    public interface ITaskStateLog : IDorvetecCollection<ITaskStateRecord>, IExportableLog, IRuntimeLog<ITaskStateRecord>
    {
    }
}
