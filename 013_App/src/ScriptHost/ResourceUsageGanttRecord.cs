/*
 * Presents a resource-usage DTO to the Gantt layer as a usage record with runtime log columns,
 * passing unit counts, times, owner and resource details, and colors straight through from the
 * DTO. Named column values come from a two-step search over the column definitions and then the
 * DTO's expression values, and custom columns use the same search. UsageRecord and LogExpressions
 * return the raw DTO and the column definitions, while GetTableRows returns null.
 */
using System;
using System.Drawing;
using BrideLin.DTO;

namespace ScriptHost
{
    internal class ResourceUsageGanttRecord:
        GalteZa.IResourceUsageRecord,
        GalteZa.IRuntimeLogRecord
    {
        private readonly ResourceUsageRecordDTO _resourceUsageRecord;

        private readonly LogExpressionDTO[] _columnDefinitions;

        public ResourceUsageGanttRecord(ResourceUsageRecordDTO record, LogExpressionDTO[] columnDefinitions, bool isRealTime = false)
        {
            _resourceUsageRecord = record;
            _columnDefinitions = columnDefinitions;
            _isRealTime = isRealTime;
        }

        public double AverageUnitsOwned => _resourceUsageRecord.AverageUnitsOwned;

        public DateTime EndTime => _resourceUsageRecord.EndTime;

        public bool IncludeInPlanResourceConstraints => _resourceUsageRecord.IncludeInPlanResourceConstraints;

        public double MaximumUnitsOwned => _resourceUsageRecord.MaximumUnitsOwned;

        public double MinimumUnitsOwned => _resourceUsageRecord.MinimumUnitsOwned;

        public string NodeList => _resourceUsageRecord.NodeList;

        public string RoutingGroup => _resourceUsageRecord.RoutingGroup;

        public string SeizeLocation => _resourceUsageRecord.SeizeLocation;

        /// <summary>
        /// Color is a struct, so these getters return copies of the DTO's colors.
        /// </summary>
        public System.Drawing.Color OwnerBorderColor => _resourceUsageRecord.OwnerBorderColor;

        public System.Drawing.Color OwnerColor => _resourceUsageRecord.OwnerColor;

        public string OwnerId => _resourceUsageRecord.OwnerId;

        public string OwnerName => _resourceUsageRecord.OwnerName;

        public int TaskId => _resourceUsageRecord.TaskId;

        public Color ResourceColor => _resourceUsageRecord.ResourceColor;

        public string ResourceId => _resourceUsageRecord.ResourceId;

        public string ResourceCategory => _resourceUsageRecord.ResourceCategory;

        public string ResourceList => _resourceUsageRecord.ResourceList;

        public string ResourceName => _resourceUsageRecord.ResourceName;

        public bool ShowOwnerInGantt => _resourceUsageRecord.ShowOwnerInGantt;

        public string OwnerItemText => _resourceUsageRecord.OwnerItemText;

        public DateTime StartTime => _resourceUsageRecord.StartTime;

        private readonly bool _isRealTime;
        /// <summary>
        /// Reports the isRealTime flag passed to the constructor, which is false when omitted.
        /// </summary>
        public bool IsAggregate => _isRealTime;

        public object GetLogExpressionValue(string columnExpression)
        {
            // This check runs before the definitions are searched, so a record with no expression
            // values returns null for any column without reading _columnDefinitions.
            if (_resourceUsageRecord.ExpressionValues == null)
                return null;

            LogExpressionDTO columnDefinition = null;

            foreach (var item in _columnDefinitions)
            {
                if (item.Name == columnExpression)
                {
                    columnDefinition = item;
                    break;
                }
            }

            if (columnDefinition == null)
                return null;


            // For example, with a definition named Cost and an expression value Cost of 5, asking
            // for Cost returns 5. Asking for cost returns null, because == compares
            // case-sensitively.
            foreach (var item in _resourceUsageRecord.ExpressionValues)
            {
                if (item.Name == columnExpression)
                {
                    return item.Value;
                }
            }

            return null;
        }

        public object GetCustomColumnValue(string customColumnName)
        {
            return GetLogExpressionValue(customColumnName);
        }

        public ResourceUsageRecordDTO UsageRecord() { return _resourceUsageRecord; }

        public LogExpressionDTO[] LogExpressions() { return _columnDefinitions; }

        /// <summary>
        /// Returns null for any arguments, so callers get no table rows from this record.
        /// </summary>
        public TableRowPairDTO[] GetTableRows(string columnExpression, string indexRowExpression)
        {
            return null;
        }
    }
}
