namespace GalteZa
{
    /// <summary>
    /// A plan log of ResourceInfoRecord entries; it can be exported.
    /// </summary>
    public interface IResourceInfoLog : IDorvetecCollection<IResourceInfoRecord>, IExportableLog, IRuntimeLog<IResourceInfoRecord>
    {
    }
}
