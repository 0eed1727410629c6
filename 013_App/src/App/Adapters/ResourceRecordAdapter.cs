/*
 * Exposes a file-based ResourceRecord as an IScheduleObject. Identity and flag properties are read
 * straight from the record, while the adapter keeps its own lists of work-day and work-period
 * exceptions. The constructor fills those lists either from the record itself or, when DTO arrays
 * are supplied, from converted DTOs, so supplied arrays replace the record's exceptions rather
 * than adding to them. Adding to or removing from the returned binding lists leaves the record's
 * own collections unchanged.
 */
namespace App.Adapters
{
    internal class ResourceRecordAdapter : global::App.Interop.IScheduleObject
    {
        private readonly EltaLin.FileRecords.ResourceRecord _resourceRecord;

        private readonly System.ComponentModel.BindingList<EltaLin.FileRecords.ResourceRecordScheduleWorkDayException> _workDayExceptions = new System.ComponentModel.BindingList<EltaLin.FileRecords.ResourceRecordScheduleWorkDayException>();

        private readonly System.ComponentModel.BindingList<EltaLin.FileRecords.ResourceRecordScheduleWorkPeriodException> _workPeriodExceptions = new System.ComponentModel.BindingList<EltaLin.FileRecords.ResourceRecordScheduleWorkPeriodException>();

        public bool IsAgent { get { return _resourceRecord.IsAgent; } }

        public bool IsTransporter { get { return _resourceRecord.IsTransporter; } }

        public string ObjectName { get { return _resourceRecord.ObjectName; } }

        public bool IsResource { get { return true; } }

        public string DisplayCategory { get { return _resourceRecord.Category; } }

        public string StaticDisplayName { get { return _resourceRecord.StaticDisplayName; } }

        public System.ComponentModel.IBindingList WorkPeriodExceptions { get { return _workPeriodExceptions; } }

        public System.ComponentModel.IBindingList WorkDayExceptions { get { return _workDayExceptions; } }

        public bool? CapacityTypeIsWorkSchedule { get { return _resourceRecord.UsesWorkSchedule; } }

        public ResourceRecordAdapter(
            EltaLin.FileRecords.ResourceRecord resourceRecord,
            BrideLin.DTO.DayExceptionDTO[] dayExceptions,
            BrideLin.DTO.GeneralExceptionDTO[] generalExceptions)
        {
            _resourceRecord = resourceRecord;

            // A null array means no override, and the record's own exceptions are copied in as the
            // same item objects. An empty array instead gives an empty list.
            if (dayExceptions == null)
            {
                foreach (var item in _resourceRecord.WorkDayExceptions)
                {
                    _workDayExceptions.Add(item);
                }
            }
            else
            {
                foreach (var item in dayExceptions)
                {
                    _workDayExceptions.Add(
                        new EltaLin.FileRecords.ResourceRecordScheduleWorkDayException(
                            item.Day, item.DayPattern, item.Description));
                }
            }

            if (generalExceptions == null)
            {
                foreach (var item in _resourceRecord.WorkPeriodExceptions)
                {
                    _workPeriodExceptions.Add(item);
                }
            }
            else
            {
                foreach (var item in generalExceptions)
                {
                    // OffShift maps to 1 and every other exception type maps to 0. For example, a
                    // DTO whose Type is OffShift becomes a period exception whose third argument
                    // is 1, with its start, end, value, cost multiplier and description carried
                    // over unchanged.
                    _workPeriodExceptions.Add(
                        new EltaLin.FileRecords.ResourceRecordScheduleWorkPeriodException(
                            item.Start, item.End,
                            item.Type == Dorvetec.DorvetecEnums.WorkPeriodExceptionType.OffShift ? 1 : 0,
                            item.Value, item.CostMultiplier, item.Description));
                }
            }
        }

        /// <summary>
        /// Returns null, so this adapter supplies no node names.
        /// </summary>
        public string[] GetNodeNames()
        {
            return null;
        }
    }
}
