/*
 * Read-only log record of material usage at one time: the material, lot, entity, site, task, BOM
 * group, BOM and component, the quantity, and the stock level both overall and for the lot.
 */
using System;

namespace GalteZa
{
    public interface IMaterialUsageRecord : IRuntimeLogRecord
    {
        DateTime Time { get; }
        string MaterialName { get; }
        string LotId { get; }
        string EntityId { get; }
        string EntityName { get; }
        string SiteId { get; }
        string SiteName { get; }
        int TaskId { get; }
        string BOMGroupName { get; }
        string BOMName { get; }
        string ComponentId { get; }
        double Quantity { get; }
        double StockLevel { get; }
        double LotStockLevel { get; }
    }
}
