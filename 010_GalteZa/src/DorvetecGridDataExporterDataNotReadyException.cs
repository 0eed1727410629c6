/*
 * Exception reporting that a grid data exporter said a table's data was not ready. It keeps the
 * exporter name, table name and reason as read-only properties and also builds them into the
 * message.
 */
namespace GalteZa
{
    public class DorvetecGridDataExporterDataNotReadyException : DorvetecException
    {
        string _exporterName;
        string _tableName;
        string _notReadyReason;

        /// <summary>
        /// Null arguments appear as empty text in the message, but the raw values are stored, so
        /// ExporterName, TableName or NotReadyReason can still return null.
        /// </summary>
        public DorvetecGridDataExporterDataNotReadyException(string exporterName, string tableName,
            string notReadyReason) :
            base($"Exporter '{exporterName ?? string.Empty}' indicated exporter data for table '{tableName ?? string.Empty}' was not ready. Reason: {notReadyReason ?? string.Empty}")
        {
            _exporterName = exporterName;
            _tableName = tableName;
            _notReadyReason = notReadyReason;
        }

        public string ExporterName
        {
            get { return _exporterName; }
        }

        public string TableName
        {
            get { return _tableName; }
        }

        public string NotReadyReason
        {
            get { return _notReadyReason; }
        }
    }
}
