/*
 * Describes a resource for scheduling from values fixed at construction, as an IScheduleObject
 * that reports itself as a resource but carries no schedule data. Only the transporter flag can
 * change after construction, through SetTransporter. The exception lists, the capacity flag and
 * the node names all return null.
 */
namespace App.Adapters
{
    internal class ResourceDescriptor : global::App.Interop.IScheduleObject
    {
        private readonly string _staticDisplayName;

        private readonly bool _isAgent;

        public bool IsAgent { get { return _isAgent; } }

        private bool _isTransporter;

        public bool IsTransporter { get { return _isTransporter; } }

        public void SetTransporter(bool isTransporter)
        {
            _isTransporter = isTransporter;
        }

        private readonly string _objectName;

        public string ObjectName { get { return _objectName; } }

        public bool IsResource { get { return true; } }

        private readonly string _displayCategory;

        public string DisplayCategory { get { return _displayCategory; } }

        public string StaticDisplayName { get { return _staticDisplayName; } }

        public ResourceDescriptor(
            string objectName,
            string staticDisplayName,
            string displayCategory,
            bool isAgent)
        {
            _objectName = objectName;
            _staticDisplayName = staticDisplayName;
            _displayCategory = displayCategory;
            _isAgent = isAgent;

            // Every descriptor starts as a non-transporter, and it only becomes one if
            // SetTransporter(true) is called afterwards.
            SetTransporter(false);
        }

        /// <summary>
        /// Returns null rather than an empty list, so code reading exceptions through
        /// IScheduleObject must check for null first.
        /// </summary>
        public System.ComponentModel.IBindingList WorkPeriodExceptions { get { return null; } }

        public System.ComponentModel.IBindingList WorkDayExceptions { get { return null; } }

        public bool? CapacityTypeIsWorkSchedule { get { return null; } }

        public string[] GetNodeNames()
        {
            return null;
        }
    }
}
