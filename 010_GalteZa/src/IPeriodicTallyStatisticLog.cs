namespace GalteZa
{
    /// <summary>
    /// A plan log of PeriodicTallyStatisticRecord entries; it can be exported.
    /// </summary>
    public interface IPeriodicTallyStatisticLog : IDorvetecCollection<IPeriodicTallyStatisticRecord>, IExportableLog, IRuntimeLog<IPeriodicTallyStatisticRecord>
    {
    }
}
