namespace GalteZa
{
    /// <summary>
    /// A plan log of StateObservationRecord entries; it can be exported.
    /// </summary>
    public interface IStateObservationLog : IDorvetecCollection<IStateObservationRecord>, IExportableLog, IRuntimeLog<IStateObservationRecord>
    {
    }
}
