/*
 * Read-only log record of one inventory review for a material at a site: stock, on-order,
 * backordered and reserved quantities, the inventory position, the recommended order quantity, and
 * spike demand, net flow and zone sizes, which may be null.
 */
using System;

namespace GalteZa
{
    public interface IInventoryReviewRecord : IRuntimeLogRecord
    {
        DateTime Time { get; }
        string MaterialName { get; }
        string SiteId { get; }
        string SiteName { get; }
        double QuantityInStock { get; }
        double QuantityOnOrder { get; }
        double QuantityBackordered { get; }
        double QuantityReserved { get; }
        double InventoryPosition { get; }
        double? QualifiedSpikeDemand { get; }
        double? NetFlowPosition { get; }
        double? RedZoneSize { get; }
        double? YellowZoneSize { get; }
        double? GreenZoneSize { get; }
        double RecommendedOrderQuantity { get; }
    }
}
