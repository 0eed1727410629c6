namespace GalteZa
{
    /// <summary>
    /// A plan log of ResourceStateRecord entries; it can be exported.
    /// </summary>
    public interface IResourceStateLog : IDorvetecCollection<IResourceStateRecord>, IExportableLog, IRuntimeLog<IResourceStateRecord>
    {
    }
}
