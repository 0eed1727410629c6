/*
 * Holds one material usage row for a material movement. The row records the task, lot, entity,
 * site, bill of materials component, quantity and the resulting stock levels. The constructor
 * fills every column and keeps the plan result set start for TimeOffset. AdditionalExpressions
 * flattens any attached log expression values into extra JSON properties of the row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    public class MaterialUsageRecordDTO : ILogExpressionRecord
    {
        /// <summary>
        /// Assigned once in the constructor; as a private field it is not serialized and serves
        /// only as TimeOffset's reference point.
        /// </summary>
        readonly DateTime _scenarioPlanResultSetStartTime;
        /// <summary>
        /// Takes all columns by position, and none are checked, so null strings pass straight
        /// through to the properties.
        /// </summary>
        public MaterialUsageRecordDTO(DateTime scenarioPlanResultSetStartTime, DateTime time, string materialName, string lotId, string entityId, string entityName, string siteId, string siteName, int taskId, string bomGroupName, string bomName, string componentId, double quantity, double stockLevel, double lotStockLevel)
        {
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            Time = time;
            MaterialName = materialName;
            LotId = lotId;
            EntityId = entityId;
            EntityName = entityName;
            SiteId = siteId;
            SiteName = siteName;
            TaskId = taskId;
            BOMGroupName = bomGroupName;
            BOMName = bomName;
            ComponentId = componentId;
            Quantity = quantity;
            StockLevel = stockLevel;
            LotStockLevel = lotStockLevel;
        }
        [ExpectedDateTimeKind()]
        public DateTime Time { get; set; }
        [DisplayName("Material")]
        public string MaterialName { get; set; }
        [DisplayName("Lot Id")]
        public string LotId { get; set; }
        [DisplayName("Entity Id")]
        public string EntityId { get; set; }
        [DisplayName("Entity")]
        public string EntityName { get; set; }
        [DisplayName("Site Id")]
        public string SiteId { get; set; }
        [DisplayName("Site")]
        public string SiteName { get; set; }
        [DisplayName("Task Id")]
        public int TaskId { get; set; }
        [DisplayName("BOM Group")]
        public string BOMGroupName { get; set; }
        [DisplayName("BOM")]
        public string BOMName { get; set; }
        [DisplayName("Component Id")]
        public string ComponentId { get; set; }
        [DisplayName("Quantity")]
        public double Quantity { get; set; }
        [DisplayName("Stock Level")]
        public double StockLevel { get; set; }
        [DisplayName("Lot Stock Level")]
        public double LotStockLevel { get; set; }
        /// <summary>
        /// Hidden column giving hours since the plan result set start. A start of 00:00 and a Time
        /// of 03:15 the same day give 3.25.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double TimeOffset => (Time - _scenarioPlanResultSetStartTime).TotalHours;
        [JsonIgnore()]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }
        /// <summary>
        /// Recomputed on each read, so edits to the returned dictionary are lost. Its entries
        /// appear as top-level JSON properties beside the fixed columns.
        /// </summary>
        [JsonExtensionData()]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions
        {
            get
            {
                // With no expression values, an empty dictionary is returned, so no extra
                // properties are written.
                if (ExpressionValues == null)
                    return new Dictionary<string, object>();

                // Entries without a Name are dropped, and a repeated Name makes ToDictionary throw
                // ArgumentException.
                return ExpressionValues.Where(x => x?.Name != null).ToDictionary(x => x.Name,
                    x =>
                    {
                        // A Color is written as a bare ARGB integer JSON element rather than as an
                        // object; opaque black becomes -16777216.
                        if (x.Value is Color c)
                        {
#pragma warning disable CA1416
                            return (object)JsonDocument.Parse(c.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement;
#pragma warning restore CA1416
                        }
                        // Non-color values, null included, are handed to the serializer as they
                        // are.
                        return x.Value;
                    });
            }
        }
    }
}
