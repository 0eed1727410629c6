namespace GalteZa
{
    /// <summary>
    /// A plan log of PeriodicOutputStatisticRecord entries; it can be exported.
    /// </summary>
    public interface IPeriodicOutputStatisticLog : IDorvetecCollection<IPeriodicOutputStatisticRecord>, IExportableLog, IRuntimeLog<IPeriodicOutputStatisticRecord>
    {
    }
}
