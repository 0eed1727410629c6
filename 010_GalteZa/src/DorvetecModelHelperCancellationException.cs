/*
 * Exception reporting that an add-in cancelled a named operation. It keeps the add-in name,
 * operation name and reason as read-only properties and also builds them into the message, where
 * the reason is wrapped in quotes.
 */
namespace GalteZa
{
    public class DorvetecModelHelperCancellationException : DorvetecException
    {
        string _addInName;
        string _operationName;
        string _cancellationReason;

        /// <summary>
        /// Null arguments appear as empty text in the message, but the raw values are stored, so
        /// the properties can still return null.
        /// </summary>
        public DorvetecModelHelperCancellationException(string addInName, string operationName, string cancellationReason) :
            base($"Addin '{addInName ?? string.Empty}' cancelled operation '{operationName ?? string.Empty}'. Reason: '{cancellationReason ?? string.Empty}'")
        {
            _addInName = addInName;
            _operationName = operationName;
            _cancellationReason = cancellationReason;
        }

        public string AddInName
        {
            get { return _addInName; }
        }

        public string OperationName
        {
            get { return _operationName; }
        }

        public string CancellationReason
        {
            get { return _cancellationReason; }
        }
    }
}
