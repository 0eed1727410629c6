namespace GalteZa
{
    /// <summary>
    /// A plan log of PeriodicStateStatisticRecord entries; it can be exported.
    /// </summary>
    public interface IPeriodicStateStatisticLog : IDorvetecCollection<IPeriodicStateStatisticRecord>, IExportableLog, IRuntimeLog<IPeriodicStateStatisticRecord>
    {
    }
}
