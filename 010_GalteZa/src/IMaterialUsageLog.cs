namespace GalteZa
{
    /// <summary>
    /// A plan log of MaterialUsageRecord entries; it can be exported.
    /// </summary>
    public interface IMaterialUsageLog : IDorvetecCollection<IMaterialUsageRecord>, IExportableLog, IRuntimeLog<IMaterialUsageRecord>
    {
    }
}
