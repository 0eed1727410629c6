/*
 * Holds one inventory review row for a material at a site and time. The row carries stock
 * quantities, inventory position, optional zone, spike and flow figures, and a recommended order
 * quantity. The constructor fills every column and keeps the plan result set start, which
 * TimeOffset measures from. Extra log expression values in ExpressionValues are not written as an
 * array; AdditionalExpressions flattens them into name-keyed entries that System.Text.Json writes
 * beside the fixed columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    public class InventoryReviewRecordDTO : ILogExpressionRecord
    {
        /// <summary>
        /// Set only in the constructor and used only by TimeOffset; as a private field it is not
        /// serialized.
        /// </summary>
        readonly DateTime _scenarioPlanResultSetStartTime;
        /// <summary>
        /// Takes every column by position; the five nullable arguments may be passed as null and
        /// stay null, and siteDisplayName is stored in SiteName.
        /// </summary>
        public InventoryReviewRecordDTO(DateTime scenarioPlanResultSetStartTime, DateTime time, string materialName, string siteId, string siteDisplayName, double quantityInStock, double quantityOnOrder, double quantityBackordered, double quantityReserved, double inventoryPosition, double? qualifiedSpikeDemand, double? netFlowPosition, double? redZoneSize, double? yellowZoneSize, double? greenZoneSize, double recommendedOrderQuantity)
        {
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            Time = time;
            MaterialName = materialName;
            SiteId = siteId;
            SiteName = siteDisplayName;
            QuantityInStock = quantityInStock;
            QuantityOnOrder = quantityOnOrder;
            QuantityBackordered = quantityBackordered;
            QuantityReserved = quantityReserved;
            InventoryPosition = inventoryPosition;
            QualifiedSpikeDemand = qualifiedSpikeDemand;
            NetFlowPosition = netFlowPosition;
            RedZoneSize = redZoneSize;
            YellowZoneSize = yellowZoneSize;
            GreenZoneSize = greenZoneSize;
            RecommendedOrderQuantity = recommendedOrderQuantity;
        }
        [ExpectedDateTimeKind()]
        public DateTime Time { get; set; }
        [DisplayName("Material")]
        public string MaterialName { get; set; }
        [DisplayName("Site Id")]
        public string SiteId { get; set; }
        [DisplayName("Site")]
        public string SiteName { get; set; }
        [DisplayName("Quantity In Stock")]
        [Obfuscation(Exclude = true)]
        public double QuantityInStock { get; set; }
        [DisplayName("Quantity On Order")]
        [Obfuscation(Exclude = true)]
        public double QuantityOnOrder { get; set; }
        [DisplayName("Quantity Backordered")]
        [Obfuscation(Exclude = true)]
        public double QuantityBackordered { get; set; }
        [DisplayName("Quantity Reserved")]
        [Obfuscation(Exclude = true)]
        public double QuantityReserved { get; set; }
        [DisplayName("Inventory Position")]
        [Obfuscation(Exclude = true)]
        public double InventoryPosition { get; set; }
        [DisplayName("Qualified Spike Demand")]
        [Obfuscation(Exclude = true)]
        public double? QualifiedSpikeDemand { get; set; }
        [DisplayName("Net Flow Position")]
        [Obfuscation(Exclude = true)]
        public double? NetFlowPosition { get; set; }
        [DisplayName("Red Zone Size")]
        [Obfuscation(Exclude = true)]
        public double? RedZoneSize { get; set; }
        [DisplayName("Yellow Zone Size")]
        [Obfuscation(Exclude = true)]
        public double? YellowZoneSize { get; set; }
        [DisplayName("Green Zone Size")]
        [Obfuscation(Exclude = true)]
        public double? GreenZoneSize { get; set; }
        [DisplayName("Recommended Order Quantity")]
        [Obfuscation(Exclude = true)]
        public double RecommendedOrderQuantity { get; set; }
        /// <summary>
        /// Hours from the plan result set start to Time, hidden as a column. A start of 08:00 and a
        /// Time of 14:30 the same day give 6.5; a Time before the start gives a negative value.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double TimeOffset => (Time - _scenarioPlanResultSetStartTime).TotalHours;
        [JsonIgnore()]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }
        /// <summary>
        /// Rebuilt on every read, so changes made to the returned dictionary are not kept. As
        /// extension data, its entries become top-level JSON properties of the row.
        /// </summary>
        [JsonExtensionData()]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions
        {
            get
            {
                if (ExpressionValues == null)
                    return new Dictionary<string, object>();

                // Null entries and entries with a null Name are skipped. Two entries with the same
                // Name make ToDictionary throw ArgumentException.
                return ExpressionValues.Where(x => x?.Name != null).ToDictionary(x => x.Name,
                    x =>
                    {
                        // A Color becomes its ARGB integer parsed into a JSON element, so it is
                        // written as a plain number; opaque red becomes -65536.
                        if (x.Value is Color c)
                        {
#pragma warning disable CA1416
                            return (object)JsonDocument.Parse(c.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement;
#pragma warning restore CA1416
                        }
                        // Any other value, null included, goes to the serializer unchanged.
                        return x.Value;
                    });
            }
        }
    }
}
