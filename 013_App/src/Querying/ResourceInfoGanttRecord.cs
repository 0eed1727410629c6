/*
 * Wraps a resource-info DTO and its log-expression column definitions so the Gantt layer can read
 * resource identity and values for each column. A value is returned only when the column name
 * appears both among the definitions and among the record's expression values; otherwise the
 * lookup yields null. The isRealTime flag is stored unchanged and exposed as IsAggregate.
 */
using GalteZa;
using BrideLin.DTO;

namespace Querying
{
    internal class ResourceInfoGanttRecord :
        GalteZa.IResourceInfoRecord,
        GalteZa.IRuntimeLogRecord
    {
        private readonly ResourceInfoRecordDTO _resourceRecord;

        private readonly LogExpressionDTO[] _columnDefinitions;

        public ResourceInfoGanttRecord(ResourceInfoRecordDTO record, LogExpressionDTO[] columnDefinitions, bool isRealTime = false)
        {
            _resourceRecord = record;
            _columnDefinitions = columnDefinitions;
            _isRealTime = isRealTime;
        }

        public string ResourceId => _resourceRecord.ResourceId;

        public string ResourceName => _resourceRecord.ResourceName;

        public string DisplayCategory => _resourceRecord.DisplayCategory;

        private readonly bool _isRealTime;
        public bool IsAggregate => _isRealTime;

        public object GetLogExpressionValue(string columnName)
        {
            // A record with no expression values yields null for every column, before the
            // definitions are searched.
            if (_resourceRecord.ExpressionValues == null)
                return null;

            LogExpressionDTO columnDefinition = null;

            foreach (var item in _columnDefinitions)
            {
                if (item.Name == columnName)
                {
                    columnDefinition = item;
                    break;
                }
            }

            if (columnDefinition == null)
                return null;

            // Returns the first value whose name matches exactly, because == on strings compares
            // ordinally and is case-sensitive.
            foreach (var item in _resourceRecord.ExpressionValues)
            {
                if (item.Name == columnName)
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
    }
}
