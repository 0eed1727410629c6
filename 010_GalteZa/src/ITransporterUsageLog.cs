namespace GalteZa
{
    /// <summary>
    /// A plan log of TransporterUsageRecord entries; it can be exported.
    /// </summary>
    public interface ITransporterUsageLog : IDorvetecCollection<ITransporterUsageRecord>, IExportableLog, IRuntimeLog<ITransporterUsageRecord>
    {
    }
}
