namespace GalteZa
{
    /// <summary>
    /// A plan log of TallyObservationRecord entries; it can be exported.
    /// </summary>
    public interface ITallyObservationLog : IDorvetecCollection<ITallyObservationRecord>, IExportableLog, IRuntimeLog<ITallyObservationRecord>
    {
    }
}
