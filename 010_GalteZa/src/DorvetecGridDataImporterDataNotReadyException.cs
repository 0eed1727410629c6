/*
 * Exception reporting that a grid data importer said a table's data was not ready. It keeps the
 * importer name, table name and reason as read-only properties and also builds them into the
 * message.
 */
namespace GalteZa
{
    public class DorvetecGridDataImporterDataNotReadyException : DorvetecException
    {
        string _importerName;
        string _tableName;
        string _notReadyReason;

        /// <summary>
        /// Null arguments appear as empty text in the message, but the raw values are stored, so
        /// ImporterName, TableName or NotReadyReason can still return null.
        /// </summary>
        public DorvetecGridDataImporterDataNotReadyException(string importerName, string tableName,
            string notReadyReason) :
            base($"Importer '{importerName ?? string.Empty}' indicated importer data for table '{tableName ?? string.Empty}' was not ready. Reason: {notReadyReason ?? string.Empty}")
        {
            _importerName = importerName;
            _tableName = tableName;
            _notReadyReason = notReadyReason;
        }

        public string ImporterName
        {
            get { return _importerName; }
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
