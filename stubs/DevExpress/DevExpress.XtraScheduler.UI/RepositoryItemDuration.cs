// Stand-in for DevExpress XtraScheduler.UI: RepositoryItemDuration, an editor of time spans (a combo box of
// durations that also takes typed ones such as "1:30:00").
using System;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraScheduler.UI
{
    public class RepositoryItemDuration : RepositoryItemComboBox
    {
        public RepositoryItemDuration()
        {
            foreach (var minutes in new[] { 0, 5, 10, 15, 30, 60, 120, 240, 480, 1440 })
                Items.Add(TimeSpan.FromMinutes(minutes));
            ParseEditValue += (sender, e) =>
            {
                if (e.Value is string text && TimeSpan.TryParse(text, out var span))
                    e.Value = span;
            };
        }

        public bool ShowEmptyItem { get; set; }
        public TimeSpan MinValue { get; set; } = TimeSpan.Zero;
        public TimeSpan MaxValue { get; set; } = TimeSpan.MaxValue;
    }
}
