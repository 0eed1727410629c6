namespace GalteZa
{
    /// <summary>
    /// A plan log of InventoryReviewRecord entries; it can be exported.
    /// </summary>
    public interface IInventoryReviewLog : IDorvetecCollection<IInventoryReviewRecord>, IExportableLog, IRuntimeLog<IInventoryReviewRecord>
    {
    }
}
