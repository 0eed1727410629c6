namespace GalteZa
{
    /// <summary>
    /// A plan log of ResourceCapacityRecord entries; it can be exported.
    /// </summary>
    public interface IResourceCapacityLog : IDorvetecCollection<IResourceCapacityRecord>, IExportableLog, IRuntimeLog<IResourceCapacityRecord>
    {
    }
}
